using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UngodlyReignfallMapGen;
using Xunit;

namespace Tests
{
    public class GroundJobTests
    {
        static GroundJob Overlay(int ovW, int ovH, int wrap, bool flip)
        {
            return new GroundJob
            {
                Res = 1, Res0 = 1, W0 = 100, H0 = 100, HasOverlay = true, Ext = OverlayExtension.StockCorner,
                OvW = ovW, OvH = ovH, OvWrap = wrap, OvFlip = flip,
                Overlay = Enumerable.Range(0, ovW * ovH).Select(k => k * 5).ToArray()
            };
        }

        [Fact]
        public void OverlayFactorWrapsByRepeatClampAndMirror()
        {
            // Flipped, the row a = 5 fetches y = 5 on a 4-high overlay: repeat 1, clamp 3,
            // mirror 2 (n 4, v 5 gives 2); x is column 1.
            Assert.Equal((1 * 8 + 1) * 5 / 255f + 0.5f, Overlay(8, 4, 0, true).OverlayFactor(5, 1), 5);
            Assert.Equal((3 * 8 + 1) * 5 / 255f + 0.5f, Overlay(8, 4, 1, true).OverlayFactor(5, 1), 5);
            Assert.Equal((2 * 8 + 1) * 5 / 255f + 0.5f, Overlay(8, 4, 2, true).OverlayFactor(5, 1), 5);
            // Unflipped the same texel is plain x 5, y 1; negative coordinates and no overlay give 1.
            Assert.Equal((1 * 8 + 5) * 5 / 255f + 0.5f, Overlay(8, 4, 2, false).OverlayFactor(5, 1), 5);
            Assert.Equal(1f, Overlay(8, 4, 0, false).OverlayFactor(-1, 1));
            var off = Overlay(8, 4, 0, false);
            off.HasOverlay = false;
            Assert.Equal(1f, off.OverlayFactor(5, 1));
        }

        [Fact]
        public void MirrorTileReflectsOutsideStockAreaWhereStockCornerIsNeutral()
        {
            // 2 x 2 stock tiles at 2 px (overlay 4 x 4) drawn at 4 px with a 1-tile margin: row 10
            // maps to (10-4)*2/4 = 3.
            GroundJob j = Overlay(4, 4, 0, false);
            j.W0 = 2; j.H0 = 2; j.Res0 = 2; j.Res = 4; j.Dq = 1; j.Dr = 1;
            float inside = (1 * 4 + 3) * 5 / 255f + 0.5f;
            Assert.Equal(inside, j.OverlayFactor(10, 6), 5);
            // Row 0 maps to -2 and row 15 to 5.5: StockCorner leaves them at 1 ...
            Assert.Equal(1f, j.OverlayFactor(0, 6));
            Assert.Equal(1f, j.OverlayFactor(15, 6));
            // ... MirrorTile reflects them to 1 and 2.
            j.Ext = OverlayExtension.MirrorTile;
            Assert.Equal(inside, j.OverlayFactor(10, 6), 5);
            Assert.Equal((1 * 4 + 1) * 5 / 255f + 0.5f, j.OverlayFactor(0, 6), 5);
            Assert.Equal((1 * 4 + 2) * 5 / 255f + 0.5f, j.OverlayFactor(15, 6), 5);
        }

        [Fact]
        public void NoiseAtInterpolatesBilinearly()
        {
            var j = new GroundJob { NoiseStep = 2, NoiseW = 3, NoiseH = 3, Noise = new[] { 0f, 1f, 2f, 3f, 4f, 5f, 6f, 7f, 8f } };
            Assert.Equal(3f, j.NoiseAt(2, 0), 5);   // grid point (1,0)
            Assert.Equal(2f, j.NoiseAt(1, 1), 5);   // mean of 0, 1, 3, 4
            Assert.Equal(1f, j.NoiseAt(0, 2), 5);   // grid point (0,1): i picks the row
            Assert.Equal(2.5f, j.NoiseAt(1, 2), 5);
            Assert.Equal(5f, j.NoiseAt(3, 1), 5);
            Assert.Equal(8f, j.NoiseAt(4, 4), 5);   // far corner, through the clamp
        }

        // The ground's noise reads both perlin offsets: another Z offset alone changes the image.
        [Fact]
        public void GroundNoiseFollowsBothPerlinOffsets()
        {
            World.Up();
            GroundModel gm = WorldMapGenerator.instance.groundModel;
            var images = new List<Color32[]>();
            foreach (float z in new[] { 10f, 500f })
            {
                gm.perlinOffsetX = 10f;
                gm.perlinOffsetZ = z;
                UnityEngine.Random.InitState(1);
                Ground.Build(gm);
                images.Add(gm.groundTexture.ReadGpuPixels());
            }
            Assert.False(images[0].SequenceEqual(images[1]));
        }

        static GroundJob Painted()
        {
            int w = 4, h = 4;
            return new GroundJob
            {
                W = w, H = h, W0 = w, H0 = h, Res = 4, Res0 = 4, Width = 16, Height = 16, Seed = 12345,
                TileKind = new byte[w * h], TileFert = Enumerable.Repeat(true, w * h).ToArray(),
                TileWater = new bool[w * h], TileDark = Enumerable.Repeat(1f, w * h).ToArray(),
                // Three colours in list 0, so every texel's pick shows.
                ColA = new[] { 1f, 0f, 0f, 1f, 0f, 1f, 0f, 1f, 0f, 0f, 1f, 1f },
                ColB = new[] { 1f, 0f, 0f, 1f, 0f, 1f, 0f, 1f, 0f, 0f, 1f, 1f },
                ListStart = new[] { 0, 3, 3, 3 }, ListLen = new[] { 3, 0, 0, 0 },
                NoiseStep = 4, NoiseW = 6, NoiseH = 6, Noise = new float[36]
            };
        }

        [Fact]
        public void RowsGiveTheSameImageForTheSameSplitOnAnyThread()
        {
            GroundJob job = Painted();
            const int band = 4, row = 16 * 4;
            var serial = new byte[16 * row];
            var buf = new byte[band * row];
            for (int y = 0; y < 16; y += band)
            {
                job.Rows(y, y + band, buf);
                buf.CopyTo(serial, y * row);
            }
            // The same bands on four threads at once, started last band first.
            var par = new byte[4][];
            Parallel.For(0, 4, new ParallelOptions { MaxDegreeOfParallelism = 4 }, k =>
            {
                int y = (3 - k) * band;
                par[3 - k] = new byte[band * row];
                job.Rows(y, y + band, par[3 - k]);
            });
            Assert.Equal(serial, par.SelectMany(b => b).ToArray());
            // Another split's first rows share the seed of row 0.
            var whole = new byte[16 * row];
            job.Rows(0, 16, whole);
            Assert.Equal(serial.Take(band * row), whole.Take(band * row));
        }
    }
}
