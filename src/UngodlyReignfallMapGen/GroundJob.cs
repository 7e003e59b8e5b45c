using System;

namespace UngodlyReignfallMapGen
{
    // Pure, thread-safe per-range computation of the ground albedo: per-texel colour family,
    // bilinear noise and overlay factor. Per-worker colour state; the only long-lived state
    // is the read-only GroundJob.
    public sealed class GroundJob
    {
        public int W, H, W0, H0, Dq, Dr, Res, Res0, Width, Height;
        // per-tile (source grid) fields
        public byte[] TileKind;     // 0 base ground, 1 fertile, 2 border
        public bool[] TileFert;
        public bool[] TileWater;
        public float[] TileDark;
        // colour-family palette
        public float[] ColA, ColB;                 // 4 floats per entry
        public int[] ListStart, ListLen;           // one list per tile kind
        public float DefR, DefG, DefB, DefA;       // default albedo
        // noise field
        public float[] Noise;
        public int NoiseStep, NoiseW, NoiseH;
        // overlay
        public int[] Overlay;       // overlay values [y*w+x], 0..255
        public int OvW, OvH, OvWrap;      // OvWrap: 0 Repeat (mod), 1 Clamp, 2 Mirror
        public bool OvFlip;         // true: fetch(j,i) swapped
        public bool HasOverlay;
        public OverlayExtension Ext; // how a stock coord maps onto the overlay square

        public int Seed;            // seed for the per-row colour picks

        /// <summary>
        /// Removes the Dr tile offset and rescales to stock resolution. With Dr=1, Res=4, Res0=2,
        /// row 10 maps to (10-4)*2/4 = 3.
        /// </summary>
        public float StockI(int i) { return (i - Dr * Res) * (float)Res0 / Res; }
        public float StockJ(int j) { return (j - Dq * Res) * (float)Res0 / Res; }
        private static int Mirror(int v, int n)   // reflect on border
        {
            if (n <= 0) return 0;
            // With n=4, v=5 gives 2 and v=-1 gives 0.
            int m = n * 2, r = v % m; if (r < 0) r += m;
            return r < n ? r : m - 1 - r;
        }
        private int OvFetch(int x, int y)
        {
            if (OvWrap == 0) { x %= OvW; if (x < 0) x += OvW; y %= OvH; if (y < 0) y += OvH; } // Repeat
            else if (OvWrap == 1) { x = Math.Max(0, Math.Min(OvW - 1, x)); y = Math.Max(0, Math.Min(OvH - 1, y)); } // Clamp
            else { x = Mirror(x, OvW); y = Mirror(y, OvH); } // Mirror
            return Overlay[y * OvW + x];
        }
        public float OverlayFactor(int i, int j)
        {
            if (!HasOverlay) return 1f;
            // The small bias stops float error such as 2.9999 from flooring one stock texel too
            // low.
            int a = (int)Math.Floor(StockI(i) + 0.0001f), b = (int)Math.Floor(StockJ(j) + 0.0001f);
            if (Ext == OverlayExtension.MirrorTile)
            {
                int extI = H0 * Res0, extJ = W0 * Res0;
                if (a < 0 || a >= extI) a = Mirror(a, extI);
                if (b < 0 || b >= extJ) b = Mirror(b, extJ);
            }
            if (a < 0 || a > OvW || b < 0 || b > OvH) return 1f;
            int f = OvFlip ? OvFetch(b, a) : OvFetch(a, b);
            // Maps 0..255 to a brightness factor of 0.5..1.5.
            return f / 255f + 0.5f;
        }
        public float NoiseAt(int i, int j)
        {
            float gx = i / (float)NoiseStep, gy = j / (float)NoiseStep;
            int ix = (int)gx, iy = (int)gy;
            // Clamping to the second-to-last cell keeps ix+1 and iy+1 in range. This needs NoiseW
            // and NoiseH of at least 2.
            if (ix >= NoiseH - 1) ix = NoiseH - 2;
            if (iy >= NoiseW - 1) iy = NoiseW - 2;
            if (ix < 0) ix = 0;
            if (iy < 0) iy = 0;
            float fx = gx - ix, fy = gy - iy;
            float n00 = Noise[ix * NoiseW + iy], n01 = Noise[ix * NoiseW + iy + 1];
            float n10 = Noise[(ix + 1) * NoiseW + iy], n11 = Noise[(ix + 1) * NoiseW + iy + 1];
            float top = n00 + (n01 - n00) * fy, bot = n10 + (n11 - n10) * fy;
            return top + (bot - top) * fx;
        }

        public void Rows(int i0, int i1, byte[] dst)
        {
            // Seeding from i0 makes the picks depend only on the row range, not on which thread
            // runs it, so a given split always gives the same image. Changing how rows are split
            // changes the picks.
            var rng = new Rng(Seed ^ (i0 * 7919) ^ 0x3C6EF372);
            int o = 0;
            for (int i = i0; i < i1; i++)
            {
                int ti = i / Res;
                for (int j = 0; j < Width; j++)
                {
                    int tj = j / Res;
                    int t = ti * W + tj;
                    int kind = TileKind[t];
                    float noise = NoiseAt(i, j);
                    // colour family
                    float r, g, b, a;
                    int n = ListLen[kind];
                    if (n > 0)
                    {
                        // Each texel picks a random entry from its kind's list. Entries are 4
                        // floats wide, so ListStart 3 with pick 1 gives e = 16.
                        int e = (ListStart[kind] + rng.Range(0, n)) * 4;
                        float nn = noise < 0f ? 0f : (noise > 1f ? 1f : noise);
                        r = ColA[e] + (ColB[e] - ColA[e]) * nn;
                        g = ColA[e + 1] + (ColB[e + 1] - ColA[e + 1]) * nn;
                        b = ColA[e + 2] + (ColB[e + 2] - ColA[e + 2]) * nn;
                        a = ColA[e + 3] + (ColB[e + 3] - ColA[e + 3]) * nn;
                    }
                    else { r = DefR; g = DefG; b = DefB; a = DefA; }
                    // infertile dark
                    bool fert = TileFert[t];
                    if (!fert) { float d = TileDark[t]; r *= d; g *= d; b *= d; a *= d; }
                    // water exception: registered water tiles skip the overlay
                    bool water = TileWater[t];
                    // overlay: applied after the dark factor, skipped entirely for registered
                    // water tiles
                    if (HasOverlay && !water)
                    {
                        float f = OverlayFactor(i, j);
                        r *= f; g *= f; b *= f; a *= f;
                    }
                    // dst starts at row i0 and needs (i1-i0)*Width*4 bytes.
                    dst[o++] = B(r); dst[o++] = B(g); dst[o++] = B(b);
                    dst[o++] = water ? (byte)0 : (byte)255;
                }
            }
        }

        /// <summary>
        /// Rounds to nearest after clamping to 0..1.
        /// </summary>
        private static byte B(float v) { return v <= 0 ? (byte)0 : (v >= 1 ? (byte)255 : (byte)(v * 255f + 0.5f)); }
    }
}
