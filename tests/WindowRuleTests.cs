using System.Collections.Generic;
using System.IO;
using System.Linq;
using UngodlyReignfallMapGen;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class WindowRuleTests
    {
        static Meta M(string key) { return C.All.First(m => m.Key == key); }

        // The Gui driven in-process: controls found by their text in the last frame drawn; a
        // second frame shows what the click or input changed.
        static int Find(string what, string after = null)
        {
            List<GuiControl> f = GuiRecorder.LastFrame;
            int i = after == null ? 0 : f.FindIndex(c => c.Text == after);
            int j = i < 0 ? -1 : f.FindIndex(i, c => c.Text == what || c.Kind == what);
            Assert.True(j >= 0, "no control " + what + " after " + after);
            return j;
        }

        static void Click(string what, string after = null) { GuiRecorder.Click(Find(what, after)); World.Frames(2); }
        static void Type(string text, string what, string after) { GuiRecorder.SetInput(Find(what, after), text); World.Frames(2); }
        static bool Shows(string text) { return GuiRecorder.LastFrame.Any(c => c.Text == text); }

        static void Open()
        {
            World.Up();
            if (!Gui.Open) EngineLoop.PressKey(Hotkeys.Effective);
            World.Frames(1);
        }

        // Closed, and its pause handed back at once so later tests run unpaused.
        static void Close()
        {
            if (Gui.Open) Click("X");
            Link.ReleasePause();
            World.Frames(1);
        }

        [Fact]
        public void BindHelpersWriteValuesLineRangeAndEnumMax()
        {
            World.Up();
            Meta b = M("Enabled"), f = M("UiScale"), i = M("Seed"), e = M("MapSizePreset"), k = M("ToggleKey");
            Assert.Equal("Values: true / false (default true)", b.Values);
            Assert.Equal(new[] { 0f, 1f }, new[] { b.Min, b.Max });
            Assert.Equal(b.Values + ". " + b.Explain + " [Takes effect on the next new map or load.]", C.Enabled.Description.Description);
            Assert.Equal("Range: 0.6 to 2.5 (default 1)", f.Values);
            Assert.Equal(f.Values + ". " + f.Explain + " [Takes effect immediately.]", C.UiScale.Description.Description);
            Assert.Equal("Range: 0 to 2147483647 (default 0)", i.Values);
            Assert.Equal("Values: Stock / Large / Huge / Epic / Colossal / Custom (default Large)", e.Values);
            Assert.Equal(new[] { 0f, 5f }, new[] { e.Min, e.Max });
            Assert.Equal(1f, M("GroundPatternExtension").Max);
            Assert.Equal("Values: any Unity KeyCode name, e.g. F6, F10, Insert, Home (default F6)", k.Values);
            Assert.Equal(new[] { 0f, 0f }, new[] { k.Min, k.Max });
            Assert.True(k.Live);
            Assert.Equal(new[] { false, false, true, true, false }, new[] { b, f, i, e, k }.Select(m => m.IsInt));
            // Decimals and whole numbers carry their range into the file's clamp.
            try
            {
                C.UiScale.Value = 9f;
                C.SafeZoneRadius.Value = 3;
                Assert.Equal(2.5f, C.UiScale.Value);
                Assert.Equal(10, C.SafeZoneRadius.Value);
            }
            finally { C.UiScale.Value = 1f; C.SafeZoneRadius.Value = 21; }
        }

        [Fact]
        public void SizeMultiplierFollowsPresetAndHoldsCustomToOneToThree()
        {
            World.Up();
            try
            {
                var want = new Dictionary<MapSizePreset, float> { { MapSizePreset.Stock, 1f }, { MapSizePreset.Large, 1.5f },
                    { MapSizePreset.Huge, 2f }, { MapSizePreset.Epic, 2.5f }, { MapSizePreset.Colossal, 3f } };
                foreach (var kv in want)
                {
                    C.SizePreset.Value = kv.Key;
                    Assert.Equal(kv.Value, C.SizeMultiplier());
                }
                C.SizePreset.Value = MapSizePreset.Custom;
                C.CustomSize.Value = 2.2f;
                Assert.Equal(2.2f, C.SizeMultiplier());
                // A value that is no named preset takes the custom figure too.
                C.SizePreset.Value = (MapSizePreset)9;
                Assert.Equal(2.2f, C.SizeMultiplier());
                // The entry's range and SizeMultiplier both hold Custom to 1..3.
                C.CustomSize.Value = 9f;
                Assert.Equal(3f, C.SizeMultiplier());
                C.CustomSize.Value = 0.2f;
                Assert.Equal(1f, C.SizeMultiplier());
            }
            finally { C.SizePreset.Value = MapSizePreset.Large; C.CustomSize.Value = 1.5f; }
        }

        // "-" at the bottom of the range hands back the same value: nothing is marked unsaved.
        [Fact]
        public void UnchangedValueMarksNothingUnsaved()
        {
            Open();
            try
            {
                Click("Terrain");
                Click("Save");
                World.Frames(200); // past the 3 s toast
                Click("-", "River width");
                Assert.Equal(1, C.RiverWidth.Value);
                Assert.True(Shows("All changes saved"));
                Click("+", "River width");
                Assert.Equal(2, C.RiverWidth.Value);
                Assert.True(Shows("● Unsaved changes"));
            }
            finally { C.RiverWidth.Value = 1; Close(); }
        }

        [Fact]
        public void SeedBoxTakesDigitsKeepsLettersAndEmptyGivesZero()
        {
            Open();
            try
            {
                Click("Seed & Diagnostics");
                Type("123", "textfield", "Map seed");
                Assert.Equal(123, C.Seed.Value);
                Type("abc", "textfield", "Map seed");
                Assert.Equal(123, C.Seed.Value);
                Assert.Equal("abc", GuiRecorder.LastFrame[Find("textfield", "Map seed")].Text);
                Type("", "textfield", "Map seed");
                Assert.Equal(0, C.Seed.Value);
            }
            finally { Click("0", "Map seed"); C.Seed.Value = 0; Close(); }
        }

        [Fact]
        public void EnumArrowsWrapAround()
        {
            Open();
            try
            {
                C.SizePreset.Value = MapSizePreset.Stock;
                Click("Map Size");
                Click("◄", "Map size");
                Assert.Equal(MapSizePreset.Custom, C.SizePreset.Value);
                Click("►", "Map size");
                Assert.Equal(MapSizePreset.Stock, C.SizePreset.Value);
            }
            finally { C.SizePreset.Value = MapSizePreset.Large; Close(); }
        }

        [Fact]
        public void DefaultsAllNeedsTwoClicksAndTabChangeDisarms()
        {
            Open();
            try
            {
                C.RiverCount.Value = 4;
                Click("General");
                Click("Defaults (all)");
                Assert.Equal(4, C.RiverCount.Value);
                Assert.True(Shows("Really reset ALL?"));
                Click("Terrain");
                Assert.False(Shows("Really reset ALL?"));
                Click("Defaults (all)");
                Assert.Equal(4, C.RiverCount.Value);
                Click("Really reset ALL?");
                Assert.Equal(1, C.RiverCount.Value);
            }
            finally { C.RiverCount.Value = 1; Close(); }
        }

        // The window forces a free cursor while open and puts back the one it found.
        [Fact]
        public void ClosingRestoresTheCursorAndUnpauses()
        {
            World.Up();
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
            try
            {
                Open();
                Assert.True(Cursor.visible && Cursor.lockState == CursorLockMode.None && TimeManager.instance.devPause);
                Click("X");
                World.Frames(61);
                Assert.False(Cursor.visible || TimeManager.instance.devPause);
                Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            }
            finally { Close(); Cursor.visible = true; Cursor.lockState = CursorLockMode.None; }
        }

        // Poll reruns at once when the wanted key changes.
        static KeyCode Pick(KeyCode k)
        {
            C.ToggleKey.Value = KeyCode.None;
            Hotkeys.Poll();
            C.ToggleKey.Value = k;
            Hotkeys.Poll();
            return Hotkeys.Effective;
        }

        [Fact]
        public void HotkeysAvoidOtherModsAndGameBindings()
        {
            World.Up();
            string other = Path.Combine(BepInEx.Paths.ConfigPath, "com.jalvarix.zother.cfg");
            try
            {
                // Its own file holds ToggleKey = F6 and is skipped.
                Assert.Equal(KeyCode.F6, Pick(KeyCode.F6));
                Assert.Equal("", Hotkeys.Note);
                File.WriteAllLines(other, new[] { "# ToggleKey = F10", "ToggleKey = Banana", "  ToggleKey = f6" });
                Assert.Equal(KeyCode.F10, Pick(KeyCode.F6));
                Assert.Equal("F6 is used by com.jalvarix.zother; the window key is F10 instead.", Hotkeys.Note);
                // Space is a game binding; Alpha3 is one in the game's hotbar array.
                Assert.Equal(KeyCode.F10, Pick(KeyCode.Space));
                Assert.Equal("Space is used by a Reignfall key binding; the window key is F10 instead.", Hotkeys.Note);
                Assert.Equal(KeyCode.F10, Pick(KeyCode.Alpha3));
                var all = new[] { "F6", "F10", "F11", "F12", "F5", "F4", "F3", "F2", "Insert", "Home", "End", "PageUp", "PageDown" };
                File.WriteAllLines(other, all.Select(s => "ToggleKey" + s + " = " + s));
                Assert.Equal(KeyCode.None, Pick(KeyCode.F6));
                Assert.EndsWith("the window key is None instead.", Hotkeys.Note);
            }
            finally { File.Delete(other); Pick(KeyCode.F6); }
        }

        // Stamps age in real time, which runs on while the game is paused.
        [Fact]
        public void PresenceExpiresAfterFiveSecondsOfRealTime()
        {
            World.Up();
            try
            {
                TimeManager.instance.devPause = true;
                Link.Hub["ai.hb"] = Time.realtimeSinceStartup;
                Link.Hub["econ.hb"] = (double)Time.realtimeSinceStartup;
                World.Frames(290);
                Assert.True(Link.Present("ai"));
                Assert.False(Link.Present("econ") || Link.Present("wave"));
                World.Frames(20);
                Assert.False(Link.Present("ai"));
            }
            finally { TimeManager.instance.devPause = false; Link.Hub.Remove("ai.hb"); Link.Hub.Remove("econ.hb"); World.Frames(1); }
        }

        [Fact]
        public void HubReadsConvertOrFallBack()
        {
            World.Up();
            var put = new Dictionary<string, object> { { "t.f", 2.5f }, { "t.i", 3 }, { "t.d", 1.25 }, { "t.s", "x" },
                { "t.b", true }, { "t.n", -2.9f }, { "ai.hb", Time.realtimeSinceStartup }, { "ai.v", 2f },
                { "ai.nan", float.NaN }, { "ai.inf", float.PositiveInfinity }, { "ai.on", true }, { "ai.s", "yes" },
                { "wave.v", 5f }, { "wave.on", false } };
            foreach (var kv in put) Link.Hub[kv.Key] = kv.Value;
            try
            {
                Assert.Equal(new[] { 2.5f, 3f, 1.25f, 7f, 7f }, new[] { "t.f", "t.i", "t.d", "t.s", "t.no" }.Select(key => Link.GetF(key, 7f)));
                Assert.Equal(new[] { 3, 2, -2, 9, 9 }, new[] { "t.i", "t.f", "t.n", "t.d", "t.no" }.Select(key => Link.GetI(key, 9)));
                Assert.True(Link.GetB("t.b", false));
                Assert.True(Link.GetB("t.i", true) && Link.GetB("t.no", true));
                // Present partners give their value; NaN, infinity, a missing key or an absent partner give neutral.
                Assert.Equal(new[] { 2f, 1f, 1f, 1f, 1f }, new[] { "ai.v", "ai.nan", "ai.inf", "ai.no", "wave.v" }
                    .Select(key => Link.Partner(key.Split('.')[0], key.Split('.')[1], 1f)));
                Assert.True(Link.PartnerB("ai", "on", false));
                Assert.False(Link.PartnerB("ai", "s", false));
                Assert.True(Link.PartnerB("wave", "on", true));
            }
            finally { foreach (string key in put.Keys) Link.Hub.Remove(key); }
        }

        [Fact]
        public void PauseIsTakenAndReleasedOnlyThroughPauseHeld()
        {
            World.Up();
            World.Frames(120); // so that a zero stamp is more than a second old
            TimeManager tm = TimeManager.instance;
            try
            {
                // The game's own pause is never cleared.
                tm.devPause = true;
                Link.UpdatePause(false);
                Assert.True(tm.devPause);
                Assert.False(Link.GetB("pause.held", false));
                tm.devPause = false;
                // Another mod's request pauses and is held; releasing ours keeps it.
                Link.Hub["pause.want.ai"] = Time.realtimeSinceStartup;
                Link.UpdatePause(true);
                Assert.True(tm.devPause && Link.GetB("pause.held", false));
                Link.ReleasePause();
                Assert.True(tm.devPause);
                // Once it is a second old the held pause is released.
                Link.Hub["pause.want.ai"] = Time.realtimeSinceStartup - 1.5f;
                Link.UpdatePause(false);
                Assert.False(tm.devPause || Link.GetB("pause.held", true));
            }
            finally { Link.Hub.Remove("pause.want.ai"); Link.ReleasePause(); tm.devPause = false; }
        }

        [Fact]
        public void ReportCapsAndKeepsFirstFortyStatusLines()
        {
            World.Up();
            var l = new List<string>();
            for (int i = 0; i <= Report.Cap; i++) Report.Add(l, "g" + i);
            Assert.Equal(400, l.Count);
            Assert.Equal("g399", l[399]);
            var saved = new List<string>(Report.Status);
            try
            {
                Report.Status.Clear();
                for (int i = 0; i < 400; i++) Report.Status.Add("s" + i);
                Report.StatusLine("new");
                Assert.Equal(400, Report.Status.Count);
                Assert.Equal(new[] { "s39", "s41", "new" }, new[] { Report.Status[39], Report.Status[40], Report.Status[399] });
            }
            finally { Report.Status.Clear(); Report.Status.AddRange(saved); }
        }
    }
}
