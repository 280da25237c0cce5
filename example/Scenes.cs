// The game's three scenes, built in code with the objects, inspector values and wiring that the
// editor's scenes hold; the registry that the host and Application.LoadLevel load them from.
using System;
using UnityEngine;

public static class Scenes {
	/// <summary>
	/// These names are what the first program argument and Copy.Load accept.
	/// </summary>
	public static void Register() {
		Copy.Scenes["Menu"] = Menu;
		Copy.Scenes["Demo Scene"] = Demo;
		Copy.Scenes["Network"] = Network;
	}

	/// <summary>
	/// The position is set before the components are added, and the components are added in the
	/// order given.
	/// </summary>
	static GameObject Make(string name, Vector3 position, params Type[] components) {
		var go = new GameObject(name);
		go.transform.position = position;
		foreach (Type t in components)
			go.AddComponent(t);
		return go;
	}

	static GameObject Child(GameObject parent, string name, Vector3 offset) {
		// The world position is worked out from the parent before parenting, so the child starts
		// at the parent plus the offset.
		GameObject child = Make(name, parent.transform.position + offset);
		child.transform.parent = parent.transform;
		return child;
	}

	static void Menu() {
		Make("Main Camera", new Vector3(0, 1, -10), typeof(MainMenu), typeof(InterstitialAd)).GetComponent<MainMenu>().skiss = new GUISkin();
	}

	static void Demo() {
		GameObject player = Make("Player", Vector3.zero, typeof(ViralLeader), typeof(Rigidbody), typeof(Collider), typeof(SettingsHUD));
		player.tag = "Player";
		player.GetComponent<SettingsHUD>().leader = player.GetComponent<ViralLeader>();
		// Prefab takes the follower out of the running scene, so it gets no frames itself and only
		// its instances are updated; the spawner keeps its Rigidbody.
		GameObject follower = Copy.Prefab(Make("Follower", Vector3.zero, typeof(ViralFollower), typeof(Rigidbody), typeof(Collider)));
		Make("Spawner", Vector3.zero, typeof(ViralSpawner)).GetComponent<ViralSpawner>().follower = follower.GetComponent<Rigidbody>();
		// Rotating (12, 0, 12) by 90 degrees about y per step places the breakers at (12,0,12),
		// (12,0,-12), (-12,0,-12) and (-12,0,12), each with a contact radius of 1.
		for (int i = 0; i < 4; i++)
			Make("Breaker " + (i + 1), Quaternion.Euler(0, 90 * i, 0) * new Vector3(12, 0, 12), typeof(ViralBreakingForce), typeof(Collider))
				.GetComponent<Collider>().radius = 1;
		Make("Main Camera", new Vector3(0, 10, -10), typeof(ViralCamera)).GetComponent<ViralCamera>().target = player.transform;
	}

	static void Network() {
		GameObject net = Make("Network", Vector3.zero, typeof(NetworkView), typeof(NetworkManager), typeof(NetworkController), typeof(NetworkUtilities), typeof(NetworkMenu));
		var manager = net.GetComponent<NetworkManager>();
		var controller = net.GetComponent<NetworkController>();
		var menu = net.GetComponent<NetworkMenu>();
		manager.netController = controller;
		menu.netManager = manager;
		menu.netController = controller;
		controller.utilities = net.GetComponent<NetworkUtilities>();
		// The game start waits for at least two users.
		controller.minUsersForGameStart = 2;
		controller.gameManager = Make("Game Manager", Vector3.zero, typeof(NetworkView), typeof(NetworkGameManager)).GetComponent<NetworkGameManager>();
		controller.gameManager.networkController = controller;
		// Four leaders stand in a row at z = -30, with x = 10i - 15: -15, -5, 5 and 15.
		for (int i = 0; i < 4; i++) {
			GameObject leader = Make("Leader " + (i + 1), new Vector3(10 * i - 15, 0, -30), typeof(ViralLeaderNetwork), typeof(NetworkView), typeof(Rigidbody), typeof(Collider));
			leader.GetComponent<ViralLeaderNetwork>().indicator = Child(leader, "Indicator", new Vector3(0, 1, 0)).transform;
		}
		// Twelve followers fill a 4-by-3 grid, with column i % 4 giving x from -15 to 15 and row i
		// / 4 giving z of -10, 0 and 10; follower 6 (i = 5) stands at (-5, 0, 0).
		for (int i = 0; i < 12; i++) {
			GameObject follower = Make("Follower " + (i + 1), new Vector3(10 * (i % 4) - 15, 0, 10 * (i / 4) - 10),
				typeof(ViralFollowerNetwork), typeof(NetworkView), typeof(Rigidbody), typeof(Collider));
			var script = follower.GetComponent<ViralFollowerNetwork>();
			// The view observes the follower script itself, so that script is what the view
			// synchronises.
			follower.GetComponent<NetworkView>().observed = script;
			script.bondLink = Child(follower, "Bond Link", new Vector3(0, 0, -1));
			script.Hp = Child(follower, "Hp", new Vector3(0, 1, 0)).AddComponent<TextMesh>();
		}
		// Two breakers stand at x = -20 and x = 20, both at z = 20.
		for (int i = 0; i < 2; i++)
			Make("Breaker " + (i + 1), new Vector3(40 * i - 20, 0, 20), typeof(ViralBreakingForceNetwork), typeof(Collider)).GetComponent<Collider>().radius = 1;
		Make("Main Camera", new Vector3(0, 10, -10), typeof(ViralCameraNetwork));
	}
}
