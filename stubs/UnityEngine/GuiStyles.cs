// Stand-in for UnityEngine's IMGUI styling and events (GUIStyle, GUISkin, GUIContent, RectOffset, Event...): plain data, nothing is drawn.
using System;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7,
        Layout = 8, DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12, ValidateCommand = 13, ExecuteCommand = 14,
        DragExited = 15, ContextClick = 16
    }

    [Flags]
    public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64 }

    public class Event
    {
        public Event() { }

        public Event(Event other)
        {
            type = other.type;
            keyCode = other.keyCode;
            character = other.character;
            modifiers = other.modifiers;
            mousePosition = other.mousePosition;
        }

        // Set only during the GUI pass.
        public static Event current { get; set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public EventModifiers modifiers { get; set; }
        public Vector2 mousePosition { get; set; }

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
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }

        internal RectOffset Copy() { return new RectOffset(left, right, top, bottom); }

        public override string ToString() { return "RectOffset (l:" + left + " r:" + right + " t:" + top + " b:" + bottom + ")"; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
        public Texture2D background { get; set; }

        internal GUIStyleState Copy() { return new GUIStyleState { textColor = textColor, background = background }; }
    }

    public class GUIStyle
    {
        static GUIStyle s_None;

        public GUIStyle()
        {
            name = "";
            normal = new GUIStyleState(); hover = new GUIStyleState(); active = new GUIStyleState(); focused = new GUIStyleState();
            onNormal = new GUIStyleState(); onHover = new GUIStyleState(); onActive = new GUIStyleState(); onFocused = new GUIStyleState();
            padding = new RectOffset(); margin = new RectOffset(); border = new RectOffset(); overflow = new RectOffset();
            stretchWidth = true;
        }

        // A copy with its own states and offsets, so changing it leaves the original alone.
        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
            padding = other.padding.Copy(); margin = other.margin.Copy(); border = other.border.Copy(); overflow = other.overflow.Copy();
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            wordWrap = other.wordWrap;
            richText = other.richText;
            alignment = other.alignment;
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
            stretchWidth = other.stretchWidth;
            stretchHeight = other.stretchHeight;
        }

        public static GUIStyle none { get { return s_None ?? (s_None = new GUIStyle { name = "none" }); } }

        public string name { get; set; }
        public GUIStyleState normal { get; set; }
        public GUIStyleState hover { get; set; }
        public GUIStyleState active { get; set; }
        public GUIStyleState focused { get; set; }
        public GUIStyleState onNormal { get; set; }
        public GUIStyleState onHover { get; set; }
        public GUIStyleState onActive { get; set; }
        public GUIStyleState onFocused { get; set; }
        public RectOffset padding { get; set; }
        public RectOffset margin { get; set; }
        public RectOffset border { get; set; }
        public RectOffset overflow { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public TextAnchor alignment { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; }
        public bool stretchHeight { get; set; }

        public override string ToString() { return "GUIStyle '" + name + "'"; }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");

        public GUIContent() : this("", null, "") { }
        public GUIContent(string text) : this(text, null, "") { }
        public GUIContent(Texture image) : this("", image, "") { }
        public GUIContent(string text, Texture image) : this(text, image, "") { }
        public GUIContent(string text, string tooltip) : this(text, null, tooltip) { }
        public GUIContent(GUIContent src) : this(src.text, src.image, src.tooltip) { }

        public GUIContent(string text, Texture image, string tooltip)
        {
            this.text = text;
            this.image = image;
            this.tooltip = tooltip;
        }

        public string text { get; set; }
        public Texture image { get; set; }
        public string tooltip { get; set; }
    }

    public class GUISkin : ScriptableObject
    {
        public GUISkin()
        {
            box = Style("box", TextAnchor.UpperCenter);
            label = Style("label", TextAnchor.UpperLeft);
            textField = Style("textfield", TextAnchor.UpperLeft);
            button = Style("button", TextAnchor.MiddleCenter);
            toggle = Style("toggle", TextAnchor.UpperLeft);
            window = Style("window", TextAnchor.UpperCenter);
            window.padding = new RectOffset(8, 8, 20, 8);
            horizontalSlider = Style("horizontalslider", TextAnchor.UpperLeft);
            horizontalSliderThumb = Style("horizontalsliderthumb", TextAnchor.UpperLeft);
            verticalScrollbar = Style("verticalscrollbar", TextAnchor.UpperLeft);
        }

        static GUIStyle Style(string name, TextAnchor alignment)
        {
            var s = new GUIStyle { name = name, alignment = alignment, richText = true };
            s.normal.textColor = new Color(0.9f, 0.9f, 0.9f, 1f);
            return s;
        }

        public GUIStyle box { get; set; }
        public GUIStyle label { get; set; }
        public GUIStyle textField { get; set; }
        public GUIStyle button { get; set; }
        public GUIStyle toggle { get; set; }
        public GUIStyle window { get; set; }
        public GUIStyle horizontalSlider { get; set; }
        public GUIStyle horizontalSliderThumb { get; set; }
        public GUIStyle verticalScrollbar { get; set; }
    }

    public sealed class GUILayoutOption
    {
        internal enum Type { Width, Height, MinWidth, MaxWidth, ExpandWidth }

        internal readonly Type m_Type;
        internal readonly object m_Value;

        internal GUILayoutOption(Type type, object value)
        {
            m_Type = type;
            m_Value = value;
        }
    }
}
