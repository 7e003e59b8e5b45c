using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.AI;

namespace UngodlyReignfallMapGen
{
    /// <summary>
    /// Tag groups the heartbeat and scene refit. WarmTag holds the warm-up alone, so a new warm-up
    /// can replace the old one without stopping the heartbeat.
    /// </summary>
    internal static class Co
    {
        public const string Tag = "UngodlyMapGen";
        public const string WarmTag = "UngodlyMapGen.Warmup";

        public static bool WarmupActive;
        public static float WarmupProgress;
        public static string WarmupText = string.Empty;
        public static int LastReseated;
        public static float LastWarmupSeconds;
        // Whether a warm-up holds the loading screen's fade. Kept here so a warm-up that is
        // killed can still release it, or hand it on to the next warm-up.
        static bool Held;

        public static void Begin()
        {
            Timing.RunCoroutine(_Heartbeat(), Segment.SlowUpdate, Tag);
        }

        public static void End()
        {
            Timing.KillCoroutines(Tag);
            Timing.KillCoroutines(WarmTag);
            // A killed warm-up never reaches its own reset or release, so both are done here.
            try { Hold(false, ref Held); } catch (System.Exception e) { Log.Ex("Co.End release", e); }
            WarmupActive = false;
        }

        /// <summary>Called once a map's final size is known. Runs the navigation warm-up when the nav mesh changed.</summary>
        public static void AfterMapReady(string why)
        {
            // Only nav-relevant changes request this.
            if (!Env.NavChanged) return;
            // Cleared before the option check, so a request made while warm-up is off is dropped
            // rather than kept for later.
            Env.NavChanged = false;

            if (!C.NavMeshWarmup.Value) return;
            Timing.KillCoroutines(WarmTag);
            // The realtime segment and realtimeSinceStartup keep both the wait and its limit
            // running while the game is paused.
            Timing.RunCoroutine(_Warmup(why), Segment.RealtimeUpdate, WarmTag);
        }

        /// <summary>Re-applies the environment adjustments a couple of frames after a scene has loaded.</summary>
        public static void SceneLoaded()
        {
            Timing.RunCoroutine(_SceneRefit(), Segment.Update, Tag);
        }

        private static IEnumerator<float> _SceneRefit()
        {
            // Wait for the scene's objects to initialize before measuring them.
            yield return float.NegativeInfinity;
            // In MEC each NegativeInfinity yield waits one frame, so this waits two.
            yield return float.NegativeInfinity;
            try
            {
                Env.ReapplyAfterSceneLoad();
            }
            catch (System.Exception e)
            {
                Log.Ex("Co._SceneRefit", e);
            }
        }

        // ---------------------------------------------------------
        // Lifetime bookkeeping only: heartbeat, warm-up hold.
        // No tile/world math lives here.
        // ---------------------------------------------------------

        private static IEnumerator<float> _Heartbeat()
        {
            while (true)
            {
                try
                {
                    Link.Beat();
                    WorldMapManager w = WorldMapManager.instance;
                    if (w != null && w.mapNav != null)
                    {
                        Link.Put("map.w", w.mapNav.mapHorizontalSize);
                        Link.Put("map.h", w.mapNav.mapVerticalSize);
                        Link.Put("map.version", GridResizer.Version);
                        if (GridResizer.StockKnown)
                        {
                            Link.Put("map.stockw", GridResizer.StockW);
                            Link.Put("map.stockh", GridResizer.StockH);
                        }
                    }
                    Link.Put("map.generating", MapGen.Busy || WarmupActive);
                    Hotkeys.Poll();
                }
                catch (System.Exception e)
                {
                    Log.Ex("Co._Heartbeat", e);
                }
                // The yield stays outside the try because C# allows no yield return inside a try
                // that has a catch. Hotkeys are polled at this same half-second rate.
                yield return Timing.WaitForSeconds(0.5f);
            }
        }

