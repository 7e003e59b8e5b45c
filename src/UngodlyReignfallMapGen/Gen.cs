/*
 * Fills a Plan with procedural map content through static passes that share the Plan's arrays and
 * one Rng. PlanCamps marks CampTile cells, which the terrain steps later read. BuildTerrain builds
 * cliff, water and river masks, either by classic random walks or by noise fields sized from a
 * classic dry run. It writes these masks into K, then uses RemoveSmall and Connect to keep open
 * ground joined to the Keep. PlanDeposits and PlanGrass read K, so they belong after terrain;
 * PlanDarkness only writes Dark. Every pass draws from the same Rng, so changing call order or
 * draw counts in one pass shifts everything drawn after it.
 */
using System;
using System.Collections.Generic;
using UngodlyReignfallMapGen.Vendor;

namespace UngodlyReignfallMapGen
{
    /// <summary>
    /// Content generation for the procedural map: camps, terrain, deposits,
    /// grass and darkness.
    /// </summary>
    public static class Gen
    {
        // ---- camps ---------------------------------------------------------
        // Camp tiers are drawn from distance bands around the Keep: weak camps
        // close in, medium ones further out, strong ones at the far edge.
        public static void PlanCamps(Plan p, GenParams g, Rng rng,
                                     int weak, int medium, int strong, bool cave)
        {
            // Candidate camp centres; the list shrinks as each camp claims its surroundings.
            List<int> free = new List<int>();
            for (int i = 0; i < p.N; ++i)
            {
                int q = p.Q(i), r = p.R(i);
                // Keep the 2-tile border off limits so every camp has walkable
                // clearance around it.
                if (q < 2 || r < 2 || q >= p.W - 2 || r >= p.H - 2) continue;
                // Cells within SafeZone of the Keep, as measured by p.Cheb, can never hold a camp.
                if (p.Cheb(i, p.Keep) <= g.SafeZone) continue;
                free.Add(i);
            }
            // No eligible cell at all: no camp is placed and CampAt stays as it was.
            if (free.Count == 0) return;

            // The nearest and farthest free distances let each cell's distance be normalised to
            // 0..1 for the tier bands below.
            int minD = int.MaxValue, maxD = 0;
            foreach (int i in free)
            {
                int d = p.Cheb(i, p.Keep);
                if (d < minD) minD = d;
                if (d > maxD) maxD = d;
            }

            // Tier list: an optional cave camp (-1), then weak, medium, strong.
            List<int> tiers = new List<int>();
            // The cave camp comes first and, having tier -1, skips the band logic, so it takes a
            // uniformly random free cell.
            if (cave) tiers.Add(-1);
            for (int i = 0; i < weak; ++i) tiers.Add(0);
            for (int i = 0; i < medium; ++i) tiers.Add(1);
            for (int i = 0; i < strong; ++i) tiers.Add(2);

            List<int> ring = new List<int>();
            List<int> clearing = new List<int>();
            // Tiers are placed in list order, so once free runs out the break below drops the
            // remaining tiers, strong ones first.
            foreach (int tier in tiers)
            {
                if (free.Count == 0) break;

                // Preferred distance band for this tier; falls back to any
                // free spot when the band is empty.
                int pick = -1;
                // maxD > minD guards the division on the normalising line; when every free cell is
                // equally far away, banding is skipped.
                if (g.TierByDistance && tier >= 0 && maxD > minD)
                {
                    // The bands overlap: weak 0–0.45, medium 0.30–0.75, strong 0.55–1.0. Example:
                    // minD 10 and maxD 30 put a cell at distance 22 at f = 0.6, so it qualifies
                    // for both medium and strong.
                    float a = tier == 0 ? 0.00f : tier == 1 ? 0.30f : 0.55f;
                    float b = tier == 0 ? 0.45f : tier == 1 ? 0.75f : 1.00f;
                    ring.Clear();
                    foreach (int i in free)
                    {
                        float f = (float)(p.Cheb(i, p.Keep) - minD) / (maxD - minD);
                        if (f >= a && f <= b) ring.Add(i);
                    }
                    if (ring.Count > 0) pick = ring[rng.Range(0, ring.Count)];
                }
                if (pick < 0) pick = free[rng.Range(0, free.Count)];

                p.CampAt.Add(pick);
                p.CampTier.Add(tier);
                // The cells Square returns around the camp at radius 1 become CampTile, which
                // water, river, connect and deposit steps all check.
                p.Square(pick, 1, true, clearing);
                foreach (int o in clearing) p.CampTile[o] = true;

                int spacing = g.CampSpacing;
                // The pick itself is at distance 0, so it is always removed; later camps end up
                // more than CampSpacing away from this one by p.Cheb.
                free.RemoveAll(j => p.Cheb(j, pick) <= spacing);
            }
        }

