// Stand-in for the engine's player loop (EngineLoop, stand-in only) and UnityEngine.Time, on a simulated 60 fps clock.
namespace UnityEngine
{
    public static class Time
    {
        const double Frame = 1.0 / 60.0;
        static double s_Time, s_Unscaled;

        public static float timeScale { get; set; } = 1f;
        public static float time { get { return (float)s_Time; } }
        public static float unscaledDeltaTime { get { return (float)Frame; } }
        // Simulated as well, so runs repeat.
        public static float realtimeSinceStartup { get { return (float)s_Unscaled; } }

        internal static void Advance()
        {
            s_Time += Frame * timeScale;
            s_Unscaled += Frame;
        }
    }

    // Stand-in only: the host drives frames with Step and keys with PressKey.
    public static class EngineLoop
    {
        static KeyCode s_Pending = KeyCode.None;

        // The key is down during the next Step only, and that Step's GUI pass gets its KeyDown event.
        public static void PressKey(KeyCode k) { s_Pending = k; }

        public static void Step()
        {
            Time.Advance();
            KeyCode pressed = s_Pending;
            s_Pending = KeyCode.None;
            Input.BeginFrame(pressed);
            try
            {
                // Scripts that start running during this frame wait for the next one.
                MonoBehaviour[] scripts = MonoBehaviour.RunningNow();
                foreach (var mb in scripts)
                {
                    if (!mb.m_Running || mb.m_Started) continue;
                    mb.m_Started = true;
                    Messages.Send(mb, Msg.Start);
                }
                Pass(scripts, Msg.Update, true);
                Pass(scripts, Msg.LateUpdate, true);
                AsyncOperation.EngineTick();
                GUI.EngineBeginFrame(pressed);
                try { Pass(MonoBehaviour.RunningNow(), Msg.OnGUI, false); }
                finally { GUI.EngineEndFrame(); }
            }
            finally { Input.EndFrame(); }
        }

        static void Pass(MonoBehaviour[] scripts, Msg msg, bool startedOnly)
        {
            foreach (var mb in scripts)
            {
                // Skips ones destroyed or disabled meanwhile.
                if (!mb.m_Running || (startedOnly && !mb.m_Started)) continue;
                Messages.Send(mb, msg);
            }
        }
    }
}
