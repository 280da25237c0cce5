/*
 * Runs the Network scene in several copies at once and checks the lobby, teams, options, play,
 * chat, kicks and quitting as each copy sees them. Game hosts on the first copy and connects the
 * rest in order, and Started readies the clients and starts a game. The small readers enter one
 * copy to read or move its objects. Play.Start resets every copy and seeds the generator with 1,
 * so names and teams repeat from run to run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class NetworkTests {
	// The Network scene on that many copies: the first hosts, the others join it in turn.
	static Copy[] Game(int copies, int joining = int.MaxValue) {
		// All copies load before any of them hosts. The host gets 1.5 s to register, and each
		// joiner gets 0.5 s before the next, so join order follows copy order. Game(4, 2) connects
		// copies 1 and 2 and leaves copy 3 on the start screen.
		Copy[] all = Play.Start("Network", copies);
		all[0].Click("Host", 1.5f);
		foreach (Copy c in all.Skip(1).Take(joining))
			c.Click("Connect", 0.5f);
		return all;
	}

	// Every client ready, then the server starts a game; leaders come a second later.
	static Copy[] Started(Copy[] all) {
		// Press does not advance time, so all clients mark ready in the same frame and then get
		// 0.5 s before the server presses Start.
		foreach (Copy c in all.Skip(1))
			c.Press("Ready");
		Play.Run(0.5f);
		all[0].Click("Start", 1.5f);
		return all;
	}

	static NetworkPlayer Player(Copy c) {
		// Network.player belongs to whichever copy is current, so the copy is entered first.
		c.Enter();
		return Network.player;
	}

	static NetworkController Net(Copy c) { return c.Get<NetworkController>("Network"); }
	static GameFields Fields(Copy c) { return c.Get<NetworkGameManager>("Game Manager").gameFields; }
	static ViralFollowerNetwork Follower(Copy c, int n) { return c.Get<ViralFollowerNetwork>("Follower " + n); }
	/// <summary>
	/// A copy's own leader is tagged Player and the others Remote; Single throws until a game has
	/// handed out leaders.
	/// </summary>
	static Transform Own(Copy c) { return c.Objects.Single(o => o.tag == "Player").transform; }
	static string[] Users(Copy c) { return c.Controls.Where(x => x.Text.StartsWith("User : ")).Select(x => x.Text).ToArray(); }
	/// <summary>
	/// Gives teams as the copy on records them, in the order of the given copies; 0 is blue and 1
	/// red.
	/// </summary>
	static int[] Teams(Copy on, Copy[] all) { return all.Select(u => Net(on).GetUser(Player(u)).team).ToArray(); }

	// The server flips one game option on its Options view.
	static void Switch(Copy server, string option) {
		// Clicking the control drawn after the label toggles that option, and the second Options
		// click closes the view.
		server.Click("Options");
		server.Click(server.After(option));
		server.Click("Options");
	}

	// Puts the copy's own leader on a follower as that copy sees it.
	static void Touch(Copy c, int follower, float wait = 0.5f) {
		// The follower's position is read on the same copy, so on a client it is wherever that
		// client shows it.
		Own(c).position = Follower(c, follower).transform.position;
		Play.Run(wait);
	}

	static void Near(Vector3 expected, Vector3 actual) {
		Assert.True(Vector3.Distance(expected, actual) < 0.1f, "expected " + expected + ", was " + actual);
	}

	[Fact]
	public void ConnectionTestLogsItsResult() {
		Copy c = Play.Start("Network")[0];
		// Nothing is logged within 0.5 s. By 1.5 s exactly one result line has come, and which one
		// depends on the machine's network.
		Play.Run(0.5f);
		Assert.Empty(c.Log);
		Play.Run(1);
		Assert.Contains(c.Log.Single(), new[] { "Directly connectable public IP address.", "Problem determining NAT capabilities",
			"NAT punchthrough capable. Can connect to all servers and receive connections from all clients. Enabling NAT punchthrough functionality." });
	}

	[Fact]
	public void HostRegistersTheGameThatTheListShows() {
		Copy[] all = Play.Start("Network", 3);
		Play.Run(1.5f);
		Assert.True(all[2].Shows("No Games Found.."));
		all[0].Type("Arena");
		all[0].Click("Host", 2);
		Assert.True(all[0].Shows("FollowMe Net Lobby") && all[0].Shows("Start") && all[0].Shows("#Players : 1"));
		// On a copy that has not hosted, controls from index 6 form the first list row: the typed
		// name plus a space, users out of 4, map, mode and Connect.
		Assert.Equal(new[] { "Arena ", "1 : 4", " Map", " Mode", "Connect" }, all[2].Controls.Skip(6).Take(5).Select(x => x.Text));
		all[1].Click("Connect", 2);
		Assert.True(all[2].Shows("2 : 4"));
		Play.NoErrors(all);
	}

	[Fact]
	public void JoinListsEveryUserSortedByNameAndAFullServerRefuses() {
		// Four users fill the server, so the fifth copy is refused and stays on the start screen.
		Copy[] all = Game(5);
		Assert.Equal(4, Users(all[0]).Length);
		string[] names = Net(all[0]).playerList.Select(u => u.name).ToArray();
		// The server keeps users sorted by name under the current culture, and each connected copy
		// holds the same order.
		Assert.Equal(names.OrderBy(u => u, System.StringComparer.CurrentCulture), names);
		foreach (Copy c in all.Take(4))
			Assert.Equal(names, Net(c).playerList.Select(u => u.name));
		Assert.Equal("Failed To Connect(SS) info : TooManyConnectedPlayers", all[4].Log.Last());
		Assert.True(all[4].Shows("FollowMe Net Example"));
		// The refused copy may try again, and joins once a client has quit; that client may connect again.
		all[3].Click("Quit", 1.5f);
		all[4].Click("Connect", 0.5f);
		Assert.True(all[4].Shows("#Players : 4") && all[3].Shows("Connect"));
		Play.NoErrors(all);
	}

	[Fact]
	public void ReadyMarksTheUserOnEveryCopy() {
		Copy[] all = Game(2);
		// Ready toggles, so a second press removes the * mark on both copies.
		all[1].Click("Ready", 0.5f);
		Assert.All(all, c => Assert.Single(c.Controls, x => x.Text == "*"));
		all[1].Click("Ready", 0.5f);
		Assert.All(all, c => Assert.DoesNotContain(c.Controls, x => x.Text == "*"));
		// Starting a game clears the marks; after it, one press marks the client again.
		Started(all)[0].Click("End Game");
		all[1].Click("Ready", 0.5f);
		Assert.All(all, c => Assert.Single(c.Controls, x => x.Text == "*"));
	}

	[Fact]
	public void NewUsersGoToTheSmallerTeamAndSwapsKeepTeamsBalanced() {
		// Each new user joins the smaller team, and a tie goes to 0, giving teams 0, 1, 0.
		Copy[] all = Game(4, 2);
		Assert.Equal(new[] { 0, 1, 0 }, Teams(all[0], all.Take(3).ToArray()));
		Assert.True(all[1].Shows("----Team Blue ----") && all[1].Shows("----Team Red ----"));
		// Blue 2 : red 1 lets a blue client go red, and the next user joins blue; at 2 : 2 neither side may swap.
		all[2].Click("Swap Team", 0.5f);
		all[3].Click("Connect", 0.5f);
		all[0].Click("Swap Team", 0.5f);
		all[1].Click("Swap Team", 0.5f);
		foreach (Copy c in all)
			Assert.Equal(new[] { 0, 1, 1, 0 }, Teams(c, all));
	}

	[Fact]
	public void ServerSetsTheOptionsBeforeAGameAndClientsOnlySeeThem() {
		Copy[] all = Game(2);
		foreach (Copy c in all)
			c.Press("Options");
		Play.Run(0.1f);
		// One press on each toggle leaves the fields, listed in this order below, at false, false,
		// false, false, true.
		string[] options = { "[Is Team Game]", "[Friendly Fire]", "[Break Own Bonds]", "[Break Enemy Bonds]", "[Follower break with Parent]" };
		foreach (string option in options)
			all[0].Press(all[0].After(option));
		// The client's press changes nothing; a flip there would leave its last field false.
		all[1].Press(all[1].After("[Follower break with Parent]"));
		Play.Run(0.5f);
		foreach (Copy c in all) {
			GameFields f = Fields(c);
			Assert.Equal(new[] { false, false, false, false, true },
				new[] { f.isTeamGame, f.breakOwnTeamBonds, f.breakOwnBonds, f.breakEnemyBonds, f.followersBreakWithParent });
		}
		all[0].Click("Options");
		Started(all);
		// Once a game runs, the server's switch no longer turns team play back on.
		Switch(all[0], "[Is Team Game]");
		Assert.False(Fields(all[0]).isTeamGame);
	}

	[Fact]
	public void StartNeedsEnoughReadyUsersThenGivesEachUserALeaderToControl() {
		Copy[] all = Game(2, 0);
		all[0].Click("Start");
		// A lone host gets the 2 Players Needed notice within 2 s; with an unready client joined,
		// it gets Players Not Ready.
		Assert.Contains("2 Players Needed", Play.Seen(2, all[0])[0]);
		all[1].Click("Connect", 0.5f);
		all[0].Click("Start");
		Assert.Contains("Players Not Ready", Play.Seen(3, all[0])[0]);
		Started(all);
		Assert.True(Fields(all[1]).gameStarted);
		foreach (Copy c in all) {
			Assert.Single(c.Objects, o => o.tag == "Remote");
			// Each own leader bears its user's name. With seed 1 the host sorts first, so the host
			// is row 0 and the client row 1.
			Assert.Equal("User : " + Own(c).name, Users(c)[System.Array.IndexOf(all, c) == 0 ? 0 : 1]);
		}
		Vector3 start = Own(all[1]).position;
		all[1].Axis("Vertical", 1);
		Play.Run(1);
		// Full vertical input for 1 s moves the leader 10 units along z.
		Near(start + new Vector3(0, 0, 10), Own(all[1]).position);
		all[1].Axis("Vertical", 0);
		Play.Run(0.2f);
		// After 0.2 s at rest, the server shows that leader where the client has it.
		Near(Own(all[1]).position, all[0].Find(Own(all[1]).name).transform.position);
		Assert.Equal(-30, Own(all[0]).position.z);
	}

	[Fact]
	public void LeadersBondFreeFollowersAndBreakOthersInAFreeForAllAndTheirOwn() {
		Copy[] all = Game(2);
		// With team play switched off, this is a free-for-all.
		Switch(all[0], "[Is Team Game]");
		Started(all);
		Touch(all[1], 6);
		foreach (Copy c in all)
			Assert.Contains(c.Controls, x => x.Text == "Score : 1");
		// The chain follows its owner, on the server and as the client sees it.
		Own(all[1]).position = new Vector3(0, 0, -20);
		Play.Run(3);
		foreach (Copy c in all)
			Near(Own(all[1]).TransformPoint(0, 0, -2), Follower(c, 6).transform.position);
		Touch(all[0], 6);
		// The host's touch breaks the client's bond and does not bond the follower to the host.
		Assert.False(Follower(all[0], 6).bonded);
		Touch(all[1], 7);
		Play.Run(3);
		// The client's own leader touches bonded follower 7 again and then moves far off, which
		// leaves the follower unbonded and the score back at 0.
		Touch(all[1], 7, 0.1f);
		Own(all[1]).position = new Vector3(0, 0, 30);
		Play.Run(0.5f);
		Assert.False(Follower(all[1], 7).bonded);
		foreach (Copy c in all)
			Assert.Contains(c.Controls, x => x.Text == "Score : 0");
		Play.NoErrors(all);
	}

	[Fact]
	public void ServerSortingSecondBondsFollowersToItsOwnLeader() {
		Copy[] all = Play.Start("Network", 2);
		// Finds the first seed from 0 that makes the first of two drawn guest names sort after the
		// second, and leaves the generator on it. The names drawn on hosting and joining then put
		// the host second in the server's list.
		UnityEngine.Random.seed = Enumerable.Range(0, 100).First(s => {
			UnityEngine.Random.seed = s;
			return string.Compare("Guest" + UnityEngine.Random.Range(0, 100), "Guest" + UnityEngine.Random.Range(0, 100)) > 0;
		});
		all[0].Click("Host", 1.5f);
		all[1].Click("Connect", 0.5f);
		Started(all);
		Assert.Equal(Own(all[0]).name, Net(all[0]).playerList[1].name);
		// Even when sorted second, the server bonds follower 6 to its own leader.
		Touch(all[0], 6);
		Own(all[0]).position = new Vector3(0, 0, -20);
		Play.Run(3);
		Near(Own(all[0]).TransformPoint(0, 0, -2), Follower(all[0], 6).transform.position);
	}

	[Fact]
	public void TeamRulesBreakByTheTouchingUsersTeam() {
		Copy[] all = Game(3);
		Switch(all[0], "[Break Enemy Bonds]");
		Started(all);
		Assert.Equal(new[] { 0, 1, 0 }, Teams(all[0], all));
		// Red copy 1 bonds follower 5, and blue copy 2 bonds follower 7.
		Touch(all[1], 5);
		Touch(all[2], 7);
		Play.Run(3);
		// Friendly fire on, break enemy bonds off.
		Touch(all[0], 5);
		// Follower 5 is the enemy's, so the blue host's touch leaves it bonded.
		Assert.True(Follower(all[0], 5).bonded);
		Touch(all[0], 7);
		// Follower 7 is the teammate's, so friendly fire breaks it.
		Assert.False(Follower(all[0], 7).bonded);
	}

	[Fact]
	public void BreakingObjectWearsABondDownOnTheServerAndClientsSeeTheFollower() {
		Copy[] all = Started(Game(2));
		// After 3.5 s the client shows the bond and its link, with follower 6 where the server has
		// it.
		Touch(all[1], 6, 3.5f);
		ViralFollowerNetwork seen = Follower(all[1], 6);
		Assert.True(seen.bonded && seen.bondLink.activeSelf);
		Near(Follower(all[0], 6).transform.position, seen.transform.position);
		Transform breaker = all[0].Find("Breaker 1").transform;
		// Each round puts the server's breaker on the follower for 0.2 s, then far off for 1.5 s.
		// Each contact takes 50 from the hp the client shows, 50 and then 0, and at 0 the bond is
		// gone.
		for (int hit = 1; hit <= 2; hit++) {
			breaker.position = Follower(all[0], 6).transform.position;
			Play.Run(0.2f);
			breaker.position = new Vector3(-20, 0, 20);
			Play.Run(1.5f);
			Assert.Equal(hit == 1 ? "50" : "0", seen.Hp.text);
		}
		Assert.False(seen.bonded || seen.bondLink.activeSelf);
	}

	[Fact]
	public void TimeRunsOutToGameOverAndTheResultOnEveryCopy() {
		Copy[] all = Game(2);
		// Set on the server before the start, a 12 s game shows 00:11, both warnings and, with no
		// points, a tie on each copy within 20 s.
		Fields(all[0]).totalGameTime = 12;
		Started(all);
		foreach (var seen in Play.Seen(20, all))
			Assert.Subset(seen, new[] { "Time [ 00:11 ]", "10 Seconds Left", "5 Seconds Left", "GAME OVER", "Game was a Tie" }.ToHashSet());

		// A red user's point wins for red; End Game ends it early.
		all = Started(Game(2));
		Touch(all[1], 6);
		Play.Run(0.2f);
		Assert.True(all[1].Shows("[ Red 1 : 0 Blue ]"));
		all[0].Click("End Game");
		// End Game stops the server's game at once; the client sees red's win within 8 s.
		Assert.False(Fields(all[0]).gameStarted);
		Assert.Contains("Team Red Won", Play.Seen(8, all[1])[0]);
	}

	[Fact]
	public void ChatSendsLinesToEveryCopyAndKeepsTheLast25() {
		Copy[] all = Started(Game(2));
		foreach (Copy c in all)
			c.Key(KeyCode.Tab);
		all[1].Click(">");
		Assert.True(all[1].Shows("Chat Window"));
		Assert.DoesNotContain(all[1].Controls, x => x.Kind == "Label");
		for (int i = 1; i <= 26; i++) {
			all[1].Type("line " + i);
			all[1].Click(">", Copy.Step);
		}
		Play.Run(0.1f);
		foreach (Copy c in all) {
			string[] lines = c.Controls.Where(x => x.Kind == "Label").Select(x => x.Text).ToArray();
			Assert.Equal(25, lines.Length);
			Assert.Equal(Own(all[1]).name + " : line 2", lines[0]);
			Assert.Equal(Own(all[1]).name + " : line 26", lines[24]);
		}
	}

	[Fact]
	public void ManagerListsClientsWithTheirVotesAndKicks() {
		Copy[] all = Game(3);
		// The client sees X beside the other client, and complains about them once.
		all[1].Click("X", 0.5f);
		all[1].Click("X", 0.5f);
		all[0].Click("Manager");
		Assert.True(all[0].Shows("Total Users 2") && all[0].Shows("IP : 127.0.0.1"));
		// One client has one vote and the other none, so the repeated click counted once.
		Assert.Equal(new[] { "Votes : 0", "Votes : 1" }, all[0].Controls.Where(x => x.Text.StartsWith("Votes")).Select(x => x.Text).OrderBy(t => t));
		Assert.Contains(all[0].Controls, x => x.Text.StartsWith("AllocatedID"));
		// It is not fixed which client the server's X kicks, so exactly one of the two is back on
		// the start screen.
		all[0].Click("X", 0.5f);
		Assert.True(all[0].Shows("#Players : 2"));
		Assert.Single(all.Skip(1), c => c.Shows("FollowMe Net Example"));
	}

	[Fact]
	public void UserJoiningDuringAGameGetsAFreeLeader() {
		// Only the host and copy 1 start a game; copy 2 joins while it runs.
		Copy[] all = Game(3, 1);
		Started(all.Take(2).ToArray());
		all[2].Click("Connect", 0.5f);
		foreach (Copy c in all.Take(2))
			Assert.Equal("Remote", c.Find(Own(all[2]).name).tag);
		Assert.Equal(2, all[2].Objects.Count(o => o.tag == "Remote"));
	}

	[Fact]
	public void QuitLeavesTheGameAndSpaceLocksTheCursor() {
		Copy[] all = Started(Game(3));
		string leader = Own(all[2]).name;
		all[2].Click("Quit", 0.5f);
		Assert.All(all.Take(2), c => Assert.True(c.Shows("#Players : 2")));
		// Once copy 2 quits, the server's instance of its leader has no network view ID.
		Assert.Equal(NetworkViewID.unassigned, all[0].Get<ViralLeaderNetwork>(leader).GetViewID());
		all[0].Click("Quit", 2);
		// When the server quits, its client returns to the start screen, and the copy that left
		// earlier finds no games.
		Assert.True(all[1].Shows("FollowMe Net Example") && all[2].Shows("No Games Found.."));
		all[0].Key(KeyCode.Space);
		Play.Run(Copy.Step);
		Assert.EndsWith("cursor locked", all[0].Screen());
		all[0].Key(KeyCode.Space);
		Play.Run(Copy.Step);
		Assert.EndsWith("cursor free", all[0].Screen());
		Play.NoErrors(all);
	}

	[Fact]
	public void AfterTheServerQuitsAGameHostingAgainGivesAFreshLobbyAndGame() {
		Copy[] all = Started(Game(2));
		all[0].Click("Quit", 1);
		all[0].Click("Host", 1.5f);
		Assert.True(all[0].Shows("Start") && all[0].Shows("#Players : 1") && all[0].Shows("Time [ 00:00 ]"));
		all[1].Click("Connect", 0.5f);
		Started(all);
		foreach (Copy c in all) {
			// Only the new game's two leaders, numbered 3 and 4, exist on each copy.
			Assert.Equal(new[] { "Leader 3", "Leader 4" }, c.Objects.Where(o => o.name.StartsWith("Leader")).Select(o => o.name));
			Assert.Single(c.Objects, o => o.tag == "Remote");
			Assert.Equal(Net(c).GetUser(Player(c)).name, Own(c).name);
		}
		Play.NoErrors(all);
	}

	[Fact]
	public void MessagesShowOneAtATimeAndOnOthersWhenSent() {
		Copy[] all = Game(2);
		NetworkUtilities utilities = all[0].Get<NetworkUtilities>("Network");
		// With true the message also goes to other copies; with false it stays on the server.
		utilities.AddMessage("to all", 1, true);
		utilities.AddMessage("here only", 1, false);
		var seen = new[] { new HashSet<string>(), new HashSet<string>() };
		for (int i = 0; i < 300; i++) {
			HashSet<string>[] now = Play.Seen(Copy.Step, all);
			// The server never shows both messages at once, yet it shows each; the client gets
			// only the shared one.
			Assert.False(now[0].Contains("to all") && now[0].Contains("here only"));
			seen[0].UnionWith(now[0]);
			seen[1].UnionWith(now[1]);
		}
		Assert.Subset(seen[0], new HashSet<string> { "to all", "here only" });
		Assert.Contains("to all", seen[1]);
		Assert.DoesNotContain("here only", seen[1]);
	}

	[Fact]
	public void EachCopysCameraFollowsItsOwnLeader() {
		Copy[] all = Started(Game(2));
		foreach (Copy c in all)
			Near(Own(c).position + new Vector3(0, 5, -15), c.Find("Main Camera").transform.position);
		// C moves the camera to 10 up and 15 back in the leader's own frame, from its start of 5
		// up and 15 back in world axes.
		all[1].Key(KeyCode.C);
		Play.Run(5);
		Near(Own(all[1]).TransformPoint(0, 10, -15), all[1].Find("Main Camera").transform.position);
	}
}