        // ---- terrain fields ------------------------------------------------
        public static void BuildTerrain(Plan p, GenParams g, Rng rng)
        {
            int n = p.N;
            // Three scratch masks, merged into p.K with fixed precedence further down.
            bool[] cliff = new bool[n];
            bool[] water = new bool[n];
            bool[] river = new bool[n];

            // Cliffs may come two tiles closer to the rim than EdgeClear, but never onto the
            // outermost band: EdgeClear 5 gives 3, and EdgeClear 2 gives 1.
            int cliffEdge = Math.Max(1, g.EdgeClear - 2);
            int cliffBlobs = rng.Round(g.CliffBlobsBase * g.Area * g.Cliff);

            if (g.Style == TerrainStyle.Classic)
            {
                ClassicCliffs(p, rng, cliffBlobs, cliffEdge, cliff);
                ClassicFertile(p, g, rng, cliff);
                ClassicWater(p, g, rng, cliff, water);
            }
            else
            {
                // Biome styles: measure the cliff, lake and fertile areas the
                // classic generator would produce in a dry run on its own Rng.
                // That budget then goes to this style's own fields.
                Rng dr = new Rng(g.Seed ^ 1374496523);
                bool[] dryCliff = new bool[n], dryWater = new bool[n];
                // The clone absorbs ClassicFertile's writes to Fert, so the real plan's fertile
                // mask stays untouched by the dry run.
                Plan dry = CloneForDryRun(p);
                ClassicCliffs(dry, dr, cliffBlobs, cliffEdge, dryCliff);
                ClassicFertile(dry, g, dr, dryCliff);
                ClassicWater(dry, g, dr, dryCliff, dryWater);
                int cliffArea = Count(dryCliff);
                int lakeArea = Count(dryWater);
                int dryFert = Count(dry.Fert);

                // Per-style multipliers for the measured cliff, lake and fertile budgets;
                // Wildlands takes the default branch.
                float cMul, wMul, fertMul;
                switch (g.Style)
                {
                    case TerrainStyle.Ridgelands: cMul = 1.30f; wMul = 0.60f; fertMul = 1.00f; break;
                    case TerrainStyle.Lakelands: cMul = 0.60f; wMul = 2.20f; fertMul = 1.20f; break;
                    default: cMul = 1.00f; wMul = 1.25f; fertMul = 1.10f; break; // Wildlands
                }

                float freq = 0.034f * g.Detail;
                float[] ridge = Field(p, g.Seed ^ 739982445, FastNoiseLite.NoiseType.OpenSimplex2,
                                      FastNoiseLite.FractalType.Ridged, 4, freq, 10f);

                // Ridge candidates exclude protected cells and the cliff rim band, so the highest
                // ridge values become cliff.
                List<int> pool = new List<int>();
                for (int i = 0; i < n; ++i)
                    if (!p.Protected(i) && !p.InBand(i, cliffEdge)) pool.Add(i);

                if (g.Style == TerrainStyle.Wildlands)
                {
                    // Part of the cliff budget comes as scattered classic
                    // blobs; the ridge field fills the rest.
                    int pocket = rng.Round(cliffBlobs * 0.45f);
                    ClassicCliffs(p, rng, pocket, cliffEdge, cliff);
                    int used = Count(cliff);
                    TopK(pool, ridge, Math.Max(0, (int)(cliffArea * cMul) - used), cliff, true);
                }
                else
                {
                    TopK(pool, ridge, (int)(cliffArea * cMul), cliff, true);
                }

                float[] moist = Field(p, g.Seed ^ 695872825, FastNoiseLite.NoiseType.OpenSimplex2,
                                      FastNoiseLite.FractalType.FBm, 3, freq * 0.8f, 14f);
                pool.Clear();
                for (int i = 0; i < n; ++i)
                    if (!p.Protected(i) && !p.InBand(i, g.EdgeClear) && !cliff[i]) pool.Add(i);
                // Water takes the lowest moisture values, highest being false. Cliffs and the
                // wider EdgeClear band are excluded from the pool.
                TopK(pool, moist, (int)(lakeArea * wMul), water, false);

                float[] grove = Field(p, g.Seed ^ 1799596469, FastNoiseLite.NoiseType.OpenSimplex2,
                                      FastNoiseLite.FractalType.FBm, 3, freq * 1.3f, 0f);
                List<int> scratch = new List<int>();
                for (int i = 0; i < n; ++i)
                {
                    // Each water cell bumps the grove value of the cells Square gives at radius 2.
                    // A cell near several water cells gets several bumps, so it ranks higher in
                    // the TopK below.
                    if (!water[i]) continue;
                    p.Square(i, 2, false, scratch);
                    foreach (int j in scratch) grove[j] += 0.08f; // groves hug the shore
                }

                bool[] gfert = new bool[n];
                // The starter patch writes p.Fert directly before the pool is built. Its cells are
                // therefore left out of the pool and subtracted from the budget.
                StarterFertile(p, g, rng, cliff);
                pool.Clear();
                for (int i = 0; i < n; ++i)
                    if (!cliff[i] && !water[i] && !p.Border[i] && p.Cheb(i, p.Keep) > 6 && !p.Fert[i])
                        pool.Add(i);
                // Example: dryFert 300 with fertMul 1.1 gives 330; if the starter patch made 40
                // cells, the grove adds 290.
                TopK(pool, grove, Math.Max(0, (int)(dryFert * fertMul) - Count(p.Fert)), gfert, true);
                for (int i = 0; i < n; ++i) if (gfert[i]) p.Fert[i] = true;
            }

            // Rivers run after cliffs are final because their cost field charges extra for cliff
            // cells.
            if (g.Rivers > 0) Rivers(p, g, rng, cliff, river);

            // The order of the overrides sets the precedence. Cliff beats lake, a river beats
            // both, protected cells are forced open, and the band checks clear water and cliff
            // last.
            for (int i = 0; i < n; ++i)
            {
                byte k = Plan.Open;
                if (cliff[i]) k = Plan.Cliff;
                if (water[i] && !cliff[i]) k = Plan.Water;
                if (river[i]) k = Plan.Water;
                if (p.Protected(i)) k = Plan.Open;
                if (k == Plan.Water && p.InBand(i, g.EdgeClear)) k = Plan.Open;  // water stays out of the edge band
                if (k == Plan.Cliff && p.InBand(i, cliffEdge)) k = Plan.Open;    // cliffs stay off the rim
                p.K[i] = k;
                // Only river cells still water after the band checks are counted.
                if (river[i] && k == Plan.Water) p.RiverTiles++;
            }

            // The first pass drops specks before connecting.
            p.RemovedCliffSpecks = RemoveSmall(p, Plan.Cliff, g.MinCliff);
            p.RemovedLakeSpecks = RemoveSmall(p, Plan.Water, g.MinLake);
            Connect(p, g);
            // The second pass removes specks that carving split off, and the second Connect joins
            // any region left detached by that removal.
            p.RemovedCliffSpecks += RemoveSmall(p, Plan.Cliff, g.MinCliff);
            p.RemovedLakeSpecks += RemoveSmall(p, Plan.Water, g.MinLake);
            Connect(p, g);

            for (int i = 0; i < n; ++i)
            {
                // Connect may have filled protected cells, so they are reopened. Water also wipes
                // any fertile flag, whichever path set it.
                if (p.Protected(i)) p.K[i] = Plan.Open;
                if (p.K[i] == Plan.Water) p.Fert[i] = false; // no fertile tiles on water
            }
        }

