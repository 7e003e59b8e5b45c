using System;
using System.Collections.Generic;
using System.Linq;
using UngodlyReignfallMapGen;
using Xunit;

namespace Tests
{
    public class GenTests
    {
        [Fact]
        public void CampsTakeTierBandsOutsideSafeZoneAndKeepSpacing()
        {
            for (int seed = 1; seed <= 5; seed++)
            {
                var p = new Plan(60, 60, 30, 30);
                var g = new GenParams { SafeZone = 5, CampSpacing = 3 };
                Gen.PlanCamps(p, g, new Rng(seed), 3, 3, 3, true);
                Assert.Equal(new[] { -1, 0, 0, 0, 1, 1, 1, 2, 2, 2 }, p.CampTier);
                var sq = new List<int>();
                for (int c = 0; c < p.CampAt.Count; c++)
                {
                    int i = p.CampAt[c], t = p.CampTier[c], d = p.Cheb(i, p.Keep);
                    Assert.InRange(p.Q(i), 2, 57);
                    Assert.InRange(p.R(i), 2, 57);
                    Assert.True(d > 5);
                    // Free cells span distances 6 (safe zone + 1) to 28 (corner (2,2)).
                    float f = (d - 6) / 22f;
                    if (t == 0) Assert.InRange(f, 0f, 0.45f);
                    if (t == 1) Assert.InRange(f, 0.30f, 0.75f);
                    if (t == 2) Assert.InRange(f, 0.55f, 1f);
                    for (int o = 0; o < c; o++) Assert.True(p.Cheb(i, p.CampAt[o]) > 3);
                    p.Square(i, 1, true, sq);
                    Assert.All(sq, j => Assert.True(p.CampTile[j]));
                }
            }
            var none = new Plan(20, 20, 10, 10);
            Gen.PlanCamps(none, new GenParams { SafeZone = 20 }, new Rng(1), 2, 2, 2, true);
            Assert.Empty(none.CampAt);
        }

        [Fact]
        public void CampLegalAreaCountsCellsOffBorderOutsideSafeZone()
        {
            // Inner 6 x 6 minus the 3 x 3 safe square; a corner keep's square misses the inner area.
            Assert.Equal(27, Gen.CampLegalArea(10, 10, 5, 5, 1));
            Assert.Equal(36, Gen.CampLegalArea(10, 10, 0, 0, 1));
            Assert.Equal(0, Gen.CampLegalArea(10, 10, 5, 5, 9));
            // Spacing 0 removes only the picked cell, so PlanCamps fills exactly the legal area.
            var p = new Plan(20, 20, 10, 10);
            Gen.PlanCamps(p, new GenParams { SafeZone = 3, CampSpacing = 0 }, new Rng(2), 1000, 0, 0, false);
            Assert.Equal(Gen.CampLegalArea(20, 20, 10, 10, 3), p.CampAt.Count);
            Assert.Equal(p.CampAt.Count, p.CampAt.Distinct().Count());
        }

        [Fact]
        public void ParitySideFollowsTheCommentExamples()
        {
            Assert.Equal(11, Gen.ParitySide(7, 1.6f, 100));
            Assert.Equal(9, Gen.ParitySide(7, 1.6f, 10));
            Assert.Equal(7, Gen.ParitySide(7, 0.5f, 100));
            Assert.Equal(7, Gen.ParitySide(7, 2f, 5));
            Assert.Equal(160, Gen.ParitySide(80, 2f, 512));
            Assert.Equal(122, Gen.ParitySide(80, 1.51f, 512));
        }

        // Only rivers: no cliffs, lakes or fertile land, so all water is river.
        static Plan RiverMap(int seed, int width, int fords, int minLake)
        {
            var p = new Plan(64, 64, 32, 32);
            var g = new GenParams
            {
                Style = TerrainStyle.Classic, Cliff = 0f, Water = 0f, Fertile = 0f, Seed = seed,
                Rivers = 1, RiverWidth = width, FordSpacing = fords, EdgeClear = 4, MinCliff = 1, MinLake = minLake
            };
            Gen.BuildTerrain(p, g, new Rng(seed));
            return p;
        }

