// Stand-in for the engine's immediate-mode GUI (GUI, GUILayout) that the test scenes draw debug panels with in OnGUI.
// Nothing is drawn: the host presses buttons and fills fields by label, and reads the labels drawn in the last frame.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class GUILayoutOption {
		internal enum Type { fixedWidth, fixedHeight }

		internal readonly Type type;
		internal readonly float value;

		internal GUILayoutOption(Type type, float value) {
			this.type = type;
			this.value = value;
		}
	}

	/// <summary>A named look; a string converts to the style of that name.</summary>
	public class GUIStyle {
		public string name { get; set; } = string.Empty;

		public static implicit operator GUIStyle(string str) { return new GUIStyle { name = str }; }
	}

	//--------------------------------------------------------------
	public class GUI {
		private static readonly List<string> s_Presses = new List<string>();
		private static readonly Dictionary<string, string> s_Fills = new Dictionary<string, string>();
		private static readonly List<string> s_Drawn = new List<string>();
		private static int s_Frame = -1;
		private static int s_Depth;
		private static string s_LastLabel;

		/// <summary>Texts of the controls drawn in the last frame that drew any, in drawing order.</summary>
		public static IReadOnlyList<string> drawnLabels { get { return s_Drawn; } }

		/// <summary>Host: the next button (or toggle, grid item) drawn with this label is clicked.</summary>
		public static void pressButton(string label) { s_Presses.Add(label); }

		/// <summary>Host: the next text field drawn after a Label with this text returns text.</summary>
		public static void fillField(string label, string text) { s_Fills[label] = text; }

		/// <summary>Clears the host's requests and the drawn labels (the engine's reset).</summary>
		internal static void reset() {
			s_Presses.Clear();
			s_Fills.Clear();
			s_Drawn.Clear();
			s_Frame = -1;
			s_Depth = 0;
			s_LastLabel = null;
		}

		/// <summary>The first control of a frame starts a new list.</summary>
		private static void rollFrame() {
			if (s_Frame != Time.frameCount) {
				s_Frame = Time.frameCount;
				s_Drawn.Clear();
				s_Depth = 0;
				s_LastLabel = null;
			}
		}

		private static void draw(string text) {
			rollFrame();
			s_Drawn.Add(text ?? string.Empty);
		}

		internal static void label(string text) {
			draw(text);
			s_LastLabel = text;
		}

		/// <summary>Draws a clickable control; true when the host pressed its label.</summary>
		internal static bool click(string text) {
			draw(text);
			return s_Presses.Remove(text);
		}

		/// <summary>Draws a text field; it returns the host's fill for the last label, once.</summary>
		internal static string field(string text) {
			rollFrame();
			string key = s_LastLabel ?? string.Empty;
			string filled;
			if (s_Fills.TryGetValue(key, out filled)) {
				s_Fills.Remove(key);
				text = filled;
			}
			draw(text);
			return text;
		}

		internal static void begin() {
			rollFrame();
			s_Depth++;
		}

		internal static void end() {
			rollFrame();
			if (s_Depth == 0) {
				throw new ArgumentException("EndLayoutGroup: BeginLayoutGroup must be called first.");
			}
			s_Depth--;
		}

		public static bool Button(Rect position, string text) { return click(text); }

		/// <summary>A layout group closed when disposed.</summary>
		public abstract class Scope : IDisposable {
			protected abstract void CloseScope();

			public void Dispose() { CloseScope(); }
		}
	}

	//--------------------------------------------------------------
	public class GUILayout {
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.Type.fixedWidth, width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.Type.fixedHeight, height); }

		public static void Label(string text, params GUILayoutOption[] options) { GUI.label(text); }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.click(text); }
		public static string TextField(string text, params GUILayoutOption[] options) { return GUI.field(text); }

		/// <summary>A pressed label flips the value.</summary>
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) {
			return GUI.click(text) ? !value : value;
		}

		/// <summary>The index of the pressed item, else selected.</summary>
		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) {
			for (int i = 0; i < texts.Length; i++) {
				if (GUI.click(texts[i])) {
					selected = i;
				}
			}
			return selected;
		}

		public static void Space(float pixels) {}

		public static void BeginHorizontal(params GUILayoutOption[] options) { GUI.begin(); }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { GUI.begin(); }
		public static void EndHorizontal() { GUI.end(); }
		public static void BeginVertical(params GUILayoutOption[] options) { GUI.begin(); }
		public static void EndVertical() { GUI.end(); }

		/// <summary>Nothing scrolls, so the position stays as given.</summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) {
			GUI.begin();
			return scrollPosition;
		}

		public static void EndScrollView() { GUI.end(); }

		public class HorizontalScope : GUI.Scope {
			public HorizontalScope(params GUILayoutOption[] options) { BeginHorizontal(options); }
			protected override void CloseScope() { EndHorizontal(); }
		}

		public class VerticalScope : GUI.Scope {
			public VerticalScope(params GUILayoutOption[] options) { BeginVertical(options); }
			protected override void CloseScope() { EndVertical(); }
		}

		public class ScrollViewScope : GUI.Scope {
			public Vector2 scrollPosition { get; set; }

			public ScrollViewScope(Vector2 scrollPosition, params GUILayoutOption[] options) {
				this.scrollPosition = BeginScrollView(scrollPosition, options);
			}

			protected override void CloseScope() { EndScrollView(); }
		}
	}
}