        // Dry runs need the camp tiles; everything else starts blank.
        private static Plan CloneForDryRun(Plan p)
        {
            // The dry-run plan keeps the same size and Keep, and only the camp tiles are copied,
            // because the classic steps skip camp tiles.
            Plan c = new Plan(p.W, p.H, p.KeepQ, p.KeepR);
            Array.Copy(p.CampTile, c.CampTile, p.N);
            return c;
        }

        private static int Count(bool[] a)
        {
            int c = 0;
            for (int i = 0; i < a.Length; ++i) if (a[i]) c++;
            return c;
        }

        // Mark the k highest (or lowest) candidates by a field.
        private static void TopK(List<int> cand, float[] field, int k, bool[] mark, bool highest)
        {
            if (k <= 0 || cand.Count == 0) return;
            float[] key = new float[cand.Count];
            int[] idx = cand.ToArray();
            // Negating the key makes the ascending Array.Sort yield descending order when highest
            // is set. Example: values 0.2, 0.9 and 0.5 with k = 2 mark the cells holding 0.9 and
            // 0.5.
            for (int j = 0; j < idx.Length; ++j) key[j] = highest ? -field[idx[j]] : field[idx[j]];
            // Array.Sort(keys, items) reorders idx in step with key.
            Array.Sort(key, idx);
            // When k exceeds the pool, every candidate is marked. Marks are only ever set to true,
            // so earlier marks survive.
            int m = Math.Min(k, idx.Length);
            for (int j = 0; j < m; ++j) mark[idx[j]] = true;
        }

        // A noise field sampled at each cell's (q,r) coordinate, optionally
        // domain-warped.
        private static float[] Field(Plan p, int seed, FastNoiseLite.NoiseType nt,
                                     FastNoiseLite.FractalType ft, int oct, float freq,
                                     float warpAmp)
        {
            // Each field gets its own seed, which the callers derive by XOR with a distinct
            // constant, so fields are not correlated.
            FastNoiseLite fnl = new FastNoiseLite(seed);
            fnl.SetNoiseType(nt);
            fnl.SetFractalType(ft);
            fnl.SetFractalOctaves(oct);
            fnl.SetFrequency(freq);
            FastNoiseLite warp = null;
            if (warpAmp > 0f)
            {
                // Domain warp breaks up the straight noise lines, so feature
                // edges curve instead of showing grid bands.
                warp = new FastNoiseLite(seed ^ 1540483477);
                warp.SetDomainWarpType(FastNoiseLite.DomainWarpType.OpenSimplex2);
                warp.SetDomainWarpAmp(warpAmp);
                warp.SetFrequency(freq * 0.5f);
            }
            float[] f = new float[p.N];
            for (int i = 0; i < p.N; ++i)
            {
                // Q maps to x and R to z; the warp shifts these sample coordinates in place before
                // GetNoise reads them.
                float x = p.Q(i), z = p.R(i);
                if (warp != null) warp.DomainWarp(ref x, ref z);
                f[i] = fnl.GetNoise(x, z);
            }
            return f;
        }

