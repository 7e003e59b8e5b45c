using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // The example driven a step at a time, so controls are found by their text in the screen the
    // step before printed. Each step ends with `frames 1`, `screen` and `hub`, whose last line
    // marks the end of the step's output.
    internal sealed class Host : IDisposable
    {
        readonly Process _p;
        public List<string[]> Shown = new List<string[]>();

        public Host(ExampleRun run)
        {
            var psi = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Example.dll") + "\"")
            {
                WorkingDirectory = run.Dir, RedirectStandardInput = true, RedirectStandardOutput = true,
                UseShellExecute = false, StandardOutputEncoding = Encoding.UTF8
            };
            _p = Process.Start(psi);
        }

        public string Do(params string[] cmds)
        {
            foreach (string c in cmds) _p.StandardInput.WriteLine(c);
            _p.StandardInput.WriteLine("frames 1\nscreen\nhub");
            _p.StandardInput.Flush();
            var sb = new StringBuilder();
            var shown = new List<string[]>();
            string l;
            while ((l = _p.StandardOutput.ReadLine()) != null)
            {
                sb.Append(l).Append('\n');
                Match m = Regex.Match(l, "^#(\\d+) (\\w+) \"(.*)\"");
                if (m.Success)
                {
                    if (m.Groups[1].Value == "0") shown.Clear();
                    shown.Add(new[] { m.Groups[2].Value, m.Groups[3].Value });
                }
                if (l.StartsWith("[Hub] game paused:", StringComparison.Ordinal)) break;
            }
            Shown = shown;
            return sb.ToString();
        }

        // The first control at or after the one whose text is `after` with this text or kind.
        public int Find(string what, string after = null)
        {
            int i = after == null ? 0 : Shown.FindIndex(c => c[1] == after);
            Assert.True(i >= 0, "no control " + after);
            int j = Shown.FindIndex(i, c => c[1] == what || c[0] == what);
            Assert.True(j >= 0, "no control " + what + " after " + after);
            return j;
        }

        public string Text(string what, string after, int plus = 0) { return Shown[Find(what, after) + plus][1]; }
        public string Click(string what, string after = null) { return Do("click " + Find(what, after)); }
        public string Input(string text, string what, string after) { return Do("input " + Find(what, after) + " " + text); }

        // Ends the input, as the user quitting, and hands back what the example printed last.
        public string Quit()
        {
            _p.StandardInput.Close();
            string rest = _p.StandardOutput.ReadToEnd();
            _p.WaitForExit(60000);
            return rest;
        }

        public void Dispose() { if (!_p.HasExited) _p.Kill(); _p.Dispose(); }
    }

    public class WindowJobTests
    {
        static readonly string[] Tabs = { "General", "Map Size", "Terrain", "Resources", "Neutral Camps",
            "Performance", "Environment", "Seed & Diagnostics", "Status" };

        // J13: the window opens on its key and pauses the game; each kind of control changes its
        // setting; Save, Revert, Defaults (tab) and the two-click Defaults (all); the key rebind
        // with Escape; the Status tab and its report button; closing unpauses.
        [Fact]
        public void SettingsWindowEditsSavesResetsRebindsAndPausesTheGame()
        {
            var run = new ExampleRun();
            using (var h = new Host(run))
            {
                h.Do("new", "frames 100");
                string s = h.Do("key F6");
                foreach (string t in Tabs) Assert.Equal("button", h.Shown[h.Find(t)][0]);
                Assert.Contains("[Hub] pause.held = True", s);
                Assert.Contains("[Hub] game paused: true", s);

                h.Click("ON", "Master switch");
                Assert.Equal("OFF", h.Text("button", "Master switch"));
                h.Click("Map Size");
                h.Click("◄", "Map size");
                Assert.Equal("Stock", h.Text("◄", "Map size", 1));
                // The slider is snapped to two decimals.
                h.Input("2.456", "slider", "Custom size multiplier");
                Assert.Equal("2.46", h.Text("slider", "Custom size multiplier"));
                h.Click("+", "Keep safe zone");
                Assert.Equal("22", h.Text("+", "Keep safe zone", 1));
                h.Click("Save");
                string cfg = run.File(ExampleRun.Cfg);
                foreach (string v in new[] { "Enabled = false", "MapSizePreset = Stock", "CustomSizeMultiplier = 2.46", "SafeZoneRadius = 22" })
                    Assert.Contains(v, cfg);

                h.Click("+", "Keep safe zone");
                Assert.Equal("23", h.Text("+", "Keep safe zone", 1));
                h.Click("Revert");
                Assert.Equal("22", h.Text("+", "Keep safe zone", 1));
                h.Click("Defaults (tab)");
                Assert.Equal("Large", h.Text("◄", "Map size", 1));
                Assert.Equal("21", h.Text("+", "Keep safe zone", 1));
                h.Click("General");
                Assert.Equal("OFF", h.Text("button", "Master switch"));
                h.Click("Defaults (all)");
                Assert.Equal("OFF", h.Text("button", "Master switch"));
                h.Click("Really reset ALL?");
                Assert.Equal("ON", h.Text("button", "Master switch"));

                // Seed box: digits are taken, letters leave the setting, an empty box stores 0.
                h.Click("Seed & Diagnostics");
                h.Input("123", "textfield", "Map seed");
                h.Click("Save");
                Assert.Contains("Seed = 123", run.File(ExampleRun.Cfg));
                h.Input("abc", "textfield", "Map seed");
                Assert.Equal("abc", h.Text("textfield", "Map seed"));
                h.Click("Save");
                Assert.Contains("Seed = 123", run.File(ExampleRun.Cfg));
                h.Input("", "textfield", "Map seed");
                h.Click("Save");
                Assert.Contains("Seed = 0", run.File(ExampleRun.Cfg));
                h.Click("Random", "Map seed");
                Assert.True(int.Parse(h.Text("textfield", "Map seed")) > 0);
                h.Click("0", "Map seed");
                Assert.Equal("0", h.Text("textfield", "Map seed"));

                // Rebind: Escape keeps F6; F8 is then taken and F6 no longer closes the window.
                h.Click("General");
                h.Click("[ F6 ]");
                Assert.Equal("Press a key… (Esc = cancel)", h.Text("button", "Window key"));
                h.Do("key Escape");
                h.Click("[ F6 ]");
                h.Do("key F8");
                Assert.Equal("[ F8 ]", h.Text("button", "Window key"));
                h.Do("key F6");
                Assert.NotEmpty(h.Shown);
                h.Do("key F8");
                Assert.Empty(h.Shown);
                h.Do("key F8");

                s = h.Click("Status");
                Assert.Contains("label \"Current map: 120 x 120     Stock map: 80 x 80 (measured)\"", s);
                Assert.Matches("label \"Last map: seed \\d+, style Wildlands, generated in \\d+ ms\"", s);
                foreach (string b in new[] { "Last generation", "Environment fit", "Self-test, patches & compatibility" })
                    Assert.NotEqual("(nothing yet)", h.Text(b, b, 1));
                s = h.Click("Write this report to the BepInEx log");
                Assert.Matches("\\] Grass models +\\d+ ms\n", s);
                Assert.Contains("] [Env] fitting to 120 x 120", s);
                Assert.Contains("] [Patch] OK WorldMapGenerator.GenerateMap ", s);

                h.Click("X");
                s = h.Do("frames 70");
                Assert.Contains("[Hub] pause.held = False", s);
                Assert.Contains("[Hub] game paused: false", s);
            }
        }

        // J14: another Ungodly mod holds F6, so F10 is the key and the Status tab says why.
        [Fact]
        public void WindowKeyTakenByAnotherModFallsToF10WithNote()
        {
            var run = new ExampleRun();
            File.WriteAllText(Path.Combine(run.Dir, "BepInEx/config/com.jalvarix.other.cfg"), "[General]\nToggleKey = F6\n");
            using (var h = new Host(run))
            {
                Assert.Contains("ready. Window key F10.", h.Do("key F6"));
                Assert.Empty(h.Shown);
                h.Do("key F10");
                h.Click("Status");
                Assert.True(h.Find("Window key: F10   (F6 is used by com.jalvarix.other; the window key is F10 instead.)") > 0);
            }
        }

        // J15: the hub carries the map's keys; a companion's heartbeat shows it as running, and it
        // stops counting once its beat is 5 s old.
        [Fact]
        public void HubCarriesMapKeysAndCompanionHeartbeatShowsInStatus()
        {
            var run = new ExampleRun();
            using (var h = new Host(run))
            {
                string s = h.Do("new", "frames 100");
                foreach (string k in new[] { "map.w = 120", "map.h = 120", "map.version = 1", "map.stockw = 80", "map.stockh = 80", "map.generating = False" })
                    Assert.Contains("[Hub] " + k + "\n", s);
                Assert.Matches("\\[Hub\\] map.hb = [1-9]", s);
                h.Do("beat ai", "key F6");
                h.Click("Status");
                const string Mods = "Other Ungodly mods (live heartbeat): AI {0}, Smart Waves not detected, Living Economy not detected";
                Assert.True(h.Find(string.Format(Mods, "running")) > 0);
                h.Do("frames 300");
                Assert.True(h.Find(string.Format(Mods, "not detected")) > 0);
            }
        }

        // J16: quitting with the window open releases the pause and ends the coroutines and the
        // scene event.
        [Fact]
        public void QuitReleasesPauseAndEndsHeartbeat()
        {
            var run = new ExampleRun();
            using (var h = new Host(run))
            {
                Assert.Contains("[Hub] game paused: true", h.Do("frames 70", "key F6"));
                Assert.Contains("[Host] unloaded: game paused false, coroutines running 0, sceneLoaded handlers 0", h.Quit());
            }
        }
    }
}
