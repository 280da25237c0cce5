// Stand-in for the Unity engine, not the engine itself: a Copy is one running copy of the game, as
// on one player's machine, with its own scene, network state, input, GUI pass, log and values of
// the scripts' static fields. All copies run on one clock in fixed steps; the host (the example and
// the tests) creates them, loads scenes, presses controls and reads their screens.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine {
	public class Copy {
		public const float Step = 1 / 60f;
		public static readonly List<Copy> All = new List<Copy>();
		// Scene builders by name, for the host and Application.LoadLevel alike.
		public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
		public static Action<string> Output = Console.WriteLine;
		public static Copy Current { get; private set; }
		internal static int frame;

		public readonly int Number;
		public readonly List<GameObject> Objects = new List<GameObject>();
		public readonly List<string> Log = new List<string>();
		public List<Control> Controls = new List<Control>();
		internal readonly List<NetworkView> views = new List<NetworkView>();
		internal readonly Queue<Action> inbox = new Queue<Action>();
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		internal HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysPressed = new HashSet<KeyCode>();
		internal List<Control> pass;
		internal readonly List<string> presses = new List<string>();
		internal readonly Dictionary<string, float> sets = new Dictionary<string, float>();
		internal string typed;
		internal bool cursorLocked, queueRunning = true;
		internal Session session;
		internal NetworkPlayer player = new NetworkPlayer(-1);
		internal int lastViewID;
		internal float testStart = -1;
		internal HostData[] hostList = new HostData[0];
		HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		string pendingLevel;
		readonly Dictionary<FieldInfo, object> statics = new Dictionary<FieldInfo, object>();

		// The scripts' static fields, and their values before any copy ran.
		static readonly HashSet<Assembly> scriptAssemblies = new HashSet<Assembly>();
		static readonly Dictionary<FieldInfo, object> initialStatics = new Dictionary<FieldInfo, object>();

		public Copy() {
			All.Add(this);
			Number = All.Count;
		}

		// Ends every copy and the master server's list, and starts the clock again.
		public static void Reset() {
			All.Clear();
			MasterServer.hosts.Clear();
			Current = null;
			frame = 0;
		}

		// Makes this copy the running one, swapping the scripts' static fields.
		public void Enter() {
			if (Current == this)
				return;
			foreach (FieldInfo f in initialStatics.Keys) {
				if (Current != null)
					Current.statics[f] = f.GetValue(null);
				f.SetValue(null, statics.TryGetValue(f, out object v) ? v : initialStatics[f]);
			}
			Current = this;
		}

		internal static void Register(Type script) {
			if (script.Assembly == typeof(Copy).Assembly || !scriptAssemblies.Add(script.Assembly))
				return;
			foreach (Type t in script.Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsLiteral && !f.IsInitOnly)
						initialStatics[f] = f.GetValue(null);
		}

		// Builds a scene from the registry in this copy, in place of the one it had.
		public bool Load(string scene) {
			Enter();
			if (!Scenes.TryGetValue(scene, out Action build)) {
				Debug.LogError("Level '" + scene + "' couldn't be loaded");
				return false;
			}
			Objects.Clear();
			views.Clear();
			coroutines.Clear();
			touching.Clear();
			build();
			return true;
		}

		internal void LoadLater(string scene) {
			pendingLevel = scene;
		}

		// Takes a built object out of the running scene, as a prefab to instantiate.
		public static GameObject Prefab(GameObject go) {
			foreach (Transform t in go.GetComponentsInChildren(typeof(Transform)))
				Current.Objects.Remove(t.gameObject);
			return go;
		}

		public GameObject Find(string name) {
			return Objects.FirstOrDefault(o => o.name == name);
		}

		// What the host does to this copy: it answers in the copy's next step.
		public void Press(string control) { presses.Add(control.Trim()); }
		public void Type(string text) { typed = text; }
		public void Set(string control, float value) { sets[control.Trim()] = value; }
		public void Key(KeyCode key) { keysPressed.Add(key); }
		public void Axis(string name, float value) { axes[name] = value; }

		public static void Run(float seconds) {
			for (int n = Mathf.RoundToInt(seconds / Step); n > 0; n--) {
				frame++;
				foreach (Copy copy in All.ToArray())
					copy.Frame();
			}
		}

		void Frame() {
			Enter();
			keys = keysPressed;
			keysPressed = new HashSet<KeyCode>();
			while (queueRunning && inbox.Count > 0)
				inbox.Dequeue()();

			MonoBehaviour[] scripts = Scripts(false);
			foreach (MonoBehaviour s in scripts.Where(s => !s.awoken)) {
				s.awoken = true;
				Invoke(s, "Awake");
			}
			foreach (MonoBehaviour s in scripts.Where(s => !s.started)) {
				s.started = true;
				Invoke(s, "Start");
			}
			Send("Update");
			foreach (Coroutine c in coroutines.ToArray())
				if (c.frame < frame && Time.time >= c.wakeAt)
					c.Resume();

			Physics();
			Send("LateUpdate");
			if (frame % 4 == 0)
				Network.Synchronize(this);

			pass = new List<Control>();
			Send("OnGUI");
			Controls = pass;
			foreach (string key in presses.Concat(sets.Keys))
				Output?.Invoke("[" + Number + "] nothing to press: " + key);
			presses.Clear();
			sets.Clear();

			if (pendingLevel != null) {
				string level = pendingLevel;
				pendingLevel = null;
				Load(level);
			}
		}

		// The components of the active objects, in scene order.
		internal IEnumerable<Component> Components() {
			return Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components);
		}

		MonoBehaviour[] Scripts(bool startedOnly) {
			return Components().OfType<MonoBehaviour>().Where(s => !startedOnly || s.started).ToArray();
		}

		internal void Send(string message, params object[] args) {
			foreach (MonoBehaviour s in Scripts(true))
				Invoke(s, message, args);
		}

		// Runs an RPC on the object of the view at that place among the scene's views.
		internal void Call(int view, string name, object[] args) {
			if (view >= views.Count || !views[view].gameObject.Send(name, args))
				Debug.LogError("RPC call failed because the function '" + name + "' does not exist");
		}

		// Pushed bodies move and slow down as on a floor; then contacts start.
		void Physics() {
			var colliders = new List<Collider>();
			foreach (GameObject o in Objects.Where(o => o.activeInHierarchy)) {
				Rigidbody body = o.GetComponent<Rigidbody>();
				if (body && !body.isKinematic && body.velocity != Vector3.zero) {
					o.transform.position += body.velocity * Step;
					body.velocity *= Mathf.Max(0, 1 - 5 * Step);
				}
				if (o.GetComponent<Collider>() is Collider c)
					colliders.Add(c);
			}
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < colliders.Count; i++)
				for (int j = i + 1; j < colliders.Count; j++) {
					Collider a = colliders[i], b = colliders[j];
					if ((a.rigidbody || b.rigidbody) && Vector3.Distance(a.transform.position, b.transform.position) < a.radius + b.radius)
						now.Add((a, b));
				}
			foreach ((Collider a, Collider b) in now.Where(p => !touching.Contains(p))) {
				a.gameObject.Send("OnCollisionEnter", new Collision(b));
				b.gameObject.Send("OnCollisionEnter", new Collision(a));
			}
			touching = now;
		}

		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo Method(Type type, string name) {
			if (!methods.TryGetValue((type, name), out MethodInfo m)) {
				for (Type t = type; m == null && t != null; t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == name);
				methods[(type, name)] = m;
			}
			return m;
		}

		// Calls a script's method by name, as the engine sends its messages; a fault is logged.
		internal static bool Invoke(Component target, string name, params object[] args) {
			MethodInfo m = Method(target.GetType(), name);
			if (m == null)
				return false;
			int count = m.GetParameters().Length;
			if (args.Length == count + 1 && args[count] is NetworkMessageInfo)
				args = args.Take(count).ToArray();
			try {
				m.Invoke(target, count == 0 ? null : args);
			} catch (TargetInvocationException e) {
				Debug.LogError(e.InnerException.GetType().Name + ": " + e.InnerException.Message + " in " + target.GetType().Name + "." + name
					+ "\n" + e.InnerException.StackTrace);
			}
			return true;
		}

		// Whether the host meant this control, the last drawn, by its number or its text.
		internal bool Means(string key, Control c) {
			return int.TryParse(key, out int n) ? n == pass.Count - 1 : key.Equals(c.Text.Trim(), StringComparison.OrdinalIgnoreCase);
		}

		// Answers a press of this control once.
		internal bool Pressed(Control c) {
			int i = presses.FindIndex(k => Means(k, c));
			if (i >= 0)
				presses.RemoveAt(i);
			return i >= 0;
		}

		// The screen: the controls of the last GUI pass, the active objects and the cursor.
		public string Screen() {
			var s = new StringBuilder("copy " + Number + ":\n");
			for (int i = 0; i < Controls.Count; i++)
				s.Append("  [" + i + "] " + Controls[i] + "\n");
			foreach (GameObject o in Objects.Where(o => o.activeInHierarchy)) {
				Transform t = o.transform;
				s.Append("  " + o.name + " (" + o.tag + ") at " + t.position + " facing " + t.eulerAngles);
				if (o.GetComponent<TextMesh>() is TextMesh text)
					s.Append(" text \"" + text.text + "\"");
				s.Append("\n");
			}
			return s.Append("  cursor " + (cursorLocked ? "locked" : "free")).ToString();
		}
	}
}