        static List<int> Comps(Plan p, byte kind)
        {
            var seen = new bool[p.N];
            var sizes = new List<int>();
            var nb = new List<int>();
            for (int s = 0; s < p.N; s++)
            {
                if (seen[s] || p.K[s] != kind) continue;
                var st = new Stack<int>();
                st.Push(s); seen[s] = true;
                int n = 0;
                while (st.Count > 0)
                {
                    p.N4(st.Pop(), nb); n++;
                    foreach (int w in nb) if (!seen[w] && p.K[w] == kind) { seen[w] = true; st.Push(w); }
                }
                sizes.Add(n);
            }
            return sizes;
        }

        // One classic lake of 10 to 14 steps, nothing else: its walk leaves the 5 x 5 square
        // around its start on some seed.
        [Fact]
        public void ClassicLakesWanderFromTheirStart()
        {
            int widest = 0;
            for (int seed = 1; seed <= 8; seed++)
            {
                var p = new Plan(64, 64, 32, 32);
                var g = new GenParams { Style = TerrainStyle.Classic, Cliff = 0f, Water = 0.2f, Fertile = 0f, Rivers = 0, MinLake = 1 };
                Gen.BuildTerrain(p, g, new Rng(seed));
                var w = Enumerable.Range(0, p.N).Where(i => p.K[i] == Plan.Water).ToList();
                if (w.Count > 0) widest = Math.Max(widest, Math.Max(w.Max(p.Q) - w.Min(p.Q), w.Max(p.R) - w.Min(p.R)) + 1);
            }
            Assert.True(widest > 5, "widest " + widest);
        }

        [Fact]
        public void RiversRunEdgeToOppositeEdgeWithFordsOutsideTheBand()
        {
            for (int seed = 1; seed <= 8; seed++)
            {
                Plan p = RiverMap(seed, 1, 4, 1);
                var w = Enumerable.Range(0, p.N).Where(i => p.K[i] == Plan.Water).ToList();
                Assert.Equal(w.Count, p.RiverTiles);
                Assert.DoesNotContain(w, i => p.InBand(i, 4));
                // The source end lies on the first line past the band (4 or 59); the target (maybe a
                // ford) within two cells of the opposite line.
                int q0 = w.Min(p.Q), q1 = w.Max(p.Q), r0 = w.Min(p.R), r1 = w.Max(p.R);
                Assert.True((q0 <= 6 && q1 >= 57 && (q0 == 4 || q1 == 59))
                         || (r0 <= 6 && r1 >= 57 && (r0 == 4 || r1 == 59)), "seed " + seed);
                // Two dry cells every 4: the first four cells, then two-cell segments (the
                // last may be cut to one).
                List<int> seg = Comps(p, Plan.Water);
                Assert.True(seg.Count >= 10);
                Assert.Equal(1, seg.Count(n => n == 4));
                Assert.True(seg.Count(n => n == 2) >= seg.Count - 2 && seg.Count(n => n == 1) <= 1);
                Assert.Equal(1, p.Regions);
                // FordSpacing below 4 counts as 4.
                Assert.Equal(p.K, RiverMap(seed, 1, 1, 1).K);
                Plan wide = RiverMap(seed, 2, 4, 1);
                Assert.True(wide.RiverTiles > p.RiverTiles);
                Assert.DoesNotContain(Enumerable.Range(0, p.N), i => wide.K[i] == Plan.Water && wide.InBand(i, 4));
            }
        }

        [Fact]
        public void SpecksBelowMinimumBecomeFloor()
        {
            for (int seed = 1; seed <= 4; seed++)
            {
                Plan keep = RiverMap(seed, 1, 4, 1);
                Assert.Equal(0, keep.RemovedLakeSpecks);
                // MinLake 4 drops every segment between fords and keeps the four-cell first one.
                Plan p = RiverMap(seed, 1, 4, 4);
                Assert.Equal(new[] { 4 }, Comps(p, Plan.Water));
                Assert.Equal(p.RiverTiles, 4 + p.RemovedLakeSpecks);
            }
        }

