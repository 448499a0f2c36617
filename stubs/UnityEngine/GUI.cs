// Stand-in for the Unity engine's immediate-mode GUI and input: each OnGUI pass records what it draws
// (GUI.Drawn), a button returns true once for a label clicked with GUI.Click, a text field takes text
// typed with GUI.Type; Input's keys, axes, mouse and touches are set by the host or a test.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyleState { public Color textColor = Color.black; }

    public class GUIStyle
    {
        public string name = string.Empty;
        public int fontSize;
        public float fixedWidth, fixedHeight;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            fontSize = other.fontSize;
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }
        public static implicit operator GUIStyle(string str) { return GUI.skin.GetStyle(str); }
    }

    public class GUISkin : Object
    {
        public List<GUIStyle> customStyles = new List<GUIStyle>();
        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle s = customStyles.Find(x => string.Equals(x.name, styleName, StringComparison.OrdinalIgnoreCase));
            // An unknown style name gives a new empty style, which is added to the skin and
            // returned on later calls. Unity's GetStyle instead logs a warning and returns the
            // skin's error style.
            if (s == null) { s = new GUIStyle { name = styleName }; customStyles.Add(s); }
            return s;
        }
    }

    public static class GUI
    {
        static GUISkin s_Default = new GUISkin(), s_Skin;
        static List<string> s_Pass = new List<string>();
        static string s_Click, s_Typed;

        /// <summary>The texts the last OnGUI pass drew: labels, buttons and text fields.</summary>
        public static List<string> Drawn = new List<string>();
        public static Color color = Color.white;
        public static bool changed;
        public static int depth;

        public static GUISkin skin { get { return s_Skin ?? s_Default; } set { s_Skin = value; } }

        /// <summary>The next pass's button with this label returns true.</summary>
        public static void Click(string label) { s_Click = label; }
        /// <summary>The next pass's text field takes this text.</summary>
        public static void Type(string text) { s_Typed = text; }

        internal static void Reset() { s_Skin = null; s_Click = s_Typed = null; Drawn = new List<string>(); color = Color.white; changed = false; }
        internal static void BeginPass() { s_Pass = new List<string>(); changed = false; s_Skin = null; color = Color.white; }
        internal static void EndPass() { Drawn = s_Pass; s_Click = s_Typed = null; }

        internal static void Record(string text) { s_Pass.Add(text); }
        internal static bool Pressed(string text)
        {
            Record(text);
            if (s_Click == null || s_Click != text) return false;
            s_Click = null;
            return true;
        }

        public static void Label(Rect position, string text) { Record(text); }
        public static void Label(Rect position, string text, GUIStyle style) { Record(text); }

        public static string TextField(Rect position, string text, GUIStyle style)
        {
            if (s_Typed != null) { text = s_Typed; s_Typed = null; changed = true; }
            Record(text);
            return text;
        }
    }

    public class GUILayoutOption { }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void BeginArea(Rect screenRect, string text) { }
        public static void BeginArea(Rect screenRect, string text, GUIStyle style) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        /// <summary>
        /// Scrolling never moves here: the position comes back as passed. Unity returns the
        /// position after the user's scrolling.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition) { return scrollPosition; }
        public static void EndScrollView() { }
        public static void FlexibleSpace() { }
        public static void Label(string text) { GUI.Record(text); }
        public static void Label(string text, GUIStyle style) { GUI.Record(text); }
        public static bool Button(string text, GUIStyle style) { return GUI.Pressed(text); }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
        public int tapCount;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Mouse0 = 323
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static List<Touch> s_Touches = new List<Touch>();
        static bool s_Mouse, s_MouseDown, s_MouseUp;
        static Vector3 s_MousePosition;

        /// <summary>Presses or releases a key; GetKeyDown/GetKeyUp see it during the next frame.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && s_Held.Add(key)) s_Down.Add(key);
            if (!down && s_Held.Remove(key)) s_Up.Add(key);
        }
        public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }
        public static void SetMouse(Vector3 position, bool down)
        {
            s_MousePosition = position;
            if (down && !s_Mouse) s_MouseDown = true;
            if (!down && s_Mouse) s_MouseUp = true;
            s_Mouse = down;
        }
        public static void SetTouches(params Touch[] touches) { s_Touches = new List<Touch>(touches); }

        internal static void EndFrame() { s_Down.Clear(); s_Up.Clear(); s_MouseDown = s_MouseUp = false; }
        internal static void Reset() { s_Held.Clear(); EndFrame(); s_Axes.Clear(); s_Touches.Clear(); s_Mouse = false; s_MousePosition = Vector3.zero; }

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        /// <summary>
        /// An axis never set with SetAxis reads as 0 here. Unity throws an ArgumentException for an
        /// axis that is not set up in the input settings.
        /// </summary>
        public static float GetAxis(string axisName) { float v; return s_Axes.TryGetValue(axisName, out v) ? v : 0f; }
        public static Vector3 mousePosition { get { return s_MousePosition; } }
        /// <summary>
        /// Only button 0 is modelled, so buttons 1 and 2 always read false. Unity also tracks the
        /// right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && s_Mouse; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_MouseDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_MouseUp; }
        public static int touchCount { get { return s_Touches.Count; } }
        public static Touch GetTouch(int index) { return s_Touches[index]; }
        public static Touch[] touches { get { return s_Touches.ToArray(); } }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Stand-in for the UI text component: keeps its text.</summary>
    public class Text : MonoBehaviour { public string text = string.Empty; }
}
