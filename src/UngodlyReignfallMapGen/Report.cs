/*
 * Collects text report lines in static lists, and keeps the last run's style, seed, size and total
 * time. Gen and Env stop growing at 400 lines. Status keeps its first 40 lines fixed and drops the
 * oldest line after them when full. PhaseTimer appends a per-phase duration to Gen.
 */
using System.Collections.Generic;

namespace UngodlyReignfallMapGen
{
    internal static class Report
    {
        public const int Cap = 400;

        public static readonly List<string> Status = new List<string>();
        public static readonly List<string> Gen    = new List<string>();
        public static readonly List<string> Env    = new List<string>();

        public static string LastStyle = "-";
        public static int    LastSeed;
        public static int    LastW;
        public static int    LastH;
        public static long   LastTotalMs;

        public const int StickyStatus = 40;

        /// <summary>
        /// Once a list reaches Cap, further lines are silently dropped.
        /// </summary>
        public static void Add(List<string> l, string s) { if (l.Count < Cap) l.Add(s); }

        public static void StatusLine(string s)
        {
            if (Status.Count >= Cap) Status.RemoveAt(StickyStatus);
            Status.Add(s);
            Log.Info(s);
        }

        public static void EnvLine(string s) { Add(Env, s); Log.V(s); }
    }

    internal sealed class PhaseTimer
    {
        readonly System.Diagnostics.Stopwatch _sw = System.Diagnostics.Stopwatch.StartNew();
        long _last;

        public void Mark(string phase)
        {
            // Records the time since the previous Mark, or since construction. The phase name is
            // left-aligned in 34 columns and the milliseconds right-aligned in 7.
            long t = _sw.ElapsedMilliseconds;
            Report.Add(Report.Gen, string.Format("{0,-34} {1,7} ms", phase, t - _last));
            _last = t;
        }

        /// <summary>
        /// Counts from construction and is not reset by Mark.
        /// </summary>
        public long Total { get { return _sw.ElapsedMilliseconds; } }
    }
}