        // ---- classic fields ------------------------------------------------
        // Random-walk blobs of 30-50 steps; afterwards protected cells and
        // cells in the rim band are cleared again.
        private static void ClassicCliffs(Plan p, Rng rng, int blobs, int cliffEdge, bool[] cliff)
        {
            // Blob starts exclude protected cells and the rim band, but the walk can still spread
            // into them.
            List<int> start = new List<int>();
            for (int i = 0; i < p.N; ++i)
                if (!p.Protected(i) && !p.InBand(i, cliffEdge)) start.Add(i);
            if (start.Count == 0) return;

            // One scratch buffer reused for every blob.
            List<int> blob = new List<int>(512);
            List<int> sq = new List<int>(9);
            for (int b = 0; b < blobs; ++b)
            {
                int cur = start[rng.Range(0, start.Count)];
                blob.Clear();
                for (int s = 0; s < rng.Range(30, 50); ++s)
                {
                    // The next cell is drawn from everything gathered so far rather than only from
                    // neighbours, so the blob grows as a clump. Cells gathered more than once are
                    // more likely to be drawn.
                    p.Square(cur, 1, true, sq);
                    blob.AddRange(sq);
                    blob.Add(cur);
                    cur = blob[rng.Range(0, blob.Count)];
                }
                foreach (int i in blob) cliff[i] = true;
            }

            // This cleanup is needed because walks that start near protected cells or the rim
            // reach into them.
            for (int i = 0; i < p.N; ++i)
                if (cliff[i] && (p.Protected(i) || p.InBand(i, cliffEdge))) cliff[i] = false;
        }

        private static void ClassicFertile(Plan p, GenParams g, Rng rng, bool[] cliff)
        {
            List<int> candidates = new List<int>();
            bool[] cand = new bool[p.N];
            for (int i = 0; i < p.N; ++i)
            {
                if (cliff[i]) continue;
                int d = p.Cheb(i, p.Keep);
                // A distance of 0, the Keep cell itself, is not excluded by this test.
                if (d >= 1 && d <= 6) continue; // the ring within 6 tiles of the Keep must not be fertile
                candidates.Add(i);
                cand[i] = true;
            }
            if (candidates.Count == 0) return;

            List<int> starters = new List<int>();
            List<int> kring = new List<int>();
            // Starter candidates come from the cells Square returns around the Keep at radius 8,
            // minus Center cells and cells rejected above.
            p.Square(p.Keep, 8, false, kring);
            foreach (int i in kring)
                if (!p.Center[i] && cand[i]) starters.Add(i);

            int patches = rng.Round(rng.StockLoop(6, 8) * g.Area * g.Fertile);
            List<int> patch = new List<int>(256);
            for (int b = 0; b < patches; ++b)
            {
                // Only the first patch may start near the Keep; all later patches start anywhere
                // among the candidates.
                int cur = (b == 0 && starters.Count > 0) ? starters[rng.Range(0, starters.Count)]
                                                         : candidates[rng.Range(0, candidates.Count)];
                patch.Clear();
                for (int s = 0; s < rng.Range(2, 5); ++s)
                {
                    // kring is reused as scratch here; the starters were already copied out of it,
                    // so overwriting it is harmless.
                    p.Square(cur, 2, true, kring);
                    patch.AddRange(kring);
                    if (patch.Count > 0) cur = patch[rng.Range(0, patch.Count)];
                }
                // Patch cells are filtered only by Border, not by the candidate rules above.
                foreach (int i in patch)
                    if (!p.Border[i]) p.Fert[i] = true;
            }
        }

        // One fertile patch seeded 7-8 tiles from the Keep.
        private static void StarterFertile(Plan p, GenParams g, Rng rng, bool[] cliff)
        {
            List<int> starters = new List<int>();
            List<int> kring = new List<int>();
            // Cells at distance 7 or more inside this radius-8 square form the 7–8 ring.
            p.Square(p.Keep, 8, false, kring);
            foreach (int i in kring)
            {
                int d = p.Cheb(i, p.Keep);
                if (d >= 7 && !cliff[i]) starters.Add(i);
            }
            // The early return comes after the starters scan, and a Fertile slider of zero or
            // below also disables the patch.
            if (starters.Count == 0 || g.Fertile <= 0f) return;

            int cur = starters[rng.Range(0, starters.Count)];
            List<int> patch = new List<int>();
            for (int s = 0; s < rng.Range(2, 5); ++s)
            {
                p.Square(cur, 2, true, kring);
                patch.AddRange(kring);
                cur = patch[rng.Range(0, patch.Count)];
            }
            // Unlike ClassicFertile, this patch also skips cliff cells.
            foreach (int i in patch)
                if (!p.Border[i] && !cliff[i]) p.Fert[i] = true;
        }

