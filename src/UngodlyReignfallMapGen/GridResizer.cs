using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace UngodlyReignfallMapGen
{
    // Grows the world-map tile grid around the stock tiles: the stock tiles keep
    // their positions and are re-indexed into the larger grid, new tiles fill the
    // margin, and the manager's tile list, borders, bounds and overlay are rebuilt.
    internal static class GridResizer
    {
        /// <summary>
        /// Caps each side of the grid, and Ensure clamps targets to it, so a grid never holds more
        /// than 512 x 512 tiles.
        /// </summary>
        public const int MaxSide = 512;

        public static bool StockKnown;
        public static int StockW, StockH;
        // Version increments on every rebuild.
        public static int Version;

        public static float NodeSize;
        public static float HalfX0, HalfZ0;            // native outer boundary, world units
        public static Vector3 Center;                  // map centre, constant across resizes

        /// <summary>
        /// Every stock tile keeps its object identity across all resizes, and Rebuild never retires
        /// one.
        /// </summary>
        static WorldMapTile[] _stock;                  // the ORIGINAL tiles, in original order
        /// <summary>
        /// The stock q and r of each tile. Rebuild overwrites the tiles' own q, r and idx, so
        /// repeated resizes re-index from these copies instead.
        /// </summary>
        static int[] _sq, _sr;
        static MethodInfo _updateBounds, _initOverlay;
        static FieldInfo _overlayTex;

        public static bool Capture(WorldMapNav nav)
        {
            // Measured only once. A later call returns true even if the live grid has since grown.
            if (StockKnown) return true;
            if (nav == null || nav.grid == null || nav.grid.Length == 0) return false;
            int w = nav.mapHorizontalSize, h = nav.mapVerticalSize;
            // Resizing relies on a flat row-major layout. Any other layout leaves the map to the
            // game.
            if (w <= 0 || h <= 0 || nav.grid.Length != w * h)
            {
                Report.StatusLine("[MapGen] Grid NOT resizable: grid length " + nav.grid.Length
                    + " != " + w + " x " + h + ". Stock generator stays in charge.");
                return false;
            }
            var tiles = new WorldMapTile[w * h];
            var sq = new int[w * h]; var sr = new int[w * h];
            for (int i = 0; i < tiles.Length; i++)
            {
                var t = nav.grid[i] as WorldMapTile;
                if (t == null || t.idx != i || t.q != i % w || t.r != i / w)
                {
                    Report.StatusLine("[MapGen] Grid NOT resizable: tile " + i
                        + " is not at idx = r*W+q. Stock generator stays in charge.");
                    return false;
                }
                tiles[i] = t; sq[i] = t.q; sr[i] = t.r;
            }
            _stock = tiles; _sq = sq; _sr = sr;
            StockW = w; StockH = h;
            NodeSize = nav.nodeSize;
            Vector3 p0 = tiles[0].position;                               // tile (0,0), the lower left
            Vector3 p1 = tiles[tiles.Length - 1].position;                // last tile, the upper right
            Center = (p0 + p1) * 0.5f;
            // The distance between the corner tile centres plus one node gives the full extent.
            // For example, 10 tiles with nodeSize 2 give (18 + 2) / 2 = 10.
            HalfX0 = (Mathf.Abs(p1.x - p0.x) + NodeSize) * 0.5f;
            HalfZ0 = (Mathf.Abs(p1.z - p0.z) + NodeSize) * 0.5f;
            _updateBounds = AccessTools.Method(typeof(WorldMapManager), "UpdateMapBounds");
            _initOverlay  = AccessTools.Method(typeof(TerritoryTileOverlay), "InitTexture");
            _overlayTex   = AccessTools.Field(typeof(TerritoryTileOverlay), "overlayTexture");
            StockKnown = true;
            Report.StatusLine("[MapGen] Stock map MEASURED: " + w + " x " + h
                + " tiles, nodeSize " + NodeSize + ", centre " + Center.ToString("F2")
                + ", world half-size " + HalfX0.ToString("F1") + " x " + HalfZ0.ToString("F1")
                + "; every tile at idx = r*W+q.");
            return true;
        }

        // Target size from a multiplier on the stock size.
        public static void TargetSize(float mult, out int w, out int h)
        {
            w = Gen.ParitySide(StockW, mult, MaxSide);
            h = Gen.ParitySide(StockH, mult, MaxSide);
        }

        // Ensure the live grid matches (w,h), then (re)apply the environment.
        // Returns true if a rebuild actually happened.
        public static bool Ensure(int w, int h, string reason)
        {
            var mgr = WorldMapManager.instance;
            var nav = mgr != null ? mgr.mapNav : null;
            if (!Capture(nav)) return false;                              // hard-off: the game owns the map
            // A target below the stock size is raised to it, because the stock tiles must always
            // fit.
            w = Mathf.Clamp(w, StockW, MaxSide);
            h = Mathf.Clamp(h, StockH, MaxSide);
            // Keep the stock parity so the stock tiles sit symmetrically in the new grid.
            if ((w - StockW) % 2 != 0) w = (w + 1 <= MaxSide) ? w + 1 : w - 1;
            if ((h - StockH) % 2 != 0) h = (h + 1 <= MaxSide) ? h + 1 : h - 1;
            bool changed = nav.mapHorizontalSize != w || nav.mapVerticalSize != h;
            if (changed) Rebuild(mgr, nav, w, h, reason);
            // The environment is applied even when the size is unchanged.
            Env.Apply(reason);
            return changed;
        }

        static void Rebuild(WorldMapManager wm, WorldMapNav nav, int w, int h, string reason)
        {
            var sw = Stopwatch.StartNew();
            int sW = StockW, sH = StockH;
            int offX = (w - sW) / 2, offY = (h - sH) / 2;

            // 1) Retire the tiles that are not stock tiles.
            int oldW = nav.mapHorizontalSize, oldH = nav.mapVerticalSize;
            // Tiles created by an earlier rebuild are retired here and made fresh below. The stock
            // tiles are only moved.
            var keep = new HashSet<WorldMapTile>(_stock);
            int destroyed = 0;
            if (nav.grid != null)
                foreach (var n in nav.grid)
                {
                    var t = n as WorldMapTile;
                    if (t == null || keep.Contains(t)) continue;
                    Retire(t);
                    destroyed++;
                }

            // 2) The NEW flat array, stock tiles shifted by the margin.
            var grid = new MapNavKit.MapNavNode[w * h];
            for (int i = 0; i < _stock.Length; i++)
            {
                var t = _stock[i];
                int q = _sq[i] + offX, r = _sr[i] + offY;
                int idx = r * w + q;
                t.q = q; t.r = r; t.idx = idx;
                grid[idx] = t;
            }
            Vector3 lp0 = _stock[0].localPosition;                         // local position of stock tile (0,0)
            int made = 0;
            var created = new List<WorldMapTile>();
            for (int i = 0; i < grid.Length; i++)
            {
                if (grid[i] != null) continue;
                int q = i % w, r = i / w;
                // A new tile takes its height data and parent from the nearest stock tile, which
                // is the edge tile clamped into the stock range.
                int srcQ = Mathf.Clamp(q - offX, 0, sW - 1), srcR = Mathf.Clamp(r - offY, 0, sH - 1);
                var src = _stock[srcR * sW + srcQ];
                // The offsets are negative in the left and lower margins. For example, with offX 6
                // and q 0, the x position is lp0.x - 6 * NodeSize.
                float dq = q - offX, dr = r - offY;
                Vector3 lp = new Vector3(lp0.x + NodeSize * dq, src.localPosition.y, lp0.z + NodeSize * dr);
                var t = ScriptableObject.CreateInstance<WorldMapTile>();
                t.name = "UngodlyTile_" + q + "_" + r;
                t.idx = i; t.q = q; t.r = r;
                t.h = src.h;
                t.parent = src.parent;
                t.localPosition = lp;
                if (t.cliffData == null) t.cliffData = new TileCliffData();
                if (t.visualData == null) t.visualData = new TileVisualData();
                grid[i] = t;
                created.Add(t);
                made++;
            }
            nav.mapHorizontalSize = w;
            nav.mapVerticalSize = h;
            nav.grid = grid;
            // Drops the cached regularity result, so the next check runs on the new array.
            FastGrid.Invalidate();

            // 3) The manager's own collection.
            wm.allTiles.Clear();
            // Every slot is filled by this point, so no null reaches allTiles.
            for (int i = 0; i < grid.Length; i++) wm.allTiles.Add((WorldMapTile)grid[i]);
            // Stock tiles that were on the old edge are now interior. Their border flags must be
            // cleared before the borders are recomputed.
            foreach (var t in wm.allTiles) t.isBorderTile = false;
            wm.UpdateBorderTiles();

            // 4) The world bounds.
            if (_updateBounds != null) _updateBounds.Invoke(wm, null);

            // 5) Initialise the new tiles unless highlights are created lazily.
            if (!C.LazyTileHighlights.Value)
                foreach (var t in created) t.Init();
            if (WorldMapGenerator.instance != null) WorldMapGenerator.instance.PopulateAllTiles();

            // 6) The territory overlay, sized to the new grid.
            ReinitOverlay(wm);

            // Raised only after the grid, borders, bounds and overlay are all consistent.
            Version++;
            Report.StatusLine("[MapGen] Grid " + oldW + " x " + oldH + " -> " + w + " x " + h
                + " (" + reason + "): stock tiles offset by (" + offX + "," + offY + "), " + made
                + " tiles created, " + destroyed + " retired, " + sw.ElapsedMilliseconds + " ms.");
        }

        // Resets the tile and destroys everything hanging off it, removing it from
        // the entity manager's lists first.
        static void Retire(WorldMapTile t)
        {
            // A failing reset is logged, and the rest of the teardown still runs.
            try { t.ResetTile(); } catch (Exception e) { Log.V("ResetTile on retired tile: " + e.Message); }
            if (t.highlight != null) UnityEngine.Object.Destroy(t.highlight.gameObject);
            if (t.resourceDeposit != null)
            {
                // The deposit is removed from the manager's list before its object is destroyed,
                // so the list holds no destroyed entries.
                if (EntityManager.instance != null) EntityManager.instance.allResourceDeposits.Remove(t.resourceDeposit);
                UnityEngine.Object.Destroy(t.resourceDeposit.gameObject);
            }
            if (t.cliffModel != null) UnityEngine.Object.Destroy(t.cliffModel);
            if (t.roadObject != null) UnityEngine.Object.Destroy(t.roadObject);
            if (t.rubbleModel != null) UnityEngine.Object.Destroy(t.rubbleModel);
            if (EntityManager.instance != null && EntityManager.instance.roadTiles != null)
                EntityManager.instance.roadTiles.Remove(t);
            UnityEngine.Object.Destroy(t);
        }

        // Re-creates the overlay texture for the current grid size; the old
        // texture is destroyed only after its replacement exists.
        static void ReinitOverlay(WorldMapManager wm)
        {
            var to = wm.territoryOverlay;
            if (to == null || _initOverlay == null || _overlayTex == null) return;
            var old = _overlayTex.GetValue(to) as Texture2D;
            _initOverlay.Invoke(to, null);
            var fresh = _overlayTex.GetValue(to) as Texture2D;
            // The casts to object force a plain reference comparison instead of Unity's overloaded
            // equality. The old texture is destroyed only if InitTexture replaced it.
            if (old != null && (object)old != (object)fresh) UnityEngine.Object.Destroy(old);
        }

        public static void MakeHighlight(WorldMapTile t)
        {
            var wm = WorldMapManager.instance;
            // Does nothing if the tile already has a highlight or the prefab is unavailable.
            if (t.highlight != null || wm == null || wm.tileHighlightPrefab == null) return;
            t.highlight = UnityEngine.Object.Instantiate<WorldMapTileHighlight>(
                wm.tileHighlightPrefab, t.position, Quaternion.identity);
            t.highlight.tile = t;
            t.highlight.transform.parent = wm.tileObjectHolder;
        }
    }
}
