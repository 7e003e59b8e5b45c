/*
 * Forwards messages to the BepInEx log source given to Init, and drops them if Init has not run. V
 * logs only when C.VerboseLog is non-null and its Value is true.
 */
using BepInEx.Logging;

namespace UngodlyReignfallMapGen
{
    internal static class Log
    {
        static ManualLogSource _l;
        public static void Init(ManualLogSource l) { _l = l; }
        public static void Info(string m) { if (_l != null) _l.LogInfo(m); }
        public static void Warn(string m) { if (_l != null) _l.LogWarning(m); }
        public static void Err(string m)  { if (_l != null) _l.LogError(m); }
        public static void V(string m) { if (C.VerboseLog != null && C.VerboseLog.Value) Info("[verbose] " + m); }
        public static void Ex(string where, System.Exception e) { Err(where + ": " + e); }
    }
}