        private static void ClassicWater(Plan p, GenParams g, Rng rng, bool[] cliff, bool[] water)
        {
            List<int> starts = new List<int>();
            for (int i = 0; i < p.N; ++i)
            {
                // Lake starts exclude Center cells, camps, cliffs and the edge band.
                if (p.Center[i] || p.CampTile[i] || cliff[i]) continue;
                if (p.InBand(i, g.EdgeClear)) continue;
                starts.Add(i);
            }
            if (starts.Count == 0) return;

            // The lake count scales with map area and the Water slider.
            int lakes = rng.Round(rng.StockLoop(4, 6) * g.Area * g.Water);
            List<int> lake = new List<int>(256);
            List<int> ln = new List<int>(9);
            List<int> step = new List<int>(8);
            for (int l = 0; l < lakes; ++l)
            {
                int cur = starts[rng.Range(0, starts.Count)];
                lake.Clear();
                for (int s = 0; s < rng.Range(10, 15); ++s)
                {
                    p.Square(cur, 1, true, ln);
                    lake.AddRange(ln);
                    lake.Add(cur);
                    // The lake moves to a neighbour of the current cell rather than to a gathered
                    // cell, so it drifts as a chain of overlapping squares.
                    p.Square(cur, 1, false, step);
                    if (step.Count > 0) cur = step[rng.Range(0, step.Count)];
                }
                foreach (int i in lake)
                    if (!p.Center[i] && !p.CampTile[i] && !cliff[i] && !p.InBand(i, g.EdgeClear) && !p.Fert[i])
                        water[i] = true;
            }
        }

        // Rivers run edge to edge along an A* path over a noise cost field
        // (cliffs cost more, the Keep's surroundings and camps far more) and
        // never enter the edge band. Two path cells stay dry as a ford every
        // FordSpacing cells.
        private static void Rivers(Plan p, GenParams g, Rng rng, bool[] cliff, bool[] river)
        {
            // The river edge band is at least one tile wide even when EdgeClear is 0.
            int edge = Math.Max(1, g.EdgeClear);
            // Low-frequency noise field makes the wander lazy S-bends.
            float[] noise = Field(p, g.Seed ^ 521288629, FastNoiseLite.NoiseType.OpenSimplex2,
                                  FastNoiseLite.FractalType.FBm, 2, 0.06f * g.Detail, 6f);
            float[] cost = new float[p.N];
            for (int i = 0; i < p.N; ++i)
            {
                // The noise is mapped to 0..1, giving a base cost between 1 and 6. Example: noise
                // 0.2 gives 1 + 5 × 0.6 = 4.
                float c = 1f + 5f * ((noise[i] * 0.5f + 0.5f));
                // The 1000 penalty makes paths cross the Keep's surroundings or camps only when no
                // other route exists.
                if (p.Cheb(i, p.Keep) <= 9 || p.CampTile[i]) c += 1000f; // steer well clear
                if (cliff[i]) c += 2f; // prefer to wander through open ground
                cost[i] = c;
            }
            // The heap and arrays are allocated once and reset for each river.
            MinHeap heap = new MinHeap();
            float[] dist = new float[p.N];
            int[] prev = new int[p.N];
            List<int> nb = new List<int>(4);
            List<int> sq = new List<int>();

            for (int rv = 0; rv < g.Rivers; ++rv)
            {
                int side = rng.Range(0, 4);
                int src = RiverEnd(p, rng, side, edge);
                // side ^ 1 pairs 0 with 1 and 2 with 3, so a river runs left to right or top to
                // bottom.
                int dst = RiverEnd(p, rng, side ^ 1, edge); // opposite edge
                if (src < 0 || dst < 0 || src == dst) continue;

                for (int i = 0; i < p.N; ++i) { dist[i] = float.MaxValue; prev[i] = -1; }
                heap.Clear();
                // A* search: the heap key is the distance plus the Manhattan estimate to the
                // target.
                dist[src] = 0f; heap.Push(src, 0f);
                int tq = p.Q(dst), tr = p.R(dst);
                while (heap.Count > 0)
                {
                    int u = heap.Pop(out float key);
                    if (u == dst) break;
                    float du = dist[u];
                    // Subtracting the heuristic recovers the distance at the time of the push. An
                    // entry whose distance exceeds the current best is stale and is skipped, with
                    // 1e-3 tolerance for float error.
                    if (key - Heur(p, u, tq, tr) > du + 1e-3f) continue;
                    p.N4(u, nb);
                    foreach (int w in nb)
                    {
                        // A river never enters the edge band, except at its
                        // target cell.
                        if (p.InBand(w, edge) && w != dst) continue;
                        float nd = du + cost[w];
                        if (nd >= dist[w]) continue;
                        dist[w] = nd; prev[w] = u;
                        heap.Push(w, nd + Heur(p, w, tq, tr));
                    }
                }
                // src differs from dst here, so a target that was never reached still has prev -1.
                if (prev[dst] < 0) continue; // unreachable target: skip this river

                List<int> path = new List<int>();
                // The walk ends at src, whose prev stays -1.
                for (int cur = dst; cur >= 0; cur = prev[cur]) path.Add(cur);
                path.Reverse();

                // Example: spacing 6 leaves path indices 6, 7, 12, 13 and so on dry, while indices
                // 0–2 are always wet.
                int spacing = Math.Max(4, g.FordSpacing);
                for (int i = 0; i < path.Count; ++i)
                {
                    int phase = i % spacing;
                    // After the first three cells, two dry cells every
                    // `spacing` cells form a ford.
                    if (i > 2 && (phase == 0 || phase == 1)) continue;
                    int c = path[i];
                    if (g.RiverWidth <= 1)
                    {
                        if (!p.Protected(c)) river[c] = true;
                    }
                    else
                    {
                        // Wider rivers stamp the Square of radius RiverWidth - 1 around each path
                        // cell, skipping protected and band cells.
                        p.Square(c, g.RiverWidth - 1, true, sq);
                        foreach (int x in sq)
                            if (!p.Protected(x) && !p.InBand(x, edge)) river[x] = true;
                    }
                }
            }
        }

