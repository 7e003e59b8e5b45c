/*
 * Draws and runs an in-game settings window with Unity's immediate-mode GUI for the plugin's
 * BepInEx config entries, plus a progress overlay shown while Co reports a warm-up. Tick is meant
 * to run every frame: it toggles the window on the effective hotkey, drives the pause link and
 * keeps the cursor free while open. Draw issues GUI calls, so it must run during OnGUI. It builds
 * the styles once, scales the window and hands off to WindowFn, which lays out the header, a tab
 * rail built from C.Sections plus a Status tab, a scrolling content area and a footer. Each
 * control writes through Set, which marks the shared _dirty flag until Save or Revert. All state
 * is held in static fields, so there is one window per process.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace UngodlyReignfallMapGen
{
    internal static class Gui
    {
        /// <summary>
        /// Fixed id passed to GUI.Window on every draw; it has to stay different from the ids of
        /// any other windows drawn in the same GUI pass.
        /// </summary>
        public const int WinId = 0x554D4701;
        /// <summary>
        /// Read freely, but change it only through SetOpen so the cursor state is saved and
        /// restored in pairs.
        /// </summary>
        public static bool Open;

        /// <summary>
        /// Window rectangle in scaled GUI units rather than screen pixels; _placed false makes the
        /// next Draw centre it again.
        /// </summary>
        private static Rect _win;
        private static bool  _placed;
        /// <summary>
        /// Index into the tab list; a value equal to C.Sections.Count selects the Status tab.
        /// </summary>
        private static int   _tab;
        private static Vector2 _scroll;
        /// <summary>
        /// _confirmAll arms the two-click "Defaults (all)" button; switching tab or closing the
        /// window disarms it.
        /// </summary>
        private static bool _dirty, _confirmAll;
        /// <summary>
        /// Entry currently waiting for a key press; while it is set, Tick ignores the window hotkey
        /// so the new binding cannot close the window.
        /// </summary>
        private static Meta _rebind;
        private static string _toast = "";
        private static float _toastUntil;
        /// <summary>
        /// Raw text typed into wide-range int fields, keyed by entry, so partial or unparsable
        /// input survives redraws; clearing it makes the fields read the entry values again.
        /// </summary>
        private static readonly Dictionary<Meta, string> _text = new Dictionary<Meta, string>();
        private static bool _cursorSaved;
        private static bool _cursorVisible;
        private static CursorLockMode _cursorLock;

        static bool _styled;
        static GUIStyle sWin, sTitle, sTab, sTabOn, sName, sDesc, sSmall, sVal,
            sBtn, sOn, sOff, sBadgeLive, sBadgeNext, sRow, sRowAlt, sHead, sMono, sPanel;
        static Texture2D tBg, tBar, tRail, tRow, tRowAlt, tBtn, tBtnHover, tOn, tOff,
            tGold, tTrack;

        /// <summary>
        /// Builds a 1x1 texture from a packed RGBA uint, high byte first: 0xFF000080 gives r=255,
        /// g=0, b=0, a=128.
        /// </summary>
        static Texture2D Tex(uint rgba)
        {
            // HideAndDontSave keeps these textures hidden, unsaved and out of unused-asset
            // unloading, so they persist for the life of the cached styles.
            var t = new Texture2D(1, 1, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            t.SetPixel(0, 0, new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba));
            t.Apply();
            return t;
        }

        /// <summary>
        /// Copies the base style and uses one text colour for the normal, hover, active and focused
        /// states so the text does not change colour on interaction; richText off makes labels show
        /// markup characters literally.
        /// </summary>
        static GUIStyle Style(GUIStyle baseStyle, int size, Color col, FontStyle fs, bool wrap)
        {
            var s = new GUIStyle(baseStyle) { fontSize = size, fontStyle = fs, wordWrap = wrap, richText = false };
            s.normal.textColor = s.hover.textColor = s.active.textColor = s.focused.textColor = col;
            return s;
        }

        /// <summary>
        /// Runs its body only on the first call, guarded by _styled, because the styles copy
        /// GUI.skin entries that exist only inside a GUI pass.
        /// </summary>
        static void Styles()
        {
            if (_styled) return;
            tBg     = Tex(0x14161BFF);
            tBar    = Tex(0x1D2230FF);
            tRail   = Tex(0x181B23FF);
            tRow    = Tex(0x1B1F28FF);
            tRowAlt = Tex(0x1F2430FF);
            tBtn    = Tex(0x2A3142FF);
            tBtnHover = Tex(0x39435CFF);
            tOn     = Tex(0x2F6B3AFF);
            tOff    = Tex(0x6B2F2FFF);
            tGold   = Tex(0xD4A017FF);
            tTrack  = Tex(0x0E1015FF);

            var cText  = new Color(0.92f, 0.93f, 0.95f);
            var cMuted = new Color(0.72f, 0.75f, 0.80f);
            var cGold  = new Color(0.95f, 0.78f, 0.25f);

            sWin = new GUIStyle(GUI.skin.window)
            {
                padding = new RectOffset(0, 0, 0, 0),
                border  = new RectOffset(0, 0, 0, 0)
            };
            // The flat background goes on all four window states so it stays the same whether the
            // window is focused or not.
            sWin.normal.background = sWin.onNormal.background = sWin.focused.background = sWin.onFocused.background = tBg;

            sTitle = Style(GUI.skin.label, 16, cGold, FontStyle.Bold, false);
            sTab = Style(GUI.skin.button, 13, cMuted, FontStyle.Normal, false);
            sTab.alignment = TextAnchor.MiddleLeft;
            sTab.padding = new RectOffset(12, 6, 6, 6);
            sTab.normal.background = tRail;
            sTab.hover.background = sTab.active.background = tBtnHover;
            // Copied after sTab is fully configured so the active tab keeps its padding and hover
            // look and only overrides the resting background, colour and weight.
            sTabOn = new GUIStyle(sTab);
            sTabOn.normal.background = tBtn;
            sTabOn.normal.textColor = cGold;
            sTabOn.fontStyle = FontStyle.Bold;

            sName  = Style(GUI.skin.label, 14, cText, FontStyle.Bold, false);
            sDesc  = Style(GUI.skin.label, 12, cMuted, FontStyle.Normal, true);
            sSmall = Style(GUI.skin.label, 11, new Color(0.60f, 0.64f, 0.70f), FontStyle.Italic, true);
            sVal   = Style(GUI.skin.label, 13, cGold, FontStyle.Bold, false);
            sVal.alignment = TextAnchor.MiddleCenter;

            sBtn = Style(GUI.skin.button, 13, cText, FontStyle.Bold, false);
            sBtn.normal.background = tBtn;
            sBtn.hover.background  = tBtnHover;
            sBtn.active.background = tGold;
            // sOn and sOff share sBtn's hover and pressed textures and differ only in their
            // resting background.
            sOn  = new GUIStyle(sBtn); sOn.normal.background = tOn;
            sOff = new GUIStyle(sBtn); sOff.normal.background = tOff;

            sBadgeLive = Style(GUI.skin.label, 10, new Color(0.45f, 0.85f, 0.50f), FontStyle.Bold, false);
            sBadgeLive.alignment = TextAnchor.MiddleRight;
            sBadgeNext = Style(GUI.skin.label, 10, new Color(0.55f, 0.70f, 0.95f), FontStyle.Bold, false);
            sBadgeNext.alignment = TextAnchor.MiddleRight;

            // Built from an empty style rather than the skin, so rows carry only their background
            // and spacing and no borders.
            sRow = new GUIStyle { padding = new RectOffset(12, 12, 8, 8), margin = new RectOffset(0, 0, 0, 2) };
            sRow.normal.background = tRow;
            sRowAlt = new GUIStyle(sRow); sRowAlt.normal.background = tRowAlt;

            sHead = Style(GUI.skin.label, 14, cGold, FontStyle.Bold, false);

            sMono = Style(GUI.skin.label, 12, cText, FontStyle.Normal, true);

            sPanel = new GUIStyle { padding = new RectOffset(14, 14, 10, 10) };
            sPanel.normal.background = tBar;
            // Set last so an exception above leads to a full rebuild on the next call.
            _styled = true;
        }

        /// <summary>
        /// A hotkey of KeyCode.None disables toggling. UpdatePause is called every frame, including
        /// while closed, so closing the window passes false and releases the pause.
        /// </summary>
        public static void Tick()
        {
            if (_rebind == null && Hotkeys.Effective != KeyCode.None && Input.GetKeyDown(Hotkeys.Effective))
                SetOpen(!Open);
            Link.UpdatePause(Open && C.PauseWhileOpen.Value);
            // Cursor settings are reapplied every frame rather than once, so anything else that
            // changes them is overridden while the window is shown.
            if (Open)
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
            }
        }

        /// <summary>
        /// Returns early when nothing changes, so a repeated open cannot overwrite the saved cursor
        /// with the forced visible state.
        /// </summary>
        static void SetOpen(bool open)
        {
            if (open == Open) return;
            Open = open;
            if (open)
            {
                _cursorVisible = Cursor.visible;
                _cursorLock    = Cursor.lockState;
                _cursorSaved   = true;
                _placed = false;
            }
            else
            {
                // Closing cancels a pending key capture and an armed reset, so neither is still
                // active when the window next opens.
                _rebind = null;
                _confirmAll = false;
                if (_cursorSaved)
                {
                    Cursor.visible   = _cursorVisible;
                    Cursor.lockState = _cursorLock;
                    _cursorSaved = false;
                }
            }
        }

        /// <summary>
        /// The overlay is drawn in raw screen pixels before the Open check, so it shows even while
        /// the window is closed.
        /// </summary>
        public static void Draw()
        {
            Styles();
            if (Co.WarmupActive && C.ShowLoadingOverlay.Value) Overlay();

            if (!Open) return;

            // Everything after this point is drawn through a scale matrix, so vw and vh are the
            // screen size in window units. At 1920x1080 with scale 1.5 they are 1280x720; the
            // first placement then gives w=1120, h=min(780, 680)=680 and x=80, y=20.
            float s = Mathf.Clamp(C.UiScale.Value, 0.6f, 2.5f);
            Matrix4x4 prev = GUI.matrix;
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(s, s, 1));
            float vw = Screen.width / s, vh = Screen.height / s;

            if (!_placed)
            {
                float w = Mathf.Min(1120f, vw - 40f), h = Mathf.Min(780f, vh - 40f);
                _win = new Rect((vw - w) * 0.5f, (vh - h) * 0.5f, w, h);
                _placed = true;
            }
            _win = GUI.Window(WinId, _win, WindowFn, GUIContent.none, sWin);
            // After dragging, the left edge stays at least 80 units inside the right border and
            // the top stays at least 40 units above the bottom, so the header can still be
            // grabbed.
            _win.x = Mathf.Clamp(_win.x, 0f, Mathf.Max(0f, vw - 80f));
            _win.y = Mathf.Clamp(_win.y, 0f, Mathf.Max(0f, vh - 40f));

            // Restores the previous matrix so later GUI code in the same pass is not scaled.
            GUI.matrix = prev;
        }

        /// <summary>
        /// Fill width is the bar width times the progress clamped to 0..1: with W=560 the bar is
        /// 532 wide, and a progress of 0.25 fills 133.
        /// </summary>
        static void Overlay()
        {
            float W = Mathf.Min(560f, Screen.width - 40f), H = 70f;
            var r = new Rect((Screen.width - W) * 0.5f, Screen.height - H - 36f, W, H);
            GUI.DrawTexture(r, tBar);
            GUI.DrawTexture(new Rect(r.x, r.y, r.width, 2), tGold);
            GUI.Label(new Rect(r.x + 14f, r.y + 8f, W - 28f, 22f), "Ungodly MapGen  —  " + Co.WarmupText + "…", sName);
            var bar = new Rect(r.x + 14f, r.y + 38f, W - 28f, 14f);
            GUI.DrawTexture(bar, tTrack);
            GUI.DrawTexture(new Rect(bar.x, bar.y, bar.width * Mathf.Clamp01(Co.WarmupProgress), bar.height), tGold);
        }

        /// <summary>
        /// Coordinates here are relative to the window. The header, 200-unit rail and 52-unit
        /// footer are fixed, and the content area takes what remains.
        /// </summary>
        static void WindowFn(int id)
        {
            float W = _win.width, H = _win.height;
            float sideW = 200f, header = 40f, footer = 52f;

            GUI.DrawTexture(new Rect(0, 0, W, H), tBg);
            GUI.DrawTexture(new Rect(0, 0, W, header), tBar);
            GUI.DrawTexture(new Rect(0, header - 2, W, 2), tGold);
            GUI.Label(new Rect(14, 9, W - 120, 24), "Ungodly Reignfall MapGen  v1.0.0   ·   JalvaRix", sTitle);
            if (GUI.Button(new Rect(W - 44, 6, 34, 28), "X", sOff)) SetOpen(false);

            GUI.DrawTexture(new Rect(0, header, sideW, H - header), tRail);

            // The extra entry sits one past the last section, matching the _tab test below, and
            // its 4-character prefix is cut off like the section names.
            var tabs = new List<string>(C.Sections) { "09. Status" };
            for (int i = 0; i < tabs.Count; i++)
            {
                // Drops the first four characters of each section name, such as a numbered prefix;
                // names of four characters or fewer are shown whole.
                string label = tabs[i].Length > 4 ? tabs[i].Substring(4) : tabs[i];
                if (GUI.Button(new Rect(0, header + 8 + i * 36, sideW, 34), label, i == _tab ? sTabOn : sTab))
                { _tab = i; _scroll = Vector2.zero; _confirmAll = false; }
            }
            GUI.Label(new Rect(10, H - 70, sideW - 16, 60),
                "Key: " + Hotkeys.Effective + (C.PauseWhileOpen.Value ? "   (game paused)" : ""), sSmall);

            var content = new Rect(sideW + 10, header + 10, W - sideW - 20, H - header - footer - 16);
            GUILayout.BeginArea(content);
            _scroll = GUILayout.BeginScrollView(_scroll, false, true);

            if (_tab < C.Sections.Count) Section(C.Sections[_tab]);
            else Status();

            GUILayout.EndScrollView();
            GUILayout.EndArea();

            Footer(new Rect(sideW, H - footer, W - sideW, footer));

            if (_rebind != null) CaptureKey();
            // Called last so the buttons drawn earlier take their clicks first; the drag strip
            // stops 50 units short of the right edge, leaving the close button clickable.
            GUI.DragWindow(new Rect(0, 0, W - 50, header));
        }

        /// <summary>
        /// _dirty only tracks edits made through this window. Save and Revert both go through the
        /// shared C.File config file.
        /// </summary>
        static void Footer(Rect r)
        {
            GUI.DrawTexture(r, tBar);
            float x = r.x + 12, y = r.y + 10, bw = 132f, bh = 32f;
            if (GUI.Button(new Rect(x, y, bw, bh), "Save", sOn))
            {
                C.File.Save(); _dirty = false;
                Toast("Saved to " + System.IO.Path.GetFileName(C.File.ConfigFilePath));
            }
            if (GUI.Button(new Rect(x + bw + 8, y, bw, bh), "Revert", sBtn))
            {
                // Clearing _text after the reload lets the text fields show the reloaded values
                // instead of stale typing.
                C.File.Reload(); _dirty = false; _text.Clear();
                Toast("Reverted to the saved file");
            }
            if (_tab < C.Sections.Count && GUI.Button(new Rect(x + 2 * (bw + 8), y, bw + 20, bh), "Defaults (tab)", sBtn))
            {
                // Resets only the entries whose Section matches the selected tab; nothing is
                // written to disk until Save.
                foreach (var m in C.All)
                    if (m.Section == C.Sections[_tab]) m.Entry.BoxedValue = m.Entry.DefaultValue;
                _dirty = true; _text.Clear(); Toast("Tab reset to defaults (not saved yet)");
            }
            string lbl = _confirmAll ? "Really reset ALL?" : "Defaults (all)";
            if (GUI.Button(new Rect(x + 3 * (bw + 8) + 20, y, bw + 30, bh), lbl, _confirmAll ? sOff : sBtn))
            {
                // The first click only arms the button and changes its caption and style; the
                // second click resets every entry.
                if (!_confirmAll) _confirmAll = true;
                else
                {
                    foreach (var m in C.All) m.Entry.BoxedValue = m.Entry.DefaultValue;
                    _confirmAll = false; _dirty = true; _text.Clear();
                    Toast("Everything reset to defaults (not saved yet)");
                }
            }
            // A toast replaces the saved/unsaved note for three seconds.
            string note = Time.realtimeSinceStartup < _toastUntil ? _toast : (_dirty ? "● Unsaved changes" : "All changes saved");
            GUI.Label(new Rect(x + 4 * (bw + 8) + 60, y + 6, r.width - (4 * (bw + 8) + 80), 24), note, _dirty ? sVal : sSmall);
        }

        /// <summary>
        /// Uses realtimeSinceStartup, which is not affected by time scale, so toasts still expire
        /// while the game is paused.
        /// </summary>
        static void Toast(string s) { _toast = s; _toastUntil = Time.realtimeSinceStartup + 3f; }

        static void Section(string sec)
        {
            GUILayout.Label(sec.Substring(4), sHead);
            GUILayout.Label("LIVE settings act immediately. NEXT MAP settings apply when you start a new game or load a save. Press Save to keep changes.", sSmall);
            GUILayout.Space(6);

            // The counter advances only for entries in this section, so row shading alternates
            // within the visible list.
            int i = 0;
            foreach (var m in C.All)
            {
                if (m.Section != sec) continue;
                GUILayout.BeginVertical(i++ % 2 == 0 ? sRow : sRowAlt);

                GUILayout.BeginHorizontal();
                GUILayout.Label(m.Label, sName, GUILayout.Width(250));
                Control(m);
                GUILayout.FlexibleSpace();
                GUILayout.Label(m.Live ? "LIVE" : "NEXT MAP", m.Live ? sBadgeLive : sBadgeNext, GUILayout.Width(80));
                GUILayout.EndHorizontal();

                GUILayout.Label(m.Values, sSmall);
                GUILayout.Label(m.Explain, sDesc);

                GUILayout.EndVertical();
            }
        }

        /// <summary>
        /// Boxed Equals skips writes that would not change the value, so redrawing an unchanged
        /// control never marks the settings dirty.
        /// </summary>
        static void Set(Meta m, object v)
        {
            if (Equals(m.Entry.BoxedValue, v)) return;
            m.Entry.BoxedValue = v;
            _dirty = true;
        }

        /// <summary>
        /// Chooses a control by entry type. The order matters: ints whose range is wider than
        /// 100000 get a text field before the slider branch can catch them, and types that match no
        /// branch get no control.
        /// </summary>
        static void Control(Meta m)
        {
            var e = m.Entry;

            if (e is ConfigEntry<bool> eb)
            {
                bool v = eb.Value;
                if (GUILayout.Button(v ? "ON" : "OFF", v ? sOn : sOff, GUILayout.Width(110), GUILayout.Height(26)))
                    Set(m, !v);
                return;
            }

            if (e is ConfigEntry<float> ef)
            {
                float v = ef.Value;
                float n = GUILayout.HorizontalSlider(v, m.Min, m.Max, GUILayout.Width(260), GUILayout.Height(22));
                // Slider output is rounded to two decimals. From v=0.50, a slider value of 0.5049
                // rounds to 0.50 and changes nothing, while 0.506 rounds to 0.51 and is stored.
                n = Mathf.Round(n * 100f) / 100f;
                // The label shows the value from before this frame's change.
                GUILayout.Label(v.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture), sVal, GUILayout.Width(70));
                if (Mathf.Abs(n - v) > 0.0001f) Set(m, Mathf.Clamp(n, m.Min, m.Max));
                return;
            }

            if (e is ConfigEntry<int> ei && (m.Max - m.Min) > 100000f)
            {
                // Shows typed text if some is pending; otherwise it shows the entry's value. Input
                // is capped at 10 characters.
                if (!_text.TryGetValue(m, out string t)) t = ei.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                string typed = GUILayout.TextField(t, 10, GUILayout.Width(180), GUILayout.Height(24));
                if (typed != t)
                {
                    _text[m] = typed;
                    // Parsed numbers are clamped up to Min only. Empty input stores 0, and
                    // unparsable text stays in the field while the entry keeps its old value.
                    if (int.TryParse(typed, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int parsed))
                        Set(m, Mathf.Clamp(parsed, (int)m.Min, int.MaxValue));
                    else if (typed.Length == 0) Set(m, 0);
                }
                if (GUILayout.Button("Random", sBtn, GUILayout.Width(90), GUILayout.Height(24)))
                { _text.Remove(m); Set(m, UnityEngine.Random.Range(1, int.MaxValue)); }
                if (GUILayout.Button("0", sBtn, GUILayout.Width(36), GUILayout.Height(24)))
                { _text.Remove(m); Set(m, 0); }
                return;
            }

            if (e is ConfigEntry<int>)
            {
                int v = (int)e.BoxedValue;
                // The buttons step by one within Min..Max, so "+" at Max computes Max again and
                // nothing changes.
                if (GUILayout.Button("-", sBtn, GUILayout.Width(28), GUILayout.Height(24)))
                    Set(m, Mathf.Max((int)m.Min, v - 1));
                int n = Mathf.RoundToInt(GUILayout.HorizontalSlider(v, m.Min, m.Max, GUILayout.Width(200), GUILayout.Height(22)));
                if (GUILayout.Button("+", sBtn, GUILayout.Width(28), GUILayout.Height(24)))
                    n = Mathf.Min((int)m.Max, v + 1);
                GUILayout.Label(v.ToString(System.Globalization.CultureInfo.InvariantCulture), sVal, GUILayout.Width(64));
                if (n != v) Set(m, Mathf.Clamp(n, (int)m.Min, (int)m.Max));
                return;
            }

            if (e is ConfigEntry<KeyCode>)
            {
                var key = (KeyCode)e.BoxedValue;
                string caption = _rebind == m ? "Press a key… (Esc = cancel)" : "[ " + key + " ]";
                // Clicking toggles capture mode for this entry; the key itself is read in
                // CaptureKey.
                if (GUILayout.Button(caption, _rebind == m ? sOn : sBtn, GUILayout.Width(240), GUILayout.Height(26)))
                    _rebind = (_rebind == m) ? null : m;
                if (!string.IsNullOrEmpty(Hotkeys.Note)) GUILayout.Label(Hotkeys.Note, sSmall, GUILayout.Width(300));
                return;
            }

            // Cycles through the enum's names with wraparound: with 3 names and the first one
            // selected, ◄ picks index (0-1+3)%3=2. If the current name is not found, the label
            // falls back to the first name.
            if (e.SettingType.IsEnum)
            {
                string[] names = Enum.GetNames(e.SettingType);
                int cur = Array.IndexOf(names, e.BoxedValue.ToString());
                if (GUILayout.Button("◄", sBtn, GUILayout.Width(34), GUILayout.Height(26)))
                    Set(m, Enum.Parse(e.SettingType, names[(cur - 1 + names.Length) % names.Length]));
                GUILayout.Label(names[Mathf.Max(0, cur)], sVal, GUILayout.Width(190), GUILayout.Height(26));
                if (GUILayout.Button("►", sBtn, GUILayout.Width(34), GUILayout.Height(26)))
                    Set(m, Enum.Parse(e.SettingType, names[(cur + 1) % names.Length]));
                return;
            }
        }

        /// <summary>
        /// Acts only on a KeyDown event that carries a real key code, so other events leave the
        /// capture waiting.
        /// </summary>
        static void CaptureKey()
        {
            var ev = Event.current;
            if (ev == null || ev.type != EventType.KeyDown || ev.keyCode == KeyCode.None) return;
            // Escape cancels without changing the binding. Any other key is stored, and
            // Hotkeys.Poll recomputes the effective window key straight away.
            if (ev.keyCode != KeyCode.Escape) { Set(_rebind, ev.keyCode); Hotkeys.Poll(); }
            _rebind = null;
            // Consumes the event so the key press does not also reach other GUI controls.
            ev.Use();
        }

        /// <summary>
        /// Read-only page built from WorldMapManager, GridResizer, Report, Link, Hotkeys and Co.
        /// Sizes stay as placeholder text until a map exists or the stock size has been measured.
        /// </summary>
        static void Status()
        {
            GUILayout.Label("Status", sHead);
            GUILayout.BeginVertical(sPanel);
            var wm  = WorldMapManager.instance;
            string cur = (wm != null && wm.mapNav != null)
                ? wm.mapNav.mapHorizontalSize + " x " + wm.mapNav.mapVerticalSize : "(no map yet)";
            string stock = GridResizer.StockKnown
                ? GridResizer.StockW + " x " + GridResizer.StockH + " (measured)"
                : "(measured when the first map is prepared)";
            GUILayout.Label("Current map: " + cur + "     Stock map: " + stock, sMono);
            GUILayout.Label("Next new map: " + C.SizePreset.Value + " (x"
                            + C.SizeMultiplier().ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)
                            + " per side), style " + C.Style.Value + (C.Enabled.Value ? "" : "   — MOD GENERATOR OFF"), sMono);
            GUILayout.Label("Last map: seed " + Report.LastSeed + ", style " + Report.LastStyle +
                            ", generated in " + Report.LastTotalMs + " ms", sMono);
            // Byte counts are divided by 1048576 to show mebibytes.
            GUILayout.Label(string.Format("Memory: managed {0:0.0} MB, Unity allocated {1:0.0} MB / reserved {2:0.0} MB",
                            System.GC.GetTotalMemory(false) / 1048576.0,
                            UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong() / 1048576.0,
                            UnityEngine.Profiling.Profiler.GetTotalReservedMemoryLong() / 1048576.0), sMono);
            GUILayout.Label("Other Ungodly mods (live heartbeat): AI " + Yes(Link.Present(Link.Ai)) +
                            ", Smart Waves " + Yes(Link.Present(Link.Waves)) +
                            ", Living Economy " + Yes(Link.Present(Link.Econ)), sMono);
            GUILayout.Label("Window key: " + Hotkeys.Effective + (string.IsNullOrEmpty(Hotkeys.Note) ? "" : "   (" + Hotkeys.Note + ")"), sMono);
            // The warm-up line appears only after a warm-up has recorded a positive duration.
            if (Co.LastWarmupSeconds > 0f)
                GUILayout.Label(string.Format("Last NavMesh warm-up: {0:0.0} s, {1} unit(s) re-attached",
                                Co.LastWarmupSeconds, Co.LastReseated), sMono);
            GUILayout.EndVertical();

            Block("Last generation", Report.Gen);
            Block("Environment fit", Report.Env);
            Block("Self-test, patches & compatibility", Report.Status);

            // Writes the three report lists to the log in the same order as the blocks shown
            // above.
            if (GUILayout.Button("Write this report to the BepInEx log", sBtn, GUILayout.Width(340), GUILayout.Height(28)))
            {
                foreach (var l in Report.Gen) Log.Info(l);
                foreach (var l in Report.Env) Log.Info(l);
                foreach (var l in Report.Status) Log.Info(l);
                Toast("Report written to BepInEx/LogOutput.log");
            }
        }

        static string Yes(bool b) { return b ? "running" : "not detected"; }

        /// <summary>
        /// Draws a titled panel with one label per line, or a placeholder when the list is empty.
        /// </summary>
        static void Block(string title, List<string> lines)
        {
            GUILayout.Space(8);
            GUILayout.Label(title, sHead);
            GUILayout.BeginVertical(sPanel);
            if (lines.Count == 0) GUILayout.Label("(nothing yet)", sSmall);
            foreach (var l in lines) GUILayout.Label(l, sMono);
            GUILayout.EndVertical();
        }
    }
}
