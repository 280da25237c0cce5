// Stand-in for the Unity engine, not the engine itself: immediate-mode GUI that records each
// control of a pass for the host to read and press, and the input and screen the host sets.
using System.Linq;

namespace UnityEngine {
	// One control of a GUI pass: its kind, text and value.
	public class Control {
		public string Kind, Text;
		public object Value;

		public override string ToString() { return Kind + " \"" + Text + "\"" + (Value == null ? "" : " = " + Value); }
	}

	public sealed class GUILayoutOption { }

	public static class GUI {
		public delegate void WindowFunction(int id);

		public static GUISkin skin;

		internal static Control Draw(string kind, string text, object value = null) {
			var c = new Control { Kind = kind, Text = text ?? "", Value = value };
			Copy.Current.pass.Add(c);
			return c;
		}

		public static void Box(Rect position, string text) { Draw("Box", text); }
		public static bool Button(Rect position, string text) { return Copy.Current.Pressed(Draw("Button", text)); }

		// The window's title, then its contents at once.
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) {
			Draw("Window", text);
			func(id);
			return clientRect;
		}
	}

	public static class GUILayout {
		/// <summary>
		/// Width and Height ignore their argument in this stub, and the layout calls below do
		/// nothing, unlike Unity, where options and groups size and place the controls.
		/// </summary>
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }
		public static void BeginHorizontal() { }
		public static void EndHorizontal() { }
		public static void BeginVertical() { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition) { return scrollPosition; }
		public static void EndScrollView() { }

		public static void Box(string text, params GUILayoutOption[] options) { GUI.Draw("Box", text); }
		public static void Label(string text, params GUILayoutOption[] options) { GUI.Draw("Label", text); }
		public static bool Button(string text, params GUILayoutOption[] options) { return Copy.Current.Pressed(GUI.Draw("Button", text)); }

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) {
			return Copy.Current.Pressed(GUI.Draw("Toggle", text, value)) ? !value : value;
		}

		// The text the host typed last goes to the next field drawn.
		public static string TextField(string text, params GUILayoutOption[] options) {
			Copy copy = Copy.Current;
			if (copy.typed != null) {
				text = copy.typed;
				copy.typed = null;
			}
			GUI.Draw("TextField", text);
			return text;
		}

		public static float HorizontalScrollbar(float value, float size, float leftValue, float rightValue, params GUILayoutOption[] options) {
			Copy copy = Copy.Current;
			Control bar = GUI.Draw("Scrollbar", "", value + " of " + leftValue + " to " + rightValue);
			string key = copy.sets.Keys.FirstOrDefault(k => copy.Means(k, bar));
			if (key == null)
				return value;
			value = copy.sets[key];
			copy.sets.Remove(key);
			return Mathf.Clamp(value, leftValue, rightValue - size);
		}
	}

	public static class GUIUtility {
		public static int keyboardControl;
	}

	/// <summary>
	/// This stub defines only three keys, unlike Unity's KeyCode, which has a member for each key.
	/// </summary>
	public enum KeyCode { Tab = 9, Space = 32, C = 99 }

	public static class Input {
		public static bool GetKeyDown(KeyCode key) { return Copy.Current.keys.Contains(key); }
		public static float GetAxis(string axisName) { return Copy.Current.axes.TryGetValue(axisName, out float v) ? v : 0; }
	}

	public static class Screen {
		/// <summary>
		/// This stub fixes the screen at 1024 by 768, unlike Unity, which reports the actual screen
		/// or window size.
		/// </summary>
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
		public static bool lockCursor { get { return Copy.Current.cursorLocked; } set { Copy.Current.cursorLocked = value; } }
	}
}
