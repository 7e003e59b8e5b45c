using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace UngodlyReignfallMapGen
{
    /// <summary>Picks the key that toggles the window. The requested key is checked against the
    /// toggle keys in the other com.jalvarix.* config files and against the game's own input
    /// bindings; when it is taken, the first free key from a fixed list is used instead.</summary>
    internal static class Hotkeys
    {
        /// <summary>The key the window is toggled with once the conflict is accounted for.</summary>
        public static KeyCode Effective = KeyCode.F6;

        /// <summary>Set when the key the user asked for is taken and a free one is used instead.</summary>
        public static string Note = string.Empty;

        /// <summary>
        /// Zero at start, so the first Poll always runs a full check.
        /// </summary>
        private static float _next;
        private static KeyCode _lastWanted = KeyCode.None;

        // Fallback keys, tried in this order.
        private static readonly KeyCode[] Candidates = {
            KeyCode.F6, KeyCode.F10, KeyCode.F11, KeyCode.F12, KeyCode.F5, KeyCode.F4, KeyCode.F3, KeyCode.F2, // the function row
            KeyCode.Insert, KeyCode.Home, KeyCode.End, KeyCode.PageUp, KeyCode.PageDown, // the navigation block
        };

        public static void Poll()
        {
            // The config entry can be missing; until it exists nothing is checked and Effective
            // keeps its current value.
            if (C.ToggleKey == null) return;
            // Rechecked when the requested key changes, otherwise at most every five seconds.
            if (Time.realtimeSinceStartup < _next && C.ToggleKey.Value == _lastWanted) return;
            _next = Time.realtimeSinceStartup + 5f;

            KeyCode wanted = C.ToggleKey.Value;
            _lastWanted = wanted;
            // Rebuilt on every check, so a key another mod has since freed stops counting as
            // taken. Other mods are scanned first, and the first owner recorded for a key is the
            // one named in the note.
            var taken = new Dictionary<KeyCode, string>();
            // Each scan fails on its own; a failure is only logged, and whatever was found before
            // it still counts.
            try { OtherMods(taken); } catch (Exception e) { Log.V("Hotkeys cfg scan: " + e.Message); }
            try { GameBinds(taken); } catch (Exception e) { Log.V("Hotkeys input scan: " + e.Message); }

            string who;
            // None skips the conflict check and is used as it stands.
            if (wanted == KeyCode.None || !taken.TryGetValue(wanted, out who)) { Effective = wanted; Note = string.Empty; return; }

            // If every candidate is taken, Effective stays None.
            Effective = KeyCode.None;
            foreach (KeyCode k in Candidates)
            {
                if (!taken.ContainsKey(k)) { Effective = k; break; }
            }

            string note = wanted + " is used by " + who + "; the window key is " + Effective + " instead.";
            // The check repeats every five seconds, so the warning is logged only when its text
            // changes.
            if (note != Note) { Note = note; Log.Warn("[Hotkey] " + note); }
        }

        private static void OtherMods(Dictionary<KeyCode, string> taken)
        {
            string dir = BepInEx.Paths.ConfigPath;
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return;
            foreach (string file in Directory.GetFiles(dir, "com.jalvarix.*.cfg"))
            {
                // Its own config file is skipped, or its own ToggleKey would always count as
                // taken.
                if (file.EndsWith("com.jalvarix.ungodlyreignfallmapgen.cfg", StringComparison.OrdinalIgnoreCase)) continue;
                foreach (string line in File.ReadAllLines(file))
                {
                    string t = line.Trim();
                    // Lines are trimmed first, so indented entries match; comment lines starting
                    // with '#' never match. Any setting whose name begins with ToggleKey counts.
                    if (!t.StartsWith("ToggleKey", StringComparison.Ordinal)) continue;
                    int eq = t.IndexOf('=');
                    if (eq < 0) continue;
                    try
                    {
                        // Case is ignored; a value that does not parse throws and that line is
                        // skipped.
                        KeyCode k = (KeyCode)Enum.Parse(typeof(KeyCode), t.Substring(eq + 1).Trim(), true);
                        if (k != KeyCode.None && !taken.ContainsKey(k))
                            taken[k] = Path.GetFileNameWithoutExtension(file);
                    }
                    catch { }
                }
            }
        }

        private static void GameBinds(Dictionary<KeyCode, string> taken)
        {
            InputManager im = InputManager.instance;
            if (im == null) return;
            // Every instance field, public or not, is walked.
            foreach (var f in im.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                Collect(f.GetValue(im), taken, 0);
        }

        // Walks a value up to two levels deep and records every KeyCode held in it, directly,
        // in a collection, or in a field of a plain object.
        private static void Collect(object v, Dictionary<KeyCode, string> taken, int depth)
        {
            if (v == null || depth > 2) return;
            if (v is KeyCode)
            {
                KeyCode k = (KeyCode)v;
                if (k != KeyCode.None && !taken.ContainsKey(k)) taken[k] = "a Reignfall key binding";
                return;
            }
            // Strings are excluded before the IEnumerable test, since they would enumerate as
            // chars. Unity objects are not walked.
            if (v is string || v is UnityEngine.Object) return;
            var en = v as IEnumerable;
            if (en != null) { foreach (object o in en) Collect(o, taken, depth + 1); return; }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return;
            // An object's fields are only walked at depth 0 or 1, while collection items are still
            // read at depth 2.
            if (depth >= 2) return;
            // Only KeyCode fields and collection fields are followed.
            foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if (f.FieldType == typeof(KeyCode) || f.FieldType.IsArray || typeof(IEnumerable).IsAssignableFrom(f.FieldType))
                    Collect(f.GetValue(v), taken, depth + 1);
            }
        }
    }
}
