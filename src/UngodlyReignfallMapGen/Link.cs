/*
 * Shares one string-keyed dictionary through AppDomain data, so any code in the process that reads
 * the same key sees the same values. Presence works by heartbeat: each party writes a "<name>.hb"
 * timestamp, and it counts as present while that stamp is under five seconds old. Partner and
 * PartnerB return a caller-given neutral value unless that party is present. Pausing is agreed
 * through "pause.want.*" timestamps, and "pause.held" records whether this hub set
 * TimeManager.devPause, so it only clears a pause it made.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UngodlyReignfallMapGen
{
    public static class Link
    {
        public const string HubKey = "JalvaRix.Reignfall.Link.v1";

        public const string Me   = "map";
        public const string Ai   = "ai";
        public const string Waves = "wave";
        public const string Econ = "econ";

        const float BeatTimeout = 5f;
        const float WantTimeout = 1f;

        /// <summary>
        /// Cached after the first lookup. If the AppDomain access throws, a private dictionary is
        /// used and nothing is shared from then on.
        /// </summary>
        static Dictionary<string, object> _hub;
        public static Dictionary<string, object> Hub
        {
            get
            {
                if (_hub == null)
                {
                    try
                    {
                        _hub = AppDomain.CurrentDomain.GetData(HubKey) as Dictionary<string, object>;
                        if (_hub == null)
                        {
                            _hub = new Dictionary<string, object>();
                            AppDomain.CurrentDomain.SetData(HubKey, _hub);
                        }
                    }
                    catch (Exception e) { Log.Ex("Link.Hub", e); _hub = new Dictionary<string, object>(); }
                }
                return _hub;
            }
        }

        /// <summary>
        /// Unscaled real time, so heartbeats and pause wants keep aging while the game is paused.
        /// </summary>
        static float Now { get { return Time.realtimeSinceStartup; } }

        /// <summary>
        /// Must be called more often than every five seconds, or Present("map") turns false for
        /// other readers.
        /// </summary>
        public static void Beat() { Hub["map.hb"] = Now; }

        public static bool Present(string mod)
        {
            object o;
            if (!Hub.TryGetValue(mod + ".hb", out o) || !(o is float)) return false;
            // A beat at 10.0 is present at 14.9, but not at 15.0, because 5.0 is not below the
            // timeout.
            return Now - (float)o < BeatTimeout;
        }

        public static void Put(string key, float v) { Hub[key] = v; }
        public static void Put(string key, int   v) { Hub[key] = v; }
        public static void Put(string key, bool  v) { Hub[key] = v; }
        /// <summary>
        /// Null is stored as an empty string.
        /// </summary>
        public static void Put(string key, string v) { Hub[key] = v ?? string.Empty; }

        public static float GetF(string key, float def)
        {
            object o;
            if (!Hub.TryGetValue(key, out o)) return def;
            if (o is float)  return (float)o;
            // Ints and doubles are widened or narrowed to float. Any other stored type yields def.
            if (o is int)    return (int)o;
            if (o is double) return (float)(double)o;
            return def;
        }

        public static int GetI(string key, int def)
        {
            object o;
            if (!Hub.TryGetValue(key, out o)) return def;
            if (o is int)   return (int)o;
            // A stored float is truncated toward zero, so 2.9f gives 2.
            if (o is float) return (int)(float)o;
            return def;
        }

        public static bool GetB(string key, bool def)
        {
            object o;
            if (!Hub.TryGetValue(key, out o)) return def;
            if (o is bool) return (bool)o;
            return def;
        }

        public static float Partner(string mod, string key, float neutral)
        {
            if (!Present(mod)) return neutral;
            float v = GetF(mod + "." + key, neutral);
            // NaN or infinite values fall back to neutral, like a missing key.
            return (float.IsNaN(v) || float.IsInfinity(v)) ? neutral : v;
        }

        public static bool PartnerB(string mod, string key, bool neutral)
        {
            if (!Present(mod)) return neutral;
            return GetB(mod + "." + key, neutral);
        }

        public static void UpdatePause(bool wantPausedNow)
        {
            try
            {
                // A want lasts only one second, so callers must keep passing true each frame to
                // hold the pause.
                if (wantPausedNow) Hub["pause.want.map"] = Now;

                bool anyWant = false;
                foreach (var kv in Hub)
                {
                    if (!kv.Key.StartsWith("pause.want.", StringComparison.Ordinal)) continue;
                    // Wants from every writer count. A stamp at 3.2 still pauses at 4.1, because
                    // 0.9 is under one second.
                    if (kv.Value is float && Now - (float)kv.Value < WantTimeout) { anyWant = true; break; }
                }

                var tm = TimeManager.instance;
                if (tm == null) return;

                bool heldByUs = GetB("pause.held", false);
                if (anyWant)
                {
                    // Held only when this call pauses the game, so a pause the game made stays its own.
                    if (!heldByUs && !tm.devPause) Hub["pause.held"] = true;
                    if (!tm.devPause) tm.devPause = true;
                }
                else if (heldByUs)
                {
                    tm.devPause = false;
                    Hub["pause.held"] = false;
                }
            }
            catch (Exception e) { Log.Ex("Link.UpdatePause", e); }
        }

        public static void ReleasePause()
        {
            try
            {
                // A zero timestamp is already stale, except in the first second after startup.
                Hub["pause.want.map"] = 0f;
                UpdatePause(false);
            }
            catch (Exception e) { Log.Ex("Link.ReleasePause", e); }
        }
    }
}
