/*
 * Runs the Demo Scene in the first copy that Play.Start returns. Each test sets fields or places
 * followers, drives axes, keys and HUD clicks, advances time with Play.Run, then checks positions,
 * follower counts and settings. Demo builds the shared start. Chain builds on Demo, so the later
 * tests begin with three bonded followers.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class DemoTests {
	// Demo Scene with the spawner stopped and followers placed by hand, after one step.
	static Copy Demo(out ViralLeader leader, params float[] followersAhead) {
		Copy demo = Play.Start("Demo Scene")[0];
		ViralSpawner spawner = demo.Get<ViralSpawner>("Spawner");
		spawner.maxSpawn = 0;
		foreach (float z in followersAhead)
			Object.Instantiate(spawner.follower, new Vector3(0, 0, z), Quaternion.identity);
		leader = demo.Get<ViralLeader>("Player");
		Play.Run(Copy.Step);
		return demo;
	}

	// Drives the leader straight ahead into followers 5, 10 and 15 ahead, then lets the chain settle.
	static Copy Chain(out ViralLeader leader) {
		Copy demo = Demo(out leader, 5, 10, 15);
		demo.Axis("Vertical", 1);
		// At the 10 units a second that LeaderMovesAlongItsFacingAndTurns shows, 1.7 seconds
		// carries the leader about 17 units, past the follower at 15.
		Play.Run(1.7f);
		demo.Axis("Vertical", 0);
		Play.Run(4);
		// Callers rely on this count of three, so a shorter drive or settle time fails here first.
		Assert.Equal(3, leader.followers.Count);
		return demo;
	}

	static void Near(Vector3 expected, Vector3 actual, float within = 0.05f) {
		Assert.True(Vector3.Distance(expected, actual) < within, "expected " + expected + ", was " + actual);
	}

	[Fact]
	public void SpawnerPlacesFollowersAtWholePlacesUpToMaxSpawn() {
		Copy demo = Play.Start("Demo Scene")[0];
		demo.Get<ViralLeader>("Player").followersCanBond = false;
		Play.Run(Copy.Step);
		// With bonding off the spawned followers stay in the scene's objects. There is one after
		// the first step, two within 2.5 seconds, and ten after 30 more.
		Assert.Single(demo.Objects, o => o.GetComponent<ViralFollower>());
		Play.Run(2.5f);
		Assert.Equal(2, demo.Objects.Count(o => o.GetComponent<ViralFollower>()));
		Play.Run(30);
		GameObject[] followers = demo.Objects.Where(o => o.GetComponent<ViralFollower>()).ToArray();
		Assert.Equal(10, followers.Length);
		foreach (GameObject f in followers) {
			Vector3 p = f.transform.position;
			Assert.Equal("Follower", f.tag);
			// The check is whole-number x and z, each from -20 to 19 inclusive.
			Assert.True(p.x == (int)p.x && p.z == (int)p.z && p.x >= -20 && p.x <= 19 && p.z >= -20 && p.z <= 19, p.ToString());
		}
		Play.NoErrors(demo);
	}

	[Fact]
	public void LeaderMovesAlongItsFacingAndTurns() {
		Copy demo = Demo(out ViralLeader leader);
		demo.Axis("Vertical", 1);
		Play.Run(1);
		Near(new Vector3(0, 0, 10), leader.transform.position, 0.2f);
		demo.Axis("Vertical", 0);
		demo.Axis("Horizontal", -1);
		// The HUD has rounded turnSpeed 2.5 up to 3: 300 degrees a second.
		Play.Run(0.3f);
		// Precision 1 compares to one decimal place. 300 degrees a second for 0.3 seconds turns 90
		// degrees left from 0, which reads 270.
		Assert.Equal(270, leader.transform.eulerAngles.y, 1);
		demo.Axis("Horizontal", 0);
		demo.Axis("Vertical", 0.5f);
		Play.Run(1);
		// Facing -x at half of 10 units a second moves 5 units, from (0, 0, 10) to (-5, 0, 10).
		Near(new Vector3(-5, 0, 10), leader.transform.position, 0.2f);
	}

	[Fact]
	public void LeaderBondsFollowersIntoAChainThatFollowsIt() {
		Copy demo = Chain(out ViralLeader leader);
		Transform anchor = leader.transform;
		foreach (ViralFollower link in leader.followers) {
			Near(anchor.TransformPoint(0, 0, -leader.bondDistance), link.transform.position);
			// The link's forward must match the unit direction to its anchor, so each link faces
			// the one ahead.
			Near(Vector3.zero, link.transform.rotation * Vector3.forward - (anchor.position - link.transform.position).normalized);
			anchor = link.transform;
		}

		// Delayed: the chain eases after the leader by bondDamping.
		leader.transform.position += new Vector3(10, 0, 0);
		Play.Run(Copy.Step);
		Transform first = leader.followers[0].transform;
		// For example, with the HUD's damping of 3, the link moves about 30 × Copy.Step of the 10,
		// within 10 percent.
		Assert.InRange(first.position.x, 10 * leader.bondDamping * Copy.Step * 0.9f, 10 * leader.bondDamping * Copy.Step * 1.1f);
		// Constant: each link is in place at once.
		leader.Type = bondType.constant;
		Play.Run(Copy.Step);
		// The -2 matches the HUD's bond distance of 2.
		Near(leader.transform.TransformPoint(0, 0, -2), first.position);
		Play.NoErrors(demo);
	}

	[Theory]
	[InlineData(1, true, 1)]
	[InlineData(50, false, 0)]
	public void LeaderBondsOnlyBelowMaxFollowersAndWhileFollowersBond(int maxFollowers, bool followersCanBond, int bonded) {
		Copy demo = Demo(out ViralLeader leader, 5, 10);
		leader.maxFollowers = maxFollowers;
		leader.followersCanBond = followersCanBond;
		demo.Axis("Vertical", 1);
		// 1.2 seconds carries the leader about 12 units, past both followers at 5 and 10.
		Play.Run(1.2f);
		Assert.Equal(bonded, leader.followers.Count);
	}

	[Theory]
	[InlineData(true, false, 2)]
	[InlineData(true, true, 1)]
	[InlineData(false, false, 3)]
	public void BreakingForceBreaksAFollowerAndWithMassBreakingTheLinksBehind(bool followersCanBreak, bool breakWithParent, int left) {
		Copy demo = Chain(out ViralLeader leader);
		leader.followersCanBreak = followersCanBreak;
		leader.followersBreakWithParent = breakWithParent;
		Transform breaker = demo.Find("Breaker 1").transform, second = leader.followers[1].transform;
		breaker.position = second.position;
		// The breaker touches the second link for one step only. It then moves far away so it
		// cannot touch the chain again.
		Play.Run(Copy.Step);
		breaker.position = new Vector3(100, 0, 100);
		Assert.Equal(left, leader.followers.Count);
		// A broken follower is pushed off with the breaker's Force.
		Vector3 before = second.position;
		Play.Run(1);
		// Only the runs where something broke should show the second link moving more than 5 units
		// in that second.
		Assert.Equal(left < 3, Vector3.Distance(before, second.position) > 5);
	}

	[Theory]
	[InlineData(true, 2)]
	[InlineData(false, 3)]
	public void LeaderTouchingItsOwnFollowerBreaksItWhenItCanBreakFollowers(bool canBreakFollowers, int left) {
		Copy demo = Chain(out ViralLeader leader);
		leader.canBreakFollowers = canBreakFollowers;
		// Leader placed on the last link of three.
		leader.transform.position = leader.followers[2].transform.position;
		Play.Run(Copy.Step);
		Assert.Equal(left, leader.followers.Count);
	}

	[Fact]
	public void HudShowsAndSwitchesTheLeader() {
		Copy demo = Demo(out ViralLeader leader, 0.5f);
		Play.Run(Copy.Step);
		// Shows is checked after the follower placed 0.5 ahead has bonded, and 50 is the limit the
		// HUD shows.
		Assert.True(demo.Shows("Following : 1/50"));
		demo.Click("Bond Type :");
		Assert.Equal(bondType.constant, leader.Type);
		demo.Click("Bond Type :");
		Assert.Equal(bondType.delayed, leader.Type);
		foreach (string button in new[] { "Followers Break :", "User Can Break :", "Followers Bond :", "Mass Breaking :" })
			demo.Click(button);
		// Each button flips one flag. These results mean the first three started true and the last
		// false.
		Assert.Equal(new[] { false, false, false, true },
			new[] { leader.followersCanBreak, leader.canBreakFollowers, leader.followersCanBond, leader.followersBreakWithParent });
		Assert.True(demo.Shows("Mass Breaking :") && demo.Shows("True"));

		demo.Set(demo.After("Move Speed : 10"), 3.2f);
		demo.Set(demo.After("Turn Speed : 3"), 9);
		demo.Set(demo.After("Bond Distace : 2"), 3.3f);
		demo.Set(demo.After("Bond Damping : 3"), 0);
		Play.Run(Copy.Step);
		// Traced: 3.2 reads back as 4, 9 as 5, 3.3 is kept and 0 becomes 1.
		Assert.Equal(new[] { 4, 5, 3.3f, 1 }, new[] { leader.moveSpeed, leader.turnSpeed, leader.bondDistance, leader.bondDamping });

		demo.Click("Clear Followers");
		Assert.Empty(leader.followers);
		Assert.False(leader.followersCanBreak);
		Assert.True(demo.Shows("Following : 0/50"));
		Play.NoErrors(demo);
	}

	[Fact]
	public void CameraCyclesFixedOrbitAndChaseOnC() {
		Copy demo = Demo(out ViralLeader leader);
		Transform camera = demo.Find("Main Camera").transform;
		leader.transform.position = new Vector3(3, 0, 4);
		// Fixed: eases to height 5 and distance 15 from the target, looking at it; the mouse slides it.
		Play.Run(4);
		// Target (3, 0, 4) with height 5 and distance 15 toward -z gives (3, 5, -11).
		Near(new Vector3(3, 5, -11), camera.position);
		Near((leader.transform.position - camera.position).normalized, camera.forward);
		demo.Axis("Mouse X", -1);
		Play.Run(1);
		Assert.InRange(camera.position.x, 5, 23);
		demo.Axis("Mouse X", 0);

		// Orbit: the mouse turns it around the target, pitch clamped to maxRotationY.
		demo.Key(KeyCode.C);
		demo.Axis("Mouse Y", 1);
		Play.Run(1);
		Assert.Equal(FollowMeCamera.Orbit, demo.Get<ViralCamera>("Main Camera").cameraType);
		// The expected point is the fixed offset (0, 5, -15) pitched 30 degrees about the target.
		Near(Quaternion.Euler(30, 0, 0) * new Vector3(0, 5, -15) + leader.transform.position, camera.position);

		// Chase: eases behind the target at height 10, distance 15.
		demo.Key(KeyCode.C);
		Play.Run(5);
		Near(leader.transform.TransformPoint(0, 10, -15), camera.position, 0.1f);
		demo.Key(KeyCode.C);
		Play.Run(Copy.Step);
		Assert.Equal(FollowMeCamera.Fixed, demo.Get<ViralCamera>("Main Camera").cameraType);
		Play.NoErrors(demo);
	}
}
