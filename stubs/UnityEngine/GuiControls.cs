// Stand-in for UnityEngine's IMGUI calls (GUI, GUILayout): each control is recorded by GuiRecorder and answers its scripted clicks and input.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        static GUISkin s_Skin;
        // Where the enclosing window or area starts, in GUI units.
        static Vector2 s_Origin;
        static readonly Stack<Vector2> s_Origins = new Stack<Vector2>();

        public static GUISkin skin
        {
            get
            {
                if (s_Skin == null)
                {
                    s_Skin = ScriptableObject.CreateInstance<GUISkin>();
                    s_Skin.name = "GameSkin";
                    s_Skin.hideFlags = HideFlags.HideAndDontSave;
                }
                return s_Skin;
            }
        }

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        // Called by the frame loop around the OnGUI pass.
        internal static void EngineBeginFrame(KeyCode pressed)
        {
            matrix = Matrix4x4.identity;
            s_Origin = new Vector2(0f, 0f);
            s_Origins.Clear();
            GuiRecorder.Begin();
            // Only one event is made per frame: Repaint, or KeyDown when a key was pressed. Unity
            // calls OnGUI several times a frame, with Layout and Repaint among the events.
            var e = new Event { type = pressed == KeyCode.None ? EventType.Repaint : EventType.KeyDown, keyCode = pressed };
            Event.current = e;
        }

        internal static void EngineEndFrame()
        {
            GuiRecorder.End();
            Event.current = null;
        }

        internal static void PushOrigin(Vector2 p)
        {
            s_Origins.Push(s_Origin);
            s_Origin = new Vector2(s_Origin.x + p.x, s_Origin.y + p.y);
        }

        internal static void PopOrigin()
        {
            if (s_Origins.Count > 0) s_Origin = s_Origins.Pop();
        }

        // From the enclosing window's coordinates to the screen.
        static Rect ToScreen(Rect r)
        {
            Vector3 a = matrix.MultiplyPoint3x4(new Vector3(s_Origin.x + r.x, s_Origin.y + r.y, 0f));
            Vector3 b = matrix.MultiplyPoint3x4(new Vector3(s_Origin.x + r.xMax, s_Origin.y + r.yMax, 0f));
            return new Rect(a.x, a.y, b.x - a.x, b.y - a.y);
        }

        static string Text(GUIContent c) { return c == null ? "" : c.text; }

        // Shared with GUILayout, whose controls have no rect.
        internal static bool DoButton(string kind, string text, bool hasRect, Rect r)
        {
            // Nothing checks that this runs inside OnGUI, whereas Unity throws an
            // ArgumentException for GUI calls made outside it.
            return GuiRecorder.Clicked(GuiRecorder.Add(kind, text, hasRect, hasRect ? ToScreen(r) : r));
        }

        internal static void DoLabel(string kind, string text, bool hasRect, Rect r)
        {
            GuiRecorder.Add(kind, text, hasRect, hasRect ? ToScreen(r) : r);
        }

        internal static float DoSlider(float value, float left, float right, bool hasRect, Rect r)
        {
            GuiControl c = GuiRecorder.Add("slider", null, hasRect, hasRect ? ToScreen(r) : r);
            string s = GuiRecorder.Input(c);
            float f;
            if (s != null && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                value = Mathf.Clamp(f, Mathf.Min(left, right), Mathf.Max(left, right));
            c.Text = value.ToString("0.###", CultureInfo.InvariantCulture);
            return value;
        }

        internal static string DoTextField(string text, int maxLength, bool hasRect, Rect r)
        {
            GuiControl c = GuiRecorder.Add("textfield", null, hasRect, hasRect ? ToScreen(r) : r);
            string s = GuiRecorder.Input(c);
            if (s != null) text = s.Length > maxLength ? s.Substring(0, maxLength) : s;
            c.Text = text ?? "";
            return text;
        }

        // The window is recorded, then its function runs at once with positions inside it.
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style)
        {
            DoLabel("window", Text(content), true, clientRect);
            PushOrigin(clientRect.position);
            try { if (func != null) func(id); }
            finally { PopOrigin(); }
            // The rect is handed back unchanged, where Unity returns the window's rect after any
            // dragging by the user.
            return clientRect;
        }

        /// <summary>
        /// The body is empty: Unity makes the window draggable by this area, but here nothing
        /// happens.
        /// </summary>
        public static void DragWindow(Rect position) { }

        public static bool Button(Rect position, string text, GUIStyle style) { return DoButton("button", text, true, position); }

        public static void Label(Rect position, string text, GUIStyle style) { DoLabel("label", text, true, position); }

        // Pictures are not recorded.
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public static class GUILayout
    {
        static readonly Rect s_NoRect = new Rect(0f, 0f, 0f, 0f);

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.DoLabel("label", text, false, s_NoRect); }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.DoButton("button", text, false, s_NoRect); }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return GUI.DoSlider(value, leftValue, rightValue, false, s_NoRect); }

        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return GUI.DoTextField(text, maxLength, false, s_NoRect); }

        // Layout itself is not computed: groups and spacing only keep the calls valid.
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }

        public static void BeginArea(Rect screenRect) { GUI.PushOrigin(screenRect.position); }
        public static void EndArea() { GUI.PopOrigin(); }

        // The scroll position is handed back unchanged: nothing is scrolled.
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }

        /// <summary>
        /// The size is dropped and the option is empty, whereas Unity keeps the size and lays the
        /// control out by it.
        /// </summary>
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
    }
}
