// Stand-in for the Unity engine, not the engine itself: the objects of a scene, their components
// and the engine services the scripts call (time, log, level loading, coroutines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	/// <summary>
	/// In this stub an Object converts to false only when it is null, unlike Unity, where an object
	/// that has been destroyed also converts to false.
	/// </summary>
	public class Object {
		string objectName;
		public virtual string name { get { return objectName; } set { objectName = value; } }

		public static implicit operator bool(Object o) { return o != null; }

		/// <summary>
		/// The type is given by its short name here, unlike Unity, which gives the
		/// namespace-qualified name, such as UnityEngine.GameObject.
		/// </summary>
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		// Clones the object's game object, its children and components into the running scene;
		// references within the clone point to the clone's own parts.
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject clone = Clone(source, null, map);
			foreach (Component c in map.Values.OfType<Component>())
				foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object own))
						f.SetValue(c, own);
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			return map[original];
		}

		static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map) {
			var go = new GameObject(source.name) { tag = source.tag };
			go.SetActive(source.activeSelf);
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.parent = parent;
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			foreach (Component c in source.components.Skip(1)) {
				var copy = (Component)c.MemberwiseClone();
				copy.gameObject = go;
				if (copy is MonoBehaviour s)
					s.awoken = s.started = false;
				go.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform.children)
				Clone(child.gameObject, go.transform, map);
			return go;
		}

		public static Object FindObjectOfType(Type type) {
			return FindObjectsOfType(type).FirstOrDefault();
		}

		// An array of the asked type, in scene order.
		public static Object[] FindObjectsOfType(Type type) {
			Component[] found = Copy.Current.Components().Where(type.IsInstanceOfType).ToArray();
			var result = (Object[])Array.CreateInstance(type, found.Length);
			Array.Copy(found, result, found.Length);
			return result;
		}
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		public string tag = "Untagged";
		public bool activeSelf { get; private set; } = true;
		public Transform transform { get; }

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			Copy.Current.Objects.Add(this);
		}

		public bool activeInHierarchy {
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		/// <summary>
		/// Only the flag changes here, unlike Unity, where activating or deactivating an object
		/// also calls OnEnable or OnDisable on its scripts.
		/// </summary>
		public void SetActive(bool value) { activeSelf = value; }

		// The value a loaded scene gives a null field of a kind the engine serialises.
		static object Empty(Type t) {
			if (t == typeof(string))
				return "";
			if (t.IsArray)
				return Array.CreateInstance(t.GetElementType(), 0);
			bool list = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
			return list || t.IsSerializable && !typeof(Object).IsAssignableFrom(t) ? Activator.CreateInstance(t) : null;
		}

		// Adds a component; its null public fields get the values a loaded scene gives them.
		public Component AddComponent(Type type) {
			var c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
				if (f.GetValue(c) == null && !f.IsNotSerialized)
					f.SetValue(c, Empty(f.FieldType));
			components.Add(c);
			if (c is MonoBehaviour)
				Copy.Register(type);
			if (c is NetworkView view)
				view.Added();
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		// Its own first, then its children's.
		public Component[] GetComponentsInChildren(Type type) {
			return components.Where(type.IsInstanceOfType)
				.Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren(type))).ToArray();
		}

		public void SendMessage(string methodName) {
			if (!Send(methodName))
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		internal bool Send(string message, params object[] args) {
			bool received = false;
			foreach (MonoBehaviour s in components.OfType<MonoBehaviour>().ToArray())
				received |= Copy.Invoke(s, message, args);
			return received;
		}

		public static GameObject Find(string name) { return Copy.Current.Find(name); }
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public NetworkView networkView { get { return gameObject.GetComponent<NetworkView>(); } }
		public Rigidbody rigidbody { get { return gameObject.GetComponent<Rigidbody>(); } }
		public Collider collider { get { return gameObject.GetComponent<Collider>(); } }
	}

	public class MonoBehaviour : Component {
		internal bool awoken, started;

		// Runs the routine to its first yield now, and on from there as its waits end.
		public Coroutine StartCoroutine(IEnumerator routine) {
			var c = new Coroutine { routine = routine, copy = Copy.Current };
			c.Resume();
			return c;
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction {
		internal IEnumerator routine;
		internal Copy copy;
		internal float wakeAt;
		internal int frame;

		internal void Resume() {
			copy.coroutines.Remove(this);
			frame = Copy.frame;
			try {
				if (!routine.MoveNext())
					return;
			} catch (Exception e) {
				Debug.LogError(e.GetType().Name + ": " + e.Message + " in a coroutine");
				return;
			}
			wakeAt = routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
			copy.coroutines.Add(this);
		}
	}

	public class Transform : Component {
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;
		internal Vector3 localPosition;
		internal Quaternion localRotation = Quaternion.identity;

		// Setting the parent keeps the world position and rotation.
		public Transform parent {
			get { return parentTransform; }
			set {
				Vector3 p = position;
				Quaternion r = rotation;
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
				position = p;
				rotation = r;
			}
		}

		public Vector3 position {
			get { return parent == null ? localPosition : parent.TransformPoint(localPosition); }
			set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
		}

		public Quaternion rotation {
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 point) { return position + rotation * point; }
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public void Translate(Vector3 translation) { position += rotation * translation; }
		public void Rotate(Vector3 eulerAngles) { localRotation = localRotation * Quaternion.Euler(eulerAngles); }
		public void LookAt(Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position); }
	}

	public enum ForceMode { Force, Impulse }

	public class Rigidbody : Component {
		public bool isKinematic, freezeRotation;
		public float mass = 1;
		internal Vector3 velocity;

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
			if (!isKinematic)
				velocity += force / mass * (mode == ForceMode.Impulse ? 1 : Copy.Step);
		}
	}

	// A sphere, in this stand-in.
	public class Collider : Component {
		public float radius = 0.5f;
	}

	public class Collision {
		public Collider collider { get; }
		public GameObject gameObject { get { return collider.gameObject; } }
		internal Collision(Collider other) { collider = other; }
	}

	public class TextMesh : Component {
		public string text = "";
	}

	public class Texture : Object { }
	public class AudioClip : Object { }
	public class GUISkin : Object { }

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RPC : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		/// <summary>
		/// The type is ignored in this stub, unlike Unity, where adding the marked script also adds
		/// the required component.
		/// </summary>
		public RequireComponent(Type type) { }
	}

	public static class Time {
		/// <summary>
		/// Time moves by a fixed Copy.Step for each frame here, unlike Unity, where it follows real
		/// elapsed time.
		/// </summary>
		public static float time { get { return Copy.frame * Copy.Step; } }
		public static float deltaTime { get { return Copy.Step; } }
	}

	public static class Application {
		public static bool runInBackground;
		public static void LoadLevel(string name) { Copy.Current.LoadLater(name); }
	}

	// Each line is printed and kept, marked with the copy's number.
	public static class Debug {
		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("warning: ", message); }
		public static void LogError(object message) { Write("error: ", message); }

		static void Write(string kind, object message) {
			Copy copy = Copy.Current;
			string line = kind + message;
			copy?.Log.Add(line);
			Copy.Output?.Invoke("[" + copy?.Number + "] " + line);
		}
	}
}