        private static float Heur(Plan p, int u, int tq, int tr)
        { return Math.Abs(p.Q(u) - tq) + Math.Abs(p.R(u) - tr); }

        // Pick a river end: side 0/1 lie on the left/right edge, 2/3 on the
        // top/bottom edge.
        private static int RiverEnd(Plan p, Rng rng, int side, int e)
        {
            int lo, hi;
            // Leaving e + 2 cells at each end keeps river ends away from corners. Example: H 64
            // and e 4 give the range 6 to 58.
            if (side < 2) { lo = e + 2; hi = p.H - e - 2; }
            else { lo = e + 2; hi = p.W - e - 2; }
            // A map too small for that margin returns -1, and the caller skips the river.
            if (hi <= lo) return -1;
            int along = rng.Range(lo, hi);
            switch (side)
            {
                // Indices are row * W + column, the same layout Q and R read back.
                case 0: return p.In(e, along) ? along * p.W + e : -1;
                case 1: return p.In(p.W - 1 - e, along) ? along * p.W + (p.W - 1 - e) : -1;
                case 2: return p.In(along, e) ? e * p.W + along : -1;
                default: return p.In(along, p.H - 1 - e) ? (p.H - 1 - e) * p.W + along : -1;
            }
        }

        // Convert components smaller than `min` to floor: specks are clutter.
        private static int RemoveSmall(Plan p, byte kind, int min)
        {
            // Every component has at least one cell, so a minimum of 1 or less removes nothing.
            if (min <= 1) return 0;
            bool[] seen = new bool[p.N];
            List<int> comp = new List<int>();
            Stack<int> st = new Stack<int>();
            List<int> nb = new List<int>(4);
            int removed = 0;
            for (int i = 0; i < p.N; ++i)
            {
                if (seen[i] || p.K[i] != kind) continue;
                comp.Clear();
                st.Push(i); seen[i] = true;
                // Depth-first flood over N4 neighbours of the same kind collects one component.
                while (st.Count > 0)
                {
                    int u = st.Pop();
                    comp.Add(u);
                    p.N4(u, nb);
                    foreach (int w in nb)
                        if (!seen[w] && p.K[w] == kind) { seen[w] = true; st.Push(w); }
                }
                // Example: with min 4, a three-cell cliff component turns open and adds 3 to
                // removed.
                if (comp.Count < min)
                {
                    foreach (int u in comp) p.K[u] = Plan.Open;
                    removed += comp.Count;
                }
            }
            return removed;
        }

        // Label the flood-reachable components (cliff and lake both block).
        public static int Label(Plan p, int[] label)
        {
            // Cells that are not Open keep label -1; regions are numbered from 0 upward in scan
            // order.
            for (int i = 0; i < p.N; ++i) label[i] = -1;
            Queue<int> q = new Queue<int>();
            List<int> nb = new List<int>(4);
            int regions = 0;
            for (int s = 0; s < p.N; ++s)
            {
                if (label[s] >= 0 || p.K[s] != Plan.Open) continue;
                label[s] = regions;
                q.Enqueue(s);
                while (q.Count > 0)
                {
                    int u = q.Dequeue();
                    p.N4(u, nb);
                    foreach (int w in nb)
                        if (label[w] < 0 && p.K[w] == Plan.Open) { label[w] = regions; q.Enqueue(w); }
                }
                regions++;
            }
            return regions;
        }

