using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // J6, J7, J11 and J12 through the example, on a Large map (120 x 120 over the stock 80 x 80).
    public class EnvJobTests
    {
        static ExampleRun Large(params string[] performance)
        {
            return new ExampleRun(new[] { "[02. Map Size]", "MapSizePreset = Large", "[06. Performance]" }
                .Concat(performance).Concat(new[] { "[08. Seed & Diagnostics]", "VerboseLog = true" }).ToArray());
        }

        // The counts `scene` gave for one type, in order.
        static int[] Live(ExampleRun run, string type)
        {
            return Regex.Matches(run.Out, @"^\[Live\] " + type + @" (\d+)$", RegexOptions.Multiline)
                .Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        }

        // J6: `new` fits every piece of the surroundings to 1.5 times the stock map, and the scene
        // load that follows fits it again.
        [Fact]
        public void NewMapFitsTheEnvironment()
        {
            var run = Large();
            run.Run("new", "frames 5", "scene");
            foreach (string s in new[]
            {
                "[Env] ground surface: localScale (80.000, 1.000, 80.000) -> (120.000, 1.000, 120.000)",
                "[Env] territory overlay: localScale (80.000, 1.000, 80.000) -> (120.000, 1.000, 120.000)",
                "[Env] territory overlay camera ortho 400.00 -> 600.00",
                "[Env] grid overlay 'GridOverlay' tiling (80.000, 80.000) -> (120.000, 120.000)",
                "stock volume (820.0, 60.0, 820.0) (covers the map), now (1220.0, 60.0, 1220.0)",
                "[Env] NavMeshSurface 'NavMeshSurface' volume (800.0, 60.0, 800.0) -> (1200.0, 60.0, 1200.0)",
                "[Env] water 'Water': grid 50x50 -> 70x70",
                "[Env] clouds 'Clouds': bounds (450, 450) -> (650, 650)",
                "[Env] scenery 'Scenery_Hills' moved by (200.0, 0.0, 0.0)",
                "[Env] static scenery 'Scenery_Cliffs' hidden (inside new land)",
                "[Env] fitting to 120 x 120 (x1.5 / x1.5) — scene loaded",
                "Ground pos (0.0, 0.0, 0.0) scale (120.00, 1.00, 120.00) shown",
                "Scenery_Hills pos (680.0, 0.0, 0.0) scale (1.00, 1.00, 1.00) shown",
                "Scenery_Cliffs pos (0.0, 0.0, 470.0) scale (1.00, 1.00, 1.00) hidden"
            })
                Assert.Contains(s, run.Out);
        }

        // J7: the loading panel shows while the new bake runs, the unit on new land is re-attached
        // and the loading screen closes only after the warm-up.
        [Fact]
        public void WarmupHoldsTheLoadingScreenUntilTheBakeIsDone()
        {
            var run = Large();
            run.Run("new", "frames 1", "screen", "frames 200");
            Assert.Contains("Ungodly MapGen  —  Preparing navigation for the enlarged map", run.Out);
            Match m = Regex.Match(run.Out, @"\[NavMesh\] warm-up after 'new map': [\d.]+ s; (\d+) unit\(s\) re-attached in place\.");
            Assert.True(m.Success);
            Assert.True(int.Parse(m.Groups[1].Value) >= 1);
            Assert.True(run.Out.IndexOf("[Game] Loading screen closed.") > m.Index);
        }

        // J11: the 8000 tiles a Large map adds get no highlight up front (6400 stock tiles and the
        // prefab); placing over the corner of new land makes one for each of its 4 tiles.
        [Fact]
        public void PlacingOverNewLandMakesItsHighlights()
        {
            var run = Large();
            run.Run("new", "scene", "place 0 0", "scene");
            Assert.Equal(new[] { 6401, 6405 }, Live(run, "WorldMapTileHighlight"));
        }

        // J12: over 600 frames the minimap's live textures and sprites stay flat; with the fix off
        // they grow by the three maps it redraws each second.
        [Fact]
        public void MinimapTexturesAndSpritesStayFlat()
        {
            foreach (bool fix in new[] { true, false })
            {
                var run = Large("FixMinimapLeak = " + (fix ? "true" : "false"));
                run.Run("new", "frames 60", "scene", "frames 600", "scene");
                foreach (string type in new[] { "Texture2D", "Sprite" })
                {
                    int[] n = Live(run, type);
                    Assert.Equal(fix ? 0 : 30, n[1] - n[0]);
                }
            }
        }
    }
}
