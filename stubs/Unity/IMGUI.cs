// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIUtility, GUIStyle, GUISkin,
// GUILayoutOption).
// Nothing is drawn: each control writes one line of text into the frame's text, and each
// interactive control gets a number in draw order, by which the host clicks it or sets its value
// for the next frame (EngineLoop.Click, EngineLoop.Set).
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
    public static class GUI
    {
        internal static readonly HashSet<int> Clicks = new HashSet<int>();
        internal static readonly Dictionary<int, string> Values = new Dictionary<int, string>();
        private static readonly StringBuilder Text = new StringBuilder();
        private static int _controls;

        public delegate void WindowFunction(int id);

        public static Color color { get; set; } = Color.white;

        public static GUISkin skin { get; } = new GUISkin();

        public static void DragWindow(Rect position)
        {
        }

        internal static void BeginFrame()
        {
            // A frame in which no control is given a value lets go of the mouse.
            if (Values.Count == 0) GUIUtility.hotControl = 0;
            Text.Clear();
            _controls = 0;
        }

        internal static string EndFrame()
        {
            Clicks.Clear();
            Values.Clear();
            return Text.ToString();
        }

        internal static void Line(string line) => Text.AppendLine(line);

        /// <summary>Numbers the next interactive control and writes its line.</summary>
        internal static int Control(string line)
        {
            _controls++;
            Line("[" + _controls + "] " + line);
            return _controls;
        }

        internal static bool Clicked(int control) => Clicks.Contains(control);

        internal static bool TryValue(int control, out string value) => Values.TryGetValue(control, out value);
    }

    /// <summary>
    /// The control that holds the mouse: a slider given a value holds it, as while it is dragged,
    /// until a frame in which no control is given a value.
    /// </summary>
    public static class GUIUtility
    {
        public static int hotControl { get; set; }
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            richText = other.richText;
            wordWrap = other.wordWrap;
        }

        public bool richText { get; set; }
        public bool wordWrap { get; set; }

        public static implicit operator GUIStyle(string styleName) => new GUIStyle();
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            GUI.Line("=== " + text + " ===");
            func(id);
            return screenRect;
        }

        public static void Label(string text, params GUILayoutOption[] options) => GUI.Line(text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Line(text);

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return GUI.Clicked(GUI.Control("button \"" + text + "\""));
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => Toggle(value, text, GUI.skin.label, options);

        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            int control = GUI.Control("toggle " + (value ? "on" : "off") + " \"" + text + "\"");
            return GUI.Clicked(control) ? !value : value;
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            int control = GUI.Control("text \"" + text + "\"");
            return GUI.TryValue(control, out string value) ? value : text;
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            int control = GUI.Control("slider " + value.ToString(CultureInfo.InvariantCulture) + " (" + leftValue.ToString(CultureInfo.InvariantCulture) + ".." + rightValue.ToString(CultureInfo.InvariantCulture) + ")");
            if (!GUI.TryValue(control, out string set)) return value;
            GUIUtility.hotControl = control;
            return Mathf.Clamp(float.Parse(set, CultureInfo.InvariantCulture), Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue));
        }

        public static void Space(float pixels) { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
    }
}