        // Join every detached region to the Keep's region. A region that
        // touches neither the border nor a camp is filled with cliff or water
        // when pockets are to be filled; otherwise the cheapest path to the
        // Keep's region is carved to floor.
        public static void Connect(Plan p, GenParams g)
        {
            int[] label = new int[p.N];
            float[] dist = new float[p.N];
            int[] prev = new int[p.N];
            MinHeap heap = new MinHeap();
            List<int> nb = new List<int>(4);
            List<int> sq = new List<int>();
            // The guard bounds the loop at 256 relabel rounds even if joining never settles.
            for (int guard = 0; guard < 256; ++guard)
            {
                int regions = Label(p, label);
                p.Regions = regions;
                int kr = label[p.Keep];
                // Reopening the Keep costs one round; the next round relabels with the Keep open.
                if (kr < 0) { p.K[p.Keep] = Plan.Open; continue; } // keep tile swallowed: reopen it
                if (regions <= 1) return;

                bool[] edge = new bool[regions];
                int[] cells = new int[regions];
                for (int i = 0; i < p.N; ++i)
                {
                    int l = label[i];
                    if (l < 0) continue;
                    cells[l]++;
                    // A region counts as reaching the edge if any cell lies on the border or on a
                    // camp tile; such regions are always carved, never filled.
                    if (p.Border[i] || p.CampTile[i]) edge[l] = true;
                }

                bool did = false;
                for (int t = 0; t < regions; ++t)
                {
                    if (t == kr || cells[t] == 0) continue;
                    // Filling never merges regions, so several pockets can be filled in one round
                    // without relabelling.
                    if (!edge[t] && g.Pockets == PocketMode.FillWithCliffs)
                    {
                        // Fill with whichever of water or rock borders it more.
                        int nRock = 0, nBank = 0;
                        for (int i = 0; i < p.N; ++i)
                        {
                            if (label[i] != t) continue;
                            p.N4(i, nb);
                            foreach (int w in nb)
                            {
                                // Neighbours are counted once per adjacent pocket cell, so a rock
                                // touching two pocket cells counts twice.
                                if (p.K[w] == Plan.Cliff) nRock++;
                                else if (p.K[w] == Plan.Water) nBank++;
                            }
                        }
                        // A tie fills with cliff.
                        byte fill = nBank > nRock ? Plan.Water : Plan.Cliff;
                        for (int i = 0; i < p.N; ++i)
                        {
                            if (label[i] != t) continue;
                            p.K[i] = fill;
                            p.FilledTiles++;
                        }
                        did = true;
                    }
                    else
                    {
                        for (int i = 0; i < p.N; ++i) { dist[i] = float.MaxValue; prev[i] = -1; }
                        heap.Clear();
                        // Multi-source Dijkstra: every cell of region t starts at cost 0, so the
                        // first Keep-region cell popped is the cheapest to reach.
                        for (int i = 0; i < p.N; ++i)
                            if (label[i] == t) { dist[i] = 0f; heap.Push(i, 0f); }

                        int end = -1;
                        while (heap.Count > 0)
                        {
                            int u = heap.Pop(out float key);
                            if (key > dist[u] + 1e-4f) continue;
                            if (label[u] == kr) { end = u; break; }
                            p.N4(u, nb);
                            foreach (int w in nb)
                            {
                                // Crossing cliff costs 5, water 4 and open ground 1, so carving
                                // prefers cutting through water over rock.
                                float step = p.K[w] == Plan.Cliff ? 5f
                                           : p.K[w] == Plan.Water ? 4f : 1f;
                                float nd = dist[u] + step;
                                if (nd >= dist[w]) continue;
                                dist[w] = nd; prev[w] = u;
                                heap.Push(w, nd);
                            }
                        }
                        // If no Keep-region cell is reachable, this region is left as it is and
                        // the loop moves on to the next one.
                        if (end < 0) continue; // unreachable region: skip this pocket

                        int cur = end;
                        // The trace runs from the Keep-region cell back to a source cell in region
                        // t, whose prev is -1. Cells already open are opened again without being
                        // counted.
                        while (cur >= 0)
                        {
                            if (g.CarveWidth <= 1)
                            {
                                if (p.K[cur] != Plan.Open) { p.K[cur] = Plan.Open; p.CarvedTiles++; }
                            }
                            else
                            {
                                p.Square(cur, g.CarveWidth - 1, true, sq);
                                foreach (int x in sq)
                                {
                                    if (p.K[x] == Plan.Open) continue;
                                    p.K[x] = Plan.Open;
                                    p.CarvedTiles++;
                                }
                            }
                            cur = prev[cur];
                        }
                        did = true;
                        break; // relabel after each carve: it may have merged regions
                    }
                }
                // A round that changed nothing ends the loop, since relabelling would give the
                // same regions.
                if (!did) return;
            }
        }

        // ---- resources as sources + growth ---------------------------------
        // Deposits grow by a random walk from seed cells: forest (0), stone
        // (1) and iron (2).
        public static void PlanDeposits(Plan p, GenParams g, Rng rng)
        {
            List<int> nb = new List<int>(4);
            List<int> ringMask = new List<int>();
            List<int> floors = new List<int>();
            // floors is taken once, before any deposit, and is not refreshed as cells are claimed.
            for (int i = 0; i < p.N; ++i)
                if (DepValid(p, i)) floors.Add(i);
            if (floors.Count == 0) return;

            for (int t = 0; t <= 2; ++t)
            {
                int stock, lo, hi;
                float mult;
                // Forest gets many long walks, stone a few short ones, and iron walks whose range
                // is set below from lo = hi = 1.
                if (t == 0) { stock = rng.StockLoop(30, 50); lo = 30; hi = 50; mult = g.Forest; }
                else if (t == 1) { stock = rng.StockLoop(3, 8); lo = 1; hi = 5; mult = g.Stone; }
                else { stock = rng.StockLoop(3, 5); lo = 1; hi = 1; mult = g.Iron; }

                int numVeins = rng.Round(stock * g.Area * mult);
                // veins is reset for each type, so spacing applies only between veins of the same
                // type.
                List<int> veins = new List<int>();

                for (int d = 0; d < numVeins; ++d)
                {
                    int start = -1;
                    // Stone and iron always anchor their first vein near the Keep; forest anchors
                    // only when Starter is set.
                    if (d == 0 && (t > 0 || g.Starter))
                    {
                        List<int> ring = new List<int>();
                        if (t > 0)
                        {
                            // Stone and iron anchor within 10 tiles of the Keep.
                            p.Square(p.Keep, 10, false, ringMask);
                            foreach (int c in ringMask)
                                if (!p.Center[c] && DepValid(p, c) && p.Dep[c] < 0) ring.Add(c);
                        }
                        else
                        {
                            // The wood anchor sits 8-16 tiles from the Keep.
                            foreach (int c in floors)
                            {
                                int cd = p.Cheb(c, p.Keep);
                                if (cd >= 8 && cd <= 16 && p.Dep[c] < 0) ring.Add(c);
                            }
                        }
                        if (ring.Count > 0) start = ring[rng.Range(0, ring.Count)];
                    }
                    if (start < 0)
                    {
                        // Source-separation: later veins should sit outside
                        // every earlier vein.
                        for (int attempt = 0; attempt < 30 && start < 0; ++attempt)
                        {
                            int cand = floors[rng.Range(0, floors.Count)];
                            bool ok = true;
                            if (g.ResSpacing > 0)
                                foreach (int v in veins)
                                    if (p.Cheb(v, cand) < g.ResSpacing) { ok = false; break; }
                            if (ok) start = cand;
                        }
                        // If every attempt failed, the spacing rule is dropped and any floor is
                        // used.
                        if (start < 0) start = floors[rng.Range(0, floors.Count)];
                    }
                    veins.Add(start);
                    // When lo equals hi, the upper argument becomes lo + 1, so iron calls
                    // StockLoop(1, 2).
                    int target = rng.StockLoop(lo, hi == lo ? lo + 1 : hi);
                    // Forest length is scaled by ForestSize but kept at least 1.
                    if (t == 0) target = Math.Max(1, (int)Math.Round(target * g.ForestSize));
                    int cur = start;
                    // target counts steps, not cells: revisiting a cell of the same type claims
                    // nothing new. With no valid neighbour the walk stays put for its remaining
                    // steps.
                    for (int s = 0; s < target; ++s)
                    {
                        // DepOrder records cells in claim order across all types.
                        if (p.Dep[cur] < 0) { p.Dep[cur] = (sbyte)t; p.DepOrder.Add(cur); }
                        p.N4(cur, nb);
                        // Neighbours that are invalid or claimed by another type are dropped, so
                        // types never overwrite each other.
                        nb.RemoveAll(i => !DepValid(p, i) || (p.Dep[i] >= 0 && p.Dep[i] != t));
                        if (nb.Count > 0) cur = nb[rng.Range(0, nb.Count)];
                    }
                }
            }
        }

