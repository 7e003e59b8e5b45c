/*
 * Builds the world map from a seeded plan. Run checks and captures the nav grid, resizes it, and
 * lets the generator create the tiles. It then fills a Plan through Gen's camp, terrain, deposit,
 * grass and darkness passes, copying each result onto the tile with the same index before the
 * generator builds models, textures, obstacles and the minimap. Unity's random state is reseeded
 * for the run and restored afterwards. When the generator is off or an exception escapes, the map
 * is cleared, the grid goes back to stock size and false is returned. BattleTester and BeforeLoad
 * only resize the grid, for the battle tester and for saved maps.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace UngodlyReignfallMapGen
{
    // Builds the world map in place of the stock generator; returns false to
    // leave the map to the stock one.
    static class MapGen
    {
        /// <summary>
        /// True only while Run's try block executes; the finally block resets it even when
        /// generation throws.
        /// </summary>
        public static bool Busy;

        public static bool Run(WorldMapGenerator g)
        {
            var wm = WorldMapManager.instance;
            var nav = wm != null ? wm.mapNav : null;
            // Without a populated grid there is nothing to resize or build on, so the stock path
            // is left to handle the map.
            if (wm == null || nav == null || nav.grid == null || nav.grid.Length == 0)
            {
                return false;
            }
            // Capture gates every resize in this class; when it reports false, nothing is cleared
            // or resized.
            if (!GridResizer.Capture(nav))
            {
                return false;
            }

            // A grid enlarged by an earlier run would otherwise reach the stock generator, so it
            // is cleared and shrunk back first.
            if (!C.Enabled.Value)
            {
                wm.ClearMap();
                g.ClearCombinedModels();
                GridResizer.Ensure(GridResizer.StockW, GridResizer.StockH, "mod generator OFF - stock size");
                return false;
            }

            // A configured seed of 0 means random. Range(1, int.MaxValue) never yields 0, so a
            // reported seed can be entered in the config to reproduce the map.
            int seed = C.Seed.Value != 0 ? C.Seed.Value : UnityEngine.Random.Range(1, int.MaxValue);
            // Restored in finally, so reseeding here does not change random sequences elsewhere in
            // the game.
            var savedState = UnityEngine.Random.state;
            UnityEngine.Random.InitState(seed);

            Report.Gen.Clear();
            var timer = new PhaseTimer();
            // Baseline for the managed heap delta in the summary. Passing false forces no
            // collection, so the delta is approximate.
            long memStart = GC.GetTotalMemory(false);
            Busy = true;
            try
            {
                wm.ClearMap();
                g.ClearCombinedModels();
                timer.Mark("Clear previous map");

                int w, h;
                GridResizer.TargetSize(C.SizeMultiplier(), out w, out h);
                // The resize must come before PopulateAllTiles so that tiles are created for the
                // new dimensions.
                GridResizer.Ensure(w, h, "new map");
                timer.Mark("Grid size + environment fit");

                g.PopulateAllTiles();

                // The tile at the world origin is the kept centre; it may be null, and the later
                // fallbacks handle that.
                var keep = wm.GetTileAtPosition(Vector3.zero);
                // Called after PopulateAllTiles so that the tiles it looks up exist.
                SetCenterTiles(g, wm, keep);

                foreach (var tile in wm.allTiles)
                {
                    if (tile != null)
                    {
                        tile.ResetTile();
                        tile.RandomizeVisualData();
                    }
                }
                timer.Mark("Reset tiles");

                int mw = nav.mapHorizontalSize, mh = nav.mapVerticalSize;
                // With no tile at the origin, the grid centre stands in for the kept tile's
                // coordinates.
                int kq = keep != null ? keep.q : mw / 2;
                int kr = keep != null ? keep.r : mh / 2;
                var plan = new Plan(mw, mh, kq, kr);
                var gp = Params(g, mw, mh, kq, kr, seed);
                // Plan passes draw from this Rng. Camp rotation draws from UnityEngine.Random,
                // which was seeded with the same value above.
                var rng = new Rng(seed);

                // Camps are placed before any Gen pass, so the passes after it receive a plan
                // whose CampTile marks are already filled.
                int camps = PlaceCamps(plan, gp, rng, nav);
                timer.Mark("Neutral camps (" + camps + ")");

                Gen.BuildTerrain(plan, gp, rng);
                int cliffTiles = 0, waterTiles = 0, fertileTiles = 0;
                // Plan indices match nav.grid indices.
                for (int i = 0; i < plan.N; i++)
                {
                    var tile = (WorldMapTile)nav.grid[i];
                    // Both flags come from the single kind value K, so a tile is never cliff and
                    // water at once.
                    tile.hasCliff = plan.K[i] == Plan.Cliff;
                    tile.isWater = plan.K[i] == Plan.Water;
                    tile.fertile = plan.Fert[i];
                    if (tile.hasCliff)
                    {
                        cliffTiles++;
                    }
                    if (tile.isWater)
                    {
                        waterTiles++;
                    }
                    if (tile.fertile)
                    {
                        fertileTiles++;
                    }
                }
                timer.Mark("Terrain: " + gp.Style);

                Gen.PlanDeposits(plan, gp, rng);
                int nTrees = 0, nStones = 0, nIrons = 0;
                var pfs = Global.instance.items.resourceDepositPrefabs;
                // Only indices in DepOrder get a deposit. A type with no prefab is skipped and not
                // counted.
                foreach (int ti in plan.DepOrder)
                {
                    var dt = (ResourceDepositType)plan.Dep[ti];
                    var depPrefab = pfs.GetPrefab(dt);
                    if (depPrefab == null)
                    {
                        continue;
                    }
                    var tile = (WorldMapTile)nav.grid[ti];
                    tile.resourceDeposit = depPrefab.CloneAndPlace(tile, false, false);
                    if (dt == ResourceDepositType.Tree)
                    {
                        nTrees++;
                    }
                    else if (dt == ResourceDepositType.Stone)
                    {
                        nStones++;
                    }
                    else
                    {
                        nIrons++;
                    }
                }
                // The resource map is refreshed only after all deposits are placed.
                if (Minimap.instance != null)
                {
                    Minimap.instance.UpdateResourceMap();
                }
                timer.Mark("Resource deposits");

                Gen.PlanGrass(plan, gp, rng);
                int grassCount = 0;
                for (int i = 0; i < plan.N; i++)
                {
                    var tile = (WorldMapTile)nav.grid[i];
                    // Every tile's hasGrass is overwritten, including with false, so leftovers
                    // from ResetTile do not survive.
                    tile.hasGrass = plan.Grass[i];
                    if (plan.Grass[i])
                    {
                        grassCount++;
                    }
                }
                // Grass models read hasGrass, so they are built only after the loop above.
                g.GenerateGrassModels();
                timer.Mark("Grass models");

                g.GenerateDepositModels();
                timer.Mark("Deposit models");
                g.GenerateWaterRidges();
                timer.Mark("Water ridges");

                // UpdateTile runs after deposit, grass and water-ridge models exist and after
                // cliff and water flags are set.
                foreach (var tile in wm.allTiles)
                {
                    if (tile != null)
                    {
                        tile.UpdateTile(false);
                    }
                }
                timer.Mark("Tile + cliff models");

                // Darkness, before the ground texture.
                Gen.PlanDarkness(plan, gp, rng);
                for (int i = 0; i < plan.N; i++)
                {
                    // A negative darkness means "no value"; the tile keeps whatever
                    // RandomizeVisualData gave it.
                    if (plan.Dark[i] < 0f)
                    {
                        continue;
                    }
                    var tile = (WorldMapTile)nav.grid[i];
                    if (tile.visualData != null)
                    {
                        tile.visualData.darkness = plan.Dark[i];
                    }
                }
                if (g.groundModel != null)
                {
                    g.groundModel.RandomizeGroundOverlay();
                    g.groundModel.UpdateGroundTexture();
                }
                timer.Mark("Ground texture");

                // Cliff models are combined and nav obstacles rebuilt only after UpdateTile has
                // produced the per-tile models.
                g.CombineCliffModels();
                g.UpdateNavObstacles();
                timer.Mark("Combine cliffs + nav obstacles");

                if (Minimap.instance != null)
                {
                    Minimap.instance.UpdateBaseMap();
                    Minimap.instance.mapUpdateTimer = 0.1f;
                }
                timer.Mark("Minimap");

                // Report fields are written only on success; a failed run leaves the previous
                // values.
                Report.LastSeed = seed;
                Report.LastW = mw;
                Report.LastH = mh;
                Report.LastStyle = gp.Style.ToString();
                Report.LastTotalMs = timer.Total;
                // The heap delta is shown in MB with an explicit sign; for example, 3,670,016
                // bytes gives +3.5.
                string summary = string.Format(
                    "[MapGen] Map {0} x {1} (stock {2} x {3}), seed {4}, style {5}: cliffs {6}, water {7} (river {8}), fertile {9}, grass tiles {10}, trees {11}, stone {12}, iron {13}, camps {14}; passes carved {15}, pockets filled {16}, specks removed {17}/{18}; {19} ms, managed heap {20:+0.0;-0.0} MB",
                    mw, mh, GridResizer.StockW, GridResizer.StockH, seed, gp.Style,
                    cliffTiles, waterTiles, plan.RiverTiles, fertileTiles, grassCount,
                    nTrees, nStones, nIrons, camps,
                    plan.CarvedTiles, plan.FilledTiles, plan.RemovedCliffSpecks, plan.RemovedLakeSpecks,
                    timer.Total, (GC.GetTotalMemory(false) - memStart) / (1024.0 * 1024.0));
                // Inserted at index 0 so the summary precedes any entries added to Report.Gen
                // during this run.
                Report.Gen.Insert(0, summary);
                Log.Info(summary);
                return true;
            }
            catch (Exception ex)
            {
                Log.Ex("MapGen.Run (falling back to the stock generator)", ex);
                // Everything built so far is discarded below, so the stock generator starts from
                // an empty map.
                Report.Gen.Insert(0, "[MapGen] FAILED, the stock generator built this map instead: " + ex.Message);
                // As when the generator is off: the stock generator gets a clear map at stock size.
                try
                {
                    wm.ClearMap();
                    g.ClearCombinedModels();
                    GridResizer.Ensure(GridResizer.StockW, GridResizer.StockH, "mod generator failed - stock size");
                }
                catch (Exception e) { Log.Ex("MapGen.Run fallback", e); }
                // The cleanup has its own try, so a second failure is only logged and false is
                // still returned.
                return false;
            }
            finally
            {
                Busy = false;
                UnityEngine.Random.state = savedState;
            }
        }

        /// <summary>
        /// Cached FieldInfo for the generator's private field. If the lookup fails it stays null
        /// and is retried on the next call.
        /// </summary>
        static FieldInfo _centerTiles;

        // The generator's center tiles: the cells within 5 rings of the kept tile.
        static void SetCenterTiles(WorldMapGenerator g, WorldMapManager wm, WorldMapTile keep)
        {
            try
            {
                if (_centerTiles == null)
                {
                    _centerTiles = AccessTools.Field(typeof(WorldMapGenerator), "centerTiles");
                }
                // When the field is missing or holds something other than a List<WorldMapTile>,
                // the generator's list is left untouched.
                var list = _centerTiles != null ? _centerTiles.GetValue(g) as List<WorldMapTile> : null;
                if (list == null)
                {
                    return;
                }
                list.Clear();
                // With no kept tile, the list stays empty after Clear.
                if (keep != null)
                {
                    list.AddRange(wm.GetTilesAround(keep, 5, true));
                }
            }
            catch (Exception ex)
            {
                // Failure is only logged verbosely; map generation carries on without centre
                // tiles.
                Log.V("centerTiles not set: " + ex.Message);
            }
        }

        /// <summary>
        /// Copies the config values into one GenParams for the Gen passes. Area is the map's size
        /// relative to stock; for example, doubling both sides gives 4.
        /// </summary>
        static GenParams Params(WorldMapGenerator g, int W, int H, int kq, int kr, int seed)
        {
            var p = new GenParams
            {
                Style = C.Style.Value,
                CliffBlobsBase = g.cliffBlobsAmount,
                Area = (float)W * H / (GridResizer.StockW * (float)GridResizer.StockH),
                Cliff = C.CliffAmount.Value,
                Water = C.WaterAmount.Value,
                Fertile = C.FertileAmount.Value,
                Detail = C.NoiseDetail.Value,
                Rivers = C.RiverCount.Value,
                RiverWidth = C.RiverWidth.Value,
                FordSpacing = C.FordSpacing.Value,
                EdgeClear = C.EdgeClearance.Value,
                MinCliff = C.MinCliffCluster.Value,
                MinLake = C.MinLakeSize.Value,
                CarveWidth = C.PathCarveWidth.Value,
                Pockets = C.Pockets.Value,
                GrassChance = C.GrassTileChance.Value,
                DarkDensity = C.DarknessDensity.Value,
                Forest = C.ForestAmount.Value,
                ForestSize = C.ForestSize.Value,
                Stone = C.StoneAmount.Value,
                Iron = C.IronAmount.Value,
                Starter = C.StarterResources.Value,
                ResSpacing = C.ResourceSpacing.Value,
                Camps = C.CampAmount.Value,
                CampSpacing = C.CampSpacing.Value,
                SafeZone = C.SafeZoneRadius.Value,
                TierByDistance = C.TierByDistance.Value,
                Seed = seed
            };
            // Camp picks scale with the legal camp area: the stock rectangle is
            // measured at the recentered offset and compared with the new map.
            int ox = (W - GridResizer.StockW) / 2, oy = (H - GridResizer.StockH) / 2;
            // The kept tile is shifted into a stock-sized rectangle centred on the new map. With a
            // stock width of 100, a new width of 200 and kq 100, ox is 50, so it is measured at q
            // 50.
            int stockLegal = Gen.CampLegalArea(GridResizer.StockW, GridResizer.StockH,
                kq - ox, kr - oy, p.SafeZone);
            int actualLegal = Gen.CampLegalArea(W, H, kq, kr, p.SafeZone);
            // Falls back to the plain area ratio when the stock rectangle has no legal camp cells,
            // avoiding a division by zero.
            p.CampAreaRatio = stockLegal > 0 ? (float)actualLegal / stockLegal : p.Area;
            return p;
        }

        static int PlaceCamps(Plan p, GenParams gp, Rng rng, WorldMapNav nav)
        {
            // For example, an area ratio of 2 and a camp amount of 1 give 8, 8 and 6 before
            // rng.Round is applied; the final true is passed as it stands.
            float ratio = gp.CampAreaRatio * gp.Camps;
            Gen.PlanCamps(p, gp, rng, rng.Round(4f * ratio), rng.Round(4f * ratio), rng.Round(3f * ratio), true);
            var camps = new List<NeutralCamp>();
            for (int c = 0; c < p.CampAt.Count; c++)
            {
                // Tier 0 maps to Tier1, tier 1 to Tier2, and any other non-negative tier to Tier3.
                int tier = p.CampTier[c]; // -1: mysterious cave
                var prefab = tier < 0 ? Global.instance.buildings.GetNeutralCamp("MYSTERIOUSCAVE") :
                    Global.instance.buildings.GetRandomNeutralCampOfTier(
                    tier == 0 ? NeutralCampTier.Tier1 : (tier == 1 ? NeutralCampTier.Tier2 : NeutralCampTier.Tier3));
                // A planned camp without a prefab is skipped, so the returned count can be lower
                // than the number planned.
                if (prefab == null)
                {
                    continue;
                }
                var tile = (WorldMapTile)nav.grid[p.CampAt[c]];
                var camp = UnityEngine.Object.Instantiate(prefab, tile.position, Quaternion.identity);
                var cp = tile.position;
                var axes = new List<int>();
                // One of two quarter-turn indices is picked from the signs of x and z. For
                // example, x -4 and z 6 give {1, 2}, so the camp is rotated 90 or 180 degrees
                // about Y.
                axes.Add(cp.x > 0f ? 3 : 1);
                axes.Add(cp.z > 0f ? 2 : 0);
                int ri = axes[UnityEngine.Random.Range(0, axes.Count)];
                camp.transform.Rotate(new Vector3(0f, 1f, 0f), 90 * ri);
                // Init runs after positioning and rotation, once per instantiated camp.
                camp.Init();
                camps.Add(camp);
            }
            if (TownManager.instance != null)
            {
                // Neutral zone tiles are updated once, after every camp exists.
                TownManager.instance.UpdateNeutralZoneTiles();
            }
            // Mark the tiles the camps occupy.
            Array.Clear(p.CampTile, 0, p.N);
            foreach (var camp in camps)
            {
                if (camp != null && camp.occupyingTiles != null)
                {
                    foreach (var tile in camp.occupyingTiles)
                    {
                        // The bounds check keeps tiles with an index outside the plan from writing
                        // past CampTile.
                        if (tile != null && tile.idx >= 0 && tile.idx < p.N)
                        {
                            p.CampTile[tile.idx] = true;
                        }
                    }
                }
            }
            // The count of camps actually instantiated, not the number planned.
            return camps.Count;
        }

        // Battle Tester: resizes the grid to the multiplied size when enabled,
        // otherwise back to the stock size.
        public static void BattleTester(WorldMapGenerator g)
        {
            var wm = WorldMapManager.instance;
            var nav = wm != null ? wm.mapNav : null;
            // When capture fails, the grid and map are left as they are.
            if (!GridResizer.Capture(nav))
            {
                return;
            }
            int w = GridResizer.StockW, h = GridResizer.StockH;
            // Both settings must be on; otherwise the battle tester gets the stock size.
            if (C.Enabled.Value && C.ApplyToBattleTester.Value)
            {
                GridResizer.TargetSize(C.SizeMultiplier(), out w, out h);
            }
            wm.ClearMap();
            g.ClearCombinedModels();
            GridResizer.Ensure(w, h, "battle tester");
        }

        // Before MapSaveData.LoadMap: grows the grid to fit the largest coordinate in the file.
        public static void BeforeLoad(MapSaveData data)
        {
            var wm = WorldMapManager.instance;
            var nav = wm != null ? wm.mapNav : null;
            if (data == null || data.tileDataList == null || !GridResizer.Capture(nav))
            {
                return;
            }
            // -1 means "no coordinate seen yet"; entries that are null or have a null coord do not
            // change it.
            int maxQ = -1, maxR = -1;
            foreach (var t in data.tileDataList)
            {
                if (t == null || t.coord == null)
                {
                    continue;
                }
                if (t.coord.q > maxQ)
                {
                    maxQ = t.coord.q;
                }
                if (t.coord.r > maxR)
                {
                    maxR = t.coord.r;
                }
            }
            // A file with no usable coordinates leaves the grid unchanged.
            if (maxQ < 0 || maxR < 0)
            {
                return;
            }
            // The grid is never smaller than stock; for example, a largest q of 239 gives a width
            // of 240, or the stock width if that is larger.
            int w = Mathf.Max(GridResizer.StockW, maxQ + 1);
            int h = Mathf.Max(GridResizer.StockH, maxR + 1);
            wm.ClearMap();
            GridResizer.Ensure(w, h, "save load (" + (maxQ + 1) + " x " + (maxR + 1) + " in file)");
        }
    }
}
