// Stand-in for UnityEngine.Input, KeyCode, Cursor, CursorLockMode and Screen: keys come from EngineLoop.PressKey.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Escape = 27, Space = 32, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53,
        Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57, Insert = 277, Home = 278, End = 279, PageUp = 280,
        PageDown = 281, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F8 = 289, F10 = 291, F11 = 292,
        F12 = 293,
    }

    public static class Input
    {
        static KeyCode s_Down = KeyCode.None;

        // A pressed key is down for one frame.
        internal static void BeginFrame(KeyCode pressed)
        {
            s_Down = pressed;
        }

        internal static void EndFrame() { s_Down = KeyCode.None; }

        public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && key == s_Down; }
    }

    public enum CursorLockMode { None = 0, Locked = 1 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 here, while Unity reports the size of the current screen or game
        /// window.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }
}
