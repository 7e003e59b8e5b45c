/*
 * Renders the map's ground colour texture on the CPU. Build copies per-tile flags, the three
 * colour lists, an overlay's red channel and a precomputed Perlin grid into a GroundJob.
 * Thread-pool workers then fill bands of rows into their own buffers, which are copied into the
 * texture's raw data after each round. Pixels per tile are reduced to fit GroundTextureMaxSize.
 * The finished texture replaces gm.groundTexture, the old one is destroyed, and timing statistics
 * are recorded.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Unity.Collections;
using UnityEngine;
namespace UngodlyReignfallMapGen
{
    static class Ground
    {
        /// <summary>
        /// Statistics from the last build: elapsed ms, texture size and pixels per tile.
        /// </summary>
        public static long LastMs;
        public static int LastW;
        public static int LastH;
        public static int LastRes;

        public static bool Build(GroundModel gm)
        {
            var man = WorldMapManager.instance;
            WorldMapNav nav = man != null ? man.mapNav : null;
            // With no navigation grid or ground renderer nothing is drawn, yet true is still
            // returned.
            if (nav == null || gm.groundRend == null) return true;
            var sw = Stopwatch.StartNew();
            int W = nav.mapHorizontalSize, H = nav.mapVerticalSize;
            // Uses the StockW/StockH size when known; Dq and Dr then centre that area in the
            // current grid, e.g. W 200 and srcW 160 give Dq 20.
            int srcW = GridResizer.StockKnown ? GridResizer.StockW : W, srcH = GridResizer.StockKnown ? GridResizer.StockH : H;
            int res = Mathf.Max(1, gm.tileResolution), res0 = res;
            int maxPx = Mathf.Clamp(C.GroundTextureMaxSize.Value, 1024, 8192);
            // Example: a 512-tile map at 16 px per tile needs 8192 px; with a 4096 cap res becomes
            // 4096/512 = 8. The floor of 4 can still exceed the cap on very large maps.
            if (Mathf.Max(W, H) * res > maxPx) res = Mathf.Max(4, maxPx / Mathf.Max(W, H));

            var job = new GroundJob
            {
                W = W, H = H, W0 = srcW, H0 = srcH,
                Dq = (W - srcW) / 2, Dr = (H - srcH) / 2,
                Res = res, Res0 = res0, Width = W * res, Height = H * res,
                Ext = C.OverlayExt.Value,
                Seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue)
            };

            int n = W * H;
            job.TileKind = new byte[n]; job.TileFert = new bool[n]; job.TileWater = new bool[n]; job.TileDark = new float[n];
            for (int k = 0; k < n; k++)
            {
                var t = nav.grid[k] as WorldMapTile;
                // Missing tiles get full darkness and kind 0.
                if (t == null) { job.TileDark[k] = 1f; continue; }
                // Border takes precedence over fertile when choosing the colour list.
                job.TileKind[k] = t.isBorderTile ? (byte)2 : t.fertile ? (byte)1 : (byte)0;
                job.TileFert[k] = t.fertile;
                job.TileWater[k] = t.isWater;
                job.TileDark[k] = t.visualData != null ? t.visualData.darkness : 1f;
            }

            // Flattens the three lists into ColA/ColB at four floats per entry. Example: sizes 3,
            // 2, 0 give ListStart 0, 3, 5, ListLen 3, 2, 0 and arrays of 20 floats; null entries
            // use defaultColor.
            var lists = new[] { gm.tileColorsBaseGround, gm.tileColorsFertile, gm.tileColorsBorder };
            int tot = 0;
            foreach (var l in lists) tot += l != null ? l.Count : 0;
            job.ColA = new float[tot * 4]; job.ColB = new float[tot * 4];
            job.ListStart = new int[3]; job.ListLen = new int[3];
            int c = 0;
            for (int li = 0; li < 3; li++)
            {
                job.ListStart[li] = c; job.ListLen[li] = lists[li] != null ? lists[li].Count : 0;
                for (int k = 0; k < job.ListLen[li]; k++)
                {
                    var o = lists[li][k];
                    var a = o != null ? o.colorA : gm.defaultColor;
                    var b = o != null ? o.colorB : gm.defaultColor;
                    job.ColA[c * 4] = a.r; job.ColA[c * 4 + 1] = a.g; job.ColA[c * 4 + 2] = a.b; job.ColA[c * 4 + 3] = a.a;
                    job.ColB[c * 4] = b.r; job.ColB[c * 4 + 1] = b.g; job.ColB[c * 4 + 2] = b.b; job.ColB[c * 4 + 3] = b.a;
                    c++;
                }
            }
            job.DefR = gm.defaultColor.r; job.DefG = gm.defaultColor.g; job.DefB = gm.defaultColor.b; job.DefA = gm.defaultColor.a;

            Texture2D ov = null;
            if (gm.groundOverlayTextures != null && gm.groundOverlayTextures.Count > 0)
            {
                int i = gm.groundOverlayIndex;
                // An out-of-range overlay index falls back to the first texture.
                ov = i < 0 || i >= gm.groundOverlayTextures.Count ? gm.groundOverlayTextures[0] : gm.groundOverlayTextures[i];
            }
            if (ov != null)
            {
                if (!ov.isReadable) Log.Warn("[Ground] overlay '" + ov.name + "' is not readable; drawn without it (stock would throw here).");
                else
                {
                    var px = ov.GetPixels32();
                    job.OvW = ov.width; job.OvH = ov.height;
                    job.Overlay = new int[px.Length];
                    // Only the red channel of the overlay is kept.
                    for (int k = 0; k < px.Length; k++) job.Overlay[k] = px[k].r;
                    job.OvFlip = gm.groundoverlayFlip;
                    job.HasOverlay = true;
                    // Wrap code: 1 clamp, 2 mirror or mirror once, 0 anything else.
                    job.OvWrap = ov.wrapMode == TextureWrapMode.Clamp ? 1 : (ov.wrapMode == TextureWrapMode.Mirror || ov.wrapMode == TextureWrapMode.MirrorOnce) ? 2 : 0;
                }
            }

            float nsc = gm.noiseScale;
            int fullW = srcW * res0, fullH = srcH * res0;
            int mn = Mathf.Min(fullW, fullH);
            // Perlin samples are taken every step pixels, clamped to 1 through 8. Example: fullW =
            // fullH = 4096, noiseScale 4, res equal to res0 gives floor(4096 / 384) = 10, clamped
            // to 8; halving res gives 5. Abs and the 0.001 floor keep the divisor nonzero.
            int step = Mathf.Clamp(Mathf.FloorToInt(mn / (Mathf.Max(0.001f, Mathf.Abs(nsc)) * 96f) * ((float)res / res0)), 1, 8);
            job.NoiseStep = step;
            job.NoiseW = job.Width / step + 2; job.NoiseH = job.Height / step + 2;
            job.Noise = new float[job.NoiseW * job.NoiseH];
            float offx = gm.perlinOffsetX, offz = gm.perlinOffsetZ;
            for (int gj = 0; gj < job.NoiseH; gj++)
            {
                // The row term is computed once per grid row through StockI and fullW; columns go
                // through StockJ and fullH.
                float kx = offx + job.StockI(gj * step) / fullW * nsc;
                for (int gi = 0; gi < job.NoiseW; gi++)
                {
                    float kz = offz + job.StockJ(gi * step) / fullH * nsc;
                    job.Noise[gj * job.NoiseW + gi] = Mathf.PerlinNoise(kx, kz);
                }
            }

            // RGBA32 with no mipmaps and linear colour, so the raw view holds Width * Height * 4
            // bytes.
            var tex = new Texture2D(job.Width, job.Height, TextureFormat.RGBA32, false, true);
            NativeArray<byte> raw = tex.GetRawTextureData<byte>();
            int threads = Mathf.Clamp(Environment.ProcessorCount, 1, 8);
            // Roughly 256K pixels per band: Width 4096 gives 64 rows, a 1 MiB buffer per thread
            // that is reused every round.
            int band = Mathf.Clamp(262144 / Mathf.Max(1, job.Width), 4, job.Height);
            var bufs = new byte[threads][];
            for (int i = 0; i < threads; i++) bufs[i] = new byte[band * job.Width * 4];
            Exception fail = null;
            int baseRow = 0;
            while (baseRow < job.Height)
            {
                int got = 0;
                // The count starts at 1 so it cannot reach zero while work is still being queued;
                // the Signal after the loop removes that extra count.
                using (var done = new CountdownEvent(1))
                {
                    for (int t = 0; t < threads; t++)
                    {
                        // y0 and buf are fresh locals each iteration, so every queued closure
                        // keeps its own band.
                        int y0 = baseRow + t * band;
                        if (y0 >= job.Height) break;
                        int y1 = Mathf.Min(job.Height, y0 + band);
                        byte[] buf = bufs[t];
                        done.AddCount(); got++;
                        ThreadPool.QueueUserWorkItem(_ =>
                        {
                            try { job.Rows(y0, y1, buf); }
                            catch (Exception ex) { fail = ex; }
                            finally { done.Signal(); }
                        });
                    }
                    done.Signal();
                    done.Wait();
                }
                if (fail != null) { UnityEngine.Object.Destroy(tex); throw new Exception("ground worker failed", fail); }
                for (int g0 = 0; g0 < got; g0++)
                {
                    int y0 = baseRow + g0 * band, y1 = Mathf.Min(job.Height, y0 + band);
                    // Copies each band to byte offset y0 * Width * 4, in the order the bands were
                    // queued.
                    NativeArray<byte>.Copy(bufs[g0], 0, raw, y0 * job.Width * 4, (y1 - y0) * job.Width * 4);
                }
                baseRow += band * threads;
            }

            tex.anisoLevel = 2; tex.filterMode = FilterMode.Bilinear;
            // Mipmaps are not updated; the config flag decides whether the CPU copy is released
            // after upload.
            tex.Apply(false, C.ReleaseGroundCpuCopy.Value);
            Texture2D old = gm.groundTexture;
            gm.groundRend.material.mainTexture = tex;
            gm.groundTexture = tex;
            // The previous texture is destroyed only after the renderer and gm point at the new
            // one.
            if (old != null && old != tex) UnityEngine.Object.Destroy(old);
            LastMs = sw.ElapsedMilliseconds; LastW = job.Width; LastH = job.Height; LastRes = res;
            Log.Info(string.Format("[Ground] {0} x {1} px ({2} px/tile, stock {3}), {4} threads, noise step {5}, overlay {6}: {7} ms",
                job.Width, job.Height, res, res0, threads, step, job.HasOverlay ? ov.name : "none", LastMs));
            return true;
        }
    }
}
