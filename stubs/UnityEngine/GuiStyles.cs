// Stand-in for UnityEngine's IMGUI styling and events (GUIStyle, GUISkin, GUIContent, RectOffset, Event...): plain data, nothing is drawn.

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2 }

    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5 }

    public enum EventType { KeyDown = 4, Repaint = 7, Used = 12 }

    public class Event
    {
        // Set only during the GUI pass.
        public static Event current { get; set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }

        /// <summary>
        /// The event is marked used whatever its type, with no check. Unity logs a message when Use
        /// is called on a Repaint or Layout event.
        /// </summary>
        public void Use() { type = EventType.Used; }
    }

    public class RectOffset
    {
        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }

        internal RectOffset Copy() { return new RectOffset(left, right, top, bottom); }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
        public Texture2D background { get; set; }

        internal GUIStyleState Copy() { return new GUIStyleState { textColor = textColor, background = background }; }
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
            normal = new GUIStyleState(); hover = new GUIStyleState(); active = new GUIStyleState(); focused = new GUIStyleState();
            onNormal = new GUIStyleState(); onFocused = new GUIStyleState();
            padding = new RectOffset(); margin = new RectOffset(); border = new RectOffset();
        }

        // A copy with its own states and offsets, so changing it leaves the original alone.
        public GUIStyle(GUIStyle other)
        {
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onFocused = other.onFocused.Copy();
            padding = other.padding.Copy(); margin = other.margin.Copy(); border = other.border.Copy();
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            wordWrap = other.wordWrap;
            richText = other.richText;
            alignment = other.alignment;
        }

        public GUIStyleState normal { get; set; }
        public GUIStyleState hover { get; set; }
        public GUIStyleState active { get; set; }
        public GUIStyleState focused { get; set; }
        public GUIStyleState onNormal { get; set; }
        public GUIStyleState onFocused { get; set; }
        public RectOffset padding { get; set; }
        public RectOffset margin { get; set; }
        public RectOffset border { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");

        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; }
    }

    public class GUISkin : ScriptableObject
    {
        public GUISkin()
        {
            label = Style(TextAnchor.UpperLeft);
            button = Style(TextAnchor.MiddleCenter);
            window = Style(TextAnchor.UpperCenter);
            window.padding = new RectOffset(8, 8, 20, 8);
        }

        static GUIStyle Style(TextAnchor alignment)
        {
            var s = new GUIStyle { alignment = alignment, richText = true };
            s.normal.textColor = new Color(0.9f, 0.9f, 0.9f, 1f);
            return s;
        }

        public GUIStyle label { get; set; }
        public GUIStyle button { get; set; }
        public GUIStyle window { get; set; }
    }

    public sealed class GUILayoutOption
    {
    }
}