        // 20 x 20, keep (3,3) swallowed by cliff. A cliff wall at q=16 cuts off a border strip; one
        // pocket has two rock and two water sides (a tie), one three water sides, and a camp pocket
        // is walled in by rock.
        static Plan Pockets(PocketMode mode, out GenParams g)
        {
            var p = new Plan(20, 20, 3, 3);
            g = new GenParams { Pockets = mode };
            Action<int, int, byte> set = (q, r, k) => p.K[r * 20 + q] = k;
            for (int r = 0; r < 20; r++) set(16, r, Plan.Cliff);
            set(11, 10, Plan.Cliff); set(10, 11, Plan.Cliff); set(9, 10, Plan.Water); set(10, 9, Plan.Water);
            set(10, 13, Plan.Cliff); set(11, 14, Plan.Water); set(10, 15, Plan.Water); set(9, 14, Plan.Water);
            set(14, 4, Plan.Cliff); set(13, 5, Plan.Cliff); set(12, 4, Plan.Cliff); set(13, 3, Plan.Cliff);
            p.CampTile[4 * 20 + 13] = true;
            set(3, 3, Plan.Cliff);
            Gen.Connect(p, g);
            Assert.Equal(Plan.Open, p.K[p.Keep]);
            Assert.Equal(1, Gen.Label(p, new int[p.N]));
            Assert.Equal(Plan.Open, p.K[4 * 20 + 13]);
            Assert.Equal(1, Enumerable.Range(0, 20).Count(r => p.K[r * 20 + 16] == Plan.Open));
            return p;
        }

        [Fact]
        public void ConnectFillsInlandPocketsOrCarvesCheapestPaths()
        {
            Plan f = Pockets(PocketMode.FillWithCliffs, out GenParams g);
            Assert.Equal(Plan.Cliff, f.K[10 * 20 + 10]);
            Assert.Equal(Plan.Water, f.K[14 * 20 + 10]);
            Assert.Equal(2, f.FilledTiles);
            // Border strip and camp pocket are carved even when pockets are filled.
            Assert.Equal(2, f.CarvedTiles);

            Plan c = Pockets(PocketMode.CarvePasses, out g);
            Assert.Equal(0, c.FilledTiles);
            Assert.Equal(4, c.CarvedTiles);
            Assert.Equal(Plan.Open, c.K[10 * 20 + 10]);
            // Water (4) is cheaper to carve than rock (5).
            Assert.True(c.K[10 * 20 + 9] == Plan.Open || c.K[9 * 20 + 10] == Plan.Open);
            Assert.Equal(Plan.Cliff, c.K[10 * 20 + 11]);
            Assert.Equal(Plan.Cliff, c.K[11 * 20 + 10]);
            Assert.Equal(Plan.Cliff, c.K[13 * 20 + 10]);
        }

        [Fact]
        public void DepositsStayOnValidFloorAndAnchorNearTheKeep()
        {
            for (int seed = 1; seed <= 40; seed++)
            {
                var p = new Plan(60, 60, 30, 30);
                for (int r = 20; r < 40; r++) p.K[r * 60 + 38] = Plan.Cliff;
                for (int q = 20; q < 26; q++) p.CampTile[40 * 60 + q] = true;
                Gen.PlanDeposits(p, new GenParams(), new Rng(seed));
                var dep = Enumerable.Range(0, p.N).Where(i => p.Dep[i] >= 0).ToList();
                Assert.Equal(dep.OrderBy(i => i), p.DepOrder.OrderBy(i => i));
                Assert.All(dep, i => Assert.True(p.K[i] == Plan.Open && !p.Protected(i)));
                // The first cell of each type is its anchor: forest 8-16 out, stone and iron
                // within 10 but outside Center.
                for (sbyte t = 0; t <= 2; t++)
                {
                    int a = p.DepOrder.First(i => p.Dep[i] == t), d = p.Cheb(a, p.Keep);
                    if (t == 0) Assert.InRange(d, 8, 16);
                    else Assert.InRange(d, 6, 10);
                }
            }
        }
    }
}
