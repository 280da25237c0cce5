// Starts the game as the engine would: makes the copies, loads the scene into each, then runs the
// commands read from standard input, one a line.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

Scenes.Register();
// The copy count is the second argument when it parses as a positive integer, else 1; "Menu 3"
// gives three copies, "Menu 0" or "Menu x" gives one.
int copies = args.Length > 1 && int.TryParse(args[1], out int n) && n > 0 ? n : 1;
for (int i = 0; i < copies; i++)
	new Copy().Load(args.Length > 0 ? args[0] : "Menu");
// One step lets every copy awake, start and draw a GUI pass, so the printed screens already list
// their controls.
Copy.Run(Copy.Step);
foreach (Copy copy in Copy.All)
	Console.WriteLine(copy.Screen());

// Commands go to the first copy until "peer N" picks another, counted from 1.
Copy peer = Copy.All[0];
string line;
while ((line = Console.ReadLine()) != null) {
	string[] words = line.Trim().Split(' ', 2);
	string rest = words.Length > 1 ? words[1].Trim() : "";
	int last = rest.LastIndexOf(' ');
	// The argument splits at its last space: "set Volume 0.5" gives head "Volume" and tail "0.5";
	// with no space, head is all of it and tail is empty.
	string head = last < 0 ? rest : rest.Substring(0, last).Trim(), tail = last < 0 ? "" : rest.Substring(last + 1);
	// A tail that is not a number leaves value at 0.
	float.TryParse(tail, NumberStyles.Float, CultureInfo.InvariantCulture, out float value);
	switch (words[0]) {
		case "": break;
		case "peer":
			if (int.TryParse(rest, out int number) && number >= 1 && number <= Copy.All.Count)
				peer = Copy.All[number - 1];
			else
				Console.WriteLine("no copy " + rest);
			break;
		case "click": peer.Press(rest); break;
		case "type": peer.Type(rest); break;
		case "set": peer.Set(head, value); break;
		case "axis": peer.Axis(head, value); break;
		case "key":
			if (Enum.TryParse(rest, true, out KeyCode key))
				peer.Key(key);
			else
				Console.WriteLine("unknown key: " + rest);
			break;
		case "wait":
			// A missing or bad number runs zero seconds, so no frame passes.
			Copy.Run(float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) ? seconds : 0);
			break;
		case "show": Console.WriteLine(peer.Screen()); break;
		case "send":
			peer.Enter();
			GameObject target = GameObject.Find(head);
			if (target)
				target.SendMessage(tail);
			else
				Console.WriteLine("no object " + head);
			break;
		default: Console.WriteLine("unknown command: " + line); break;
	}
}
