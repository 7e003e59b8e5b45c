using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // The map jobs (J2-J5, J8-J10), one test each, through the example.
    public class MapJobTests
    {
        const string Huge = "[02. Map Size]\nMapSizePreset = Huge";
        const string Large = "[02. Map Size]\nMapSizePreset = Large";
        const string Seed = "[08. Seed & Diagnostics]\nSeed = 4242";

        static string LastGrid(string o)
        {
            return Regex.Matches(o, @"\[Host\] grid (\d+ x \d+)").Cast<Match>().Last().Groups[1].Value;
        }

        static int Live(string o, string type)
        {
            return int.Parse(Regex.Match(o, @"\[Live\] " + type + @" (\d+)").Groups[1].Value);
        }

        // J2: the preset's size, its summary, every kind of tile; one seed the same map, each style its own.
        [Fact]
        public void NewMapGrowsToPresetFollowsSeedAndStyle()
        {
            var maps = new List<string>();
            foreach (string style in new[] { "Classic", "Ridgelands", "Lakelands", "Wildlands", "Wildlands" })
            {
                var run = new ExampleRun(Huge, "[03. Terrain]\nTerrainStyle = " + style, Seed);
                run.Run("new", "frames 60", "map");
                Assert.Contains("[MapGen] Map 160 x 160 (stock 80 x 80), seed 4242, style " + style + ":", run.Out);
                string[] m = run.Maps().Last();
                Assert.Equal(160, m.Length);
                Assert.All(m, l => Assert.Equal(160, l.Length));
                string all = string.Concat(m);
                Assert.Equal(1, all.Count(c => c == 'K'));
                foreach (char c in "C^~fTSI")
                {
                    Assert.Contains(c, all);
                }
                maps.Add(all);
            }
            Assert.Equal(maps[3], maps[4]);
            Assert.Equal(4, maps.Distinct().Count());
        }

        // J3: switched off in the window after an enlarged map, the next map is stock size and
        // built by the game's own generator (no second summary).
        [Fact]
        public void GeneratorOffReturnsToStockSizeAndStockGenerator()
        {
            var run = new ExampleRun(Huge);
            string[] open = { "new", "frames 60", "key F6", "screen" };
            run.Run(open);
            // The switch is the button drawn right after its label.
            string n = Regex.Match(run.Out, "\"Master switch\"\\s+#(\\d+) button \"ON\"").Groups[1].Value;
            run.Run(open.Concat(new[] { "click " + n, "frames 1", "screen", "key F6", "new", "frames 60", "map" }).ToArray());
            Assert.Contains("#" + n + " button \"OFF\"", run.Out);
            Assert.Contains("Grid 160 x 160 -> 80 x 80 (mod generator OFF - stock size)", run.Out);
            Assert.Equal("80 x 80", LastGrid(run.Out));
            Assert.Equal(1, run.Count(@"\[MapGen\] Map "));
            string[] m = run.Maps().Last();
            Assert.Equal(80, m.Length);
            Assert.Contains("K", string.Concat(m));
            Assert.Contains("C", string.Concat(m));
        }

        // J4: the Battle Tester goes back to stock size, or takes the preset's with ApplyToBattleTester.
        [Fact]
        public void BattleTesterStaysStockUnlessApplied()
        {
            var run = new ExampleRun(Huge);
            run.Run("new", "frames 60", "battle", "frames 60");
            Assert.Contains("Grid 160 x 160 -> 80 x 80 (battle tester)", run.Out);
            Assert.Equal("80 x 80", LastGrid(run.Out));
            run = new ExampleRun(Huge + "\nApplyToBattleTester = true");
            run.Run("battle", "frames 60");
            Assert.Equal("160 x 160", LastGrid(run.Out));
        }

        // J5: a Huge save loads at 160 x 160 under the Stock preset, with its terrain.
        [Fact]
        public void HugeSaveLoadsAtItsSizeUnderStockPreset()
        {
            var run = new ExampleRun(Huge);
            run.Run("new", "frames 60", "map", "save s.txt");
            string[] saved = run.Maps().Last();
            File.WriteAllText(Path.Combine(run.Dir, ExampleRun.Cfg), "[02. Map Size]\nMapSizePreset = Stock\n");
            run.Run("load s.txt", "frames 60", "map");
            Assert.Contains("Next map: Stock", run.Out);
            Assert.Equal("160 x 160", LastGrid(run.Out));
            string[] back = run.Maps().Last();
            Assert.Equal(160, back.Length);
            // Camps are not in the game's save file: their tiles show the terrain under them.
            Assert.Equal(saved, back.Select((l, r) => new string(l.Select((c, q) => saved[r][q] == 'C' ? 'C' : c).ToArray())));
        }

        // J8: the ground is shrunk under GroundTextureMaxSize; in its image the outer ring of border
        // tiles, and only it, is grey, and fertile tiles are green.
        [Fact]
        public void GroundImageTellsBorderAndFertileApart()
        {
            var run = new ExampleRun(Huge, "[06. Performance]\nGroundTextureMaxSize = 1024");
            run.Run("new", "frames 60", "map", "ground g.ppm");
            // 160 tiles x 16 px is over 1024: 1024 / 160 gives 6 px a tile.
            Assert.Contains("[Ground] 960 x 960 px (6 px/tile, stock 16)", run.Out);
            byte[] img = File.ReadAllBytes(Path.Combine(run.Dir, "g.ppm"));
            const string head = "P6\n960 960\n255\n";
            Assert.Equal(head, Encoding.ASCII.GetString(img, 0, head.Length));
            string[] m = run.Maps().Last();
            int fertile = 0;
            for (int y = 0; y < 160; y++)
            {
                for (int x = 0; x < 160; x++)
                {
                    // The tile's centre pixel; image and map both start with the top row.
                    int o = head.Length + ((y * 6 + 3) * 960 + x * 6 + 3) * 3;
                    int r = img[o], g = img[o + 1], b = img[o + 2];
                    bool ring = x == 0 || y == 0 || x == 159 || y == 159;
                    // Border colours are grey; ground and fertile colours have far less blue than red.
                    Assert.True(ring == b * 100 >= r * 85, "tile " + x + "," + y + " rgb " + r + " " + g + " " + b);
                    if (!ring && m[y][x] == 'f')
                    {
                        fertile++;
                        Assert.True(g * 100 >= r * 150, "fertile " + x + "," + y);
                    }
                    else if (!ring && (m[y][x] == '.' || m[y][x] == '"'))
                    {
                        Assert.True(g * 100 < r * 150, "plain " + x + "," + y);
                    }
                }
            }
            Assert.True(fertile > 0);
        }

        // J9: grass and rocks come as chunk objects; the next map frees the old ones.
        [Fact]
        public void DecorationsAreChunksFreedByTheNextMap()
        {
            var run = new ExampleRun(Large, Seed);
            run.Run("new", "frames 60", "map", "scene", "new", "frames 60", "scene");
            string[] s = Regex.Split(run.Out, @"^\[Scene\] World", RegexOptions.Multiline).Skip(1).ToArray();
            Assert.Equal(2, s.Length);
            foreach (string p in new[] { "GrassCombined_", "FertileCombined_", "DepositCombined_" })
            {
                int before = Regex.Matches(s[0], "^  " + p, RegexOptions.Multiline).Count;
                Assert.True(before > 0, p);
                // The same seed makes the same chunks: any more would be the old map's.
                Assert.Equal(before, Regex.Matches(s[1], "^  " + p, RegexOptions.Multiline).Count);
            }
            Assert.Equal(Live(s[0], "Mesh"), Live(s[1], "Mesh"));
            // The game's own code makes 30 to 49 objects a grass or fertile tile.
            string map = string.Concat(run.Maps()[0]);
            Assert.True(Live(s[0], "GameObject") < 20 * map.Count(c => c == '"' || c == 'f'));
        }

        // J10: the game's own slow lookups build the same map and ground as the instant ones.
        [Fact]
        public void SlowStockLookupsGiveTheSameMap()
        {
            var fast = new ExampleRun(Large, Seed);
            var slow = new ExampleRun(Large, Seed, "[06. Performance]\nFastTileLookups = false");
            foreach (ExampleRun run in new[] { fast, slow })
            {
                run.Run("new", "frames 60", "map", "ground g.ppm");
            }
            Assert.Equal(120, fast.Maps().Last().Length);
            Assert.Equal(fast.Maps().Last(), slow.Maps().Last());
            Assert.True(File.ReadAllBytes(Path.Combine(fast.Dir, "g.ppm")).SequenceEqual(File.ReadAllBytes(Path.Combine(slow.Dir, "g.ppm"))));
        }
    }
}