        /// <summary>Waits for the navigation builder's new rebake to finish, then re-attaches anything that is not on the mesh.</summary>
        private static IEnumerator<float> _Warmup(string why)
        {
            WarmupActive = true;
            WarmupProgress = 0f;
            WarmupText = "Preparing navigation for the enlarged map";

            float t0 = Time.realtimeSinceStartup;
            float limit = Mathf.Clamp(C.NavMeshWarmupTimeout.Value, 5f, 120f);

            // Track the current builder's own operation.
            LocalNavMeshBuilder b = NavigationManager.instance != null ? NavigationManager.instance.navBuilder : null;
            // first is the bake already running on arrival and may be null. mine is the next
            // distinct one, the bake that covers the new land.
            AsyncOperation first = null;
            // The operation started after the one already running when we arrived.
            AsyncOperation mine = null;

            bool done = b == null;
            try { first = Env.BuilderOp(b); }
            catch (System.Exception e) { Log.Ex("Co._Warmup op", e); done = true; }
            // If no new bake ever starts, this runs to the limit and counts as timed out.
            while (!done && Time.realtimeSinceStartup - t0 < limit)
            {
                try
                {
                    // Repeated every frame because the loading screen may only appear after the
                    // warm-up started.
                    Hold(true, ref Held);
                    if (b == null || !b.isActiveAndEnabled) { done = true; }
                    else
                    {
                        // Latch onto the first operation that differs from the one seen on arrival.
                        AsyncOperation cur = Env.BuilderOp(b);
                        if (mine == null && cur != null && !ReferenceEquals(cur, first)) mine = cur;
                        if (mine != null)
                        {
                            WarmupProgress = mine.progress;
                            if (mine.isDone) done = true;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Log.Ex("Co._Warmup", e);
                    done = true;
                }
                yield return Timing.WaitForOneFrame;
            }
            bool timedOut = !done;

            // Keep holding while the game is still loading. Bounded so a map that never
            // finishes loading cannot hang this.
            WarmupText = "Finishing up";
            // Capped at the limit plus 10 s, counted from the start: 40 s at the default 30.
            while (GameManager.instance != null && GameManager.instance.isLoading
                && Time.realtimeSinceStartup - t0 < limit + 10f)
            {
                try { Hold(true, ref Held); }
                catch (System.Exception e) { Log.Ex("Co._Warmup hold", e); break; }
                yield return Timing.WaitForOneFrame;
            }

            // Re-attach any unit the rebake left off the mesh.
            try { LastReseated = Reseat(); }
            catch (System.Exception e) { Log.Ex("Co.Reseat", e); }
            try { Hold(false, ref Held); }
            catch (System.Exception e) { Log.Ex("Co._Warmup release", e); }

            LastWarmupSeconds = Time.realtimeSinceStartup - t0;
            Report.StatusLine(string.Format(
                "[NavMesh] warm-up after '{0}': {1:0.0} s{2}; {3} unit(s) re-attached in place.",
                why, LastWarmupSeconds, timedOut ? " (time limit reached, play continues)" : string.Empty, LastReseated));
            WarmupActive = false;
        }

        /// <summary>Asks the loading screen not to fade out yet, and releases it afterwards.</summary>
        private static void Hold(bool on, ref bool held)
        {
            // The hold is taken only while the screen is showing and its fade is not already
            // paused. A fade paused by someone else is never cleared here.
            GameGUI g = GameGUI.instance;
            LoadingScreen ls = g != null ? g.loadingScreen : null;
            if (ls == null) return;

            if (on)
            {
                // Take the hold only while the loading screen is showing and not already paused.
                if (!ls.pauseFade && ls.isActiveAndEnabled) held = true;
                if (held) ls.pauseFade = true;
            }
            else if (held)
            {
                // Only release what we hold. The caller waits for loading to end first, within its
                // limit, so a map that never finishes loading still gets its screen back.
                ls.pauseFade = false;
                held = false;
            }
            // When not ours, the loading screen is left alone.
        }

        /// <summary>Agents still not standing on the mesh get attached to the one under them.</summary>
        private static int Reseat()
        {
            int reattached = 0;
            NavMeshAgent[] agents = Object.FindObjectsOfType<NavMeshAgent>();
            for (int i = 0; i < agents.Length; i++)
            {
                NavMeshAgent a = agents[i];
                if (a == null || !a.enabled || !a.gameObject.activeInHierarchy) continue;
                if (a.isOnNavMesh) continue;

                // Re-enabling makes the agent place itself on the mesh near where it stands. Only
                // agents that then land on it are counted.
                a.enabled = false;
                a.enabled = true;
                if (a.isOnNavMesh) reattached++;
            }
            return reattached;
        }
    }
}