        private static bool DepValid(Plan p, int i)
        { return p.K[i] == Plan.Open && !p.Border[i] && !p.CampTile[i] && !p.Center[i]; }

        // ---- grass ---------------------------------------------------------
        public static void PlanGrass(Plan p, GenParams g, Rng rng)
        {
            // Every cell is overwritten. Thanks to short-circuit evaluation the Rng is drawn only
            // for open, non-fertile, non-border cells, so terrain changes shift later draws.
            for (int i = 0; i < p.N; ++i)
                p.Grass[i] = p.K[i] == Plan.Open && !p.Fert[i] && !p.Border[i]
                             && rng.Percent(g.GrassChance);
        }

        // ---- darkness ------------------------------------------------------
        public static void PlanDarkness(Plan p, GenParams g, Rng rng)
        {
            // The patch count scales with area and DarkDensity.
            int darkCount = rng.Round(rng.StockLoop(60, 70) * g.Area * g.DarkDensity);
            List<int> sq = new List<int>();
            for (int d = 0; d < darkCount; ++d)
            {
                // Each patch has one multiplier, and overlapping later patches overwrite earlier
                // values rather than combining with them.
                float mult = rng.Range(0.95f, 1.05f);
                int cur = rng.Range(0, p.N);
                // The start is any cell on the map; a Square of radius drawn from rng.Range(1, 3)
                // is stamped first.
                p.Square(cur, rng.Range(1, 3), false, sq);
                foreach (int i in sq) p.Dark[i] = mult;
                for (int s = 0; s < rng.Range(40, 50); ++s)
                {
                    p.Dark[cur] = mult;
                    // The walk steps to a random cell of the radius-1 Square; each visited cell
                    // takes this patch's multiplier.
                    p.Square(cur, 1, false, sq);
                    if (sq.Count > 0) cur = sq[rng.Range(0, sq.Count)];
                }
            }
        }

        // Side length scaled by mult, keeping the parity of stock, capped at
        // maxSide and never below stock.
        public static int ParitySide(int stock, float mult, int maxSide)
        {
            // A multiplier below 1 is treated as 1, so the side never shrinks before the checks.
            int side = (int)Math.Round(stock * Math.Max(1f, mult));
            // Example: stock 9 and mult 1.5 round to 14; the difference of 5 is odd, so side
            // becomes 15.
            if (((side - stock) & 1) != 0) ++side;
            if (side > maxSide)
            {
                side = maxSide;
                // Example continued: maxSide 12 caps at 12; the difference of 3 is odd, so it
                // drops to 11, keeping odd parity like stock.
                if (((side - stock) & 1) != 0) --side;
            }
            // A maxSide below stock still returns stock.
            return Math.Max(stock, side);
        }

        // Number of cells a camp may be centred on: off the 2-tile border and
        // outside the Keep's safe zone.
        public static int CampLegalArea(int w, int h, int keepQ, int keepR, int safe)
        {
            int n = 0;
            for (int r = 2; r < h - 2; ++r)
                for (int q = 2; q < w - 2; ++q)
                    if (Math.Max(Math.Abs(q - keepQ), Math.Abs(r - keepR)) > safe) n++;
            return n;
        }
    }
}
