// Stand-in for the user at the IMGUI (stand-in only): records each GUI pass's controls and plays scripted clicks and input into the next.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GuiControl
    {
        public int Index { get; internal set; }
        // "label", "button", "slider", "textfield" or "window".
        public string Kind { get; internal set; }
        // The text, the slider's value ("0.###") or the text field's text.
        public string Text { get; internal set; }
        public bool HasRect { get; internal set; }
        // Screen rect: through GUI.matrix and offset by the enclosing window.
        public Rect Rect { get; internal set; }
    }

    public static class GuiRecorder
    {
        static List<GuiControl> s_Recording = new List<GuiControl>();
        static int s_Click = -1, s_Input = -1;
        static string s_InputText;

        // The controls of the last GUI pass, in draw order.
        public static List<GuiControl> LastFrame { get; private set; } = new List<GuiControl>();

        // During the next GUI pass, the control with this index is clicked.
        public static void Click(int index) { s_Click = index; }

        // During the next GUI pass, the slider or text field with this index returns this text.
        public static void SetInput(int index, string text)
        {
            s_Input = index;
            s_InputText = text ?? "";
        }

        internal static void Begin() { s_Recording = new List<GuiControl>(); }

        internal static void End()
        {
            LastFrame = s_Recording;
            s_Click = s_Input = -1;
            s_InputText = null;
        }

        internal static GuiControl Add(string kind, string text, bool hasRect, Rect rect)
        {
            var c = new GuiControl { Index = s_Recording.Count, Kind = kind, Text = text ?? "", HasRect = hasRect, Rect = rect };
            s_Recording.Add(c);
            return c;
        }

        internal static bool Clicked(GuiControl c) { return c.Index == s_Click; }
        internal static string Input(GuiControl c) { return c.Index == s_Input ? s_InputText : null; }
    }
}
