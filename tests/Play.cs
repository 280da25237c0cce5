using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts copies of the game on a scene as the example does, drives them and reads their screens.
public static class Play {
	public static Copy[] Start(string scene, int copies = 1) {
		Copy.Reset();
		Copy.Output = null;
		UnityEngine.Random.seed = 1;
		Scenes.Register();
		Copy[] all = Enumerable.Range(0, copies).Select(i => new Copy()).ToArray();
		foreach (Copy c in all)
			c.Load(scene);
		return all;
	}

	public static void Run(float seconds) { Copy.Run(seconds); }

	public static T Get<T>(this Copy c, string name) where T : Component {
		c.Enter();
		return c.Find(name).GetComponent<T>();
	}

	public static bool Shows(this Copy c, string text) { return c.Controls.Any(x => x.Text == text); }

	// The number of the control drawn after the one with that text: a toggle or a bar.
	public static string After(this Copy c, string text) { return (c.Controls.FindIndex(x => x.Text == text) + 1).ToString(); }

	public static void Click(this Copy c, string control, float wait = 0.1f) {
		c.Press(control);
		Run(wait);
	}

	// The texts drawn on each copy's screen while the game runs that long.
	public static HashSet<string>[] Seen(float seconds, params Copy[] copies) {
		HashSet<string>[] seen = copies.Select(c => new HashSet<string>()).ToArray();
		for (float t = 0; t < seconds; t += Copy.Step) {
			Run(Copy.Step);
			for (int i = 0; i < copies.Length; i++)
				seen[i].UnionWith(copies[i].Controls.Select(x => x.Text));
		}
		return seen;
	}

	public static void NoErrors(params Copy[] copies) {
		Assert.DoesNotContain(copies.SelectMany(c => c.Log), l => l.StartsWith("error"));
	}
}
