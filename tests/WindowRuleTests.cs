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
        // The Gui driven in-process: controls found by their text in the last frame drawn; a
        // second frame shows what the click changed.
        static int Find(string what, string after = null)
        {
            List<GuiControl> f = GuiRecorder.LastFrame;
            int i = after == null ? 0 : f.FindIndex(c => c.Text == after);
            int j = i < 0 ? -1 : f.FindIndex(i, c => c.Text == what);
            Assert.True(j >= 0, "no control " + what + " after " + after);
            return j;
        }

        static void Click(string what, string after = null) { GuiRecorder.Click(Find(what, after)); World.Frames(2); }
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
                // Nor is it taken over by a request that came while it was on.
                Link.UpdatePause(true);
                Link.ReleasePause();
                Assert.True(tm.devPause);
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
