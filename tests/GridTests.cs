/*
 * Drives GridResizer on the shared World and checks the grid after each resize: the first test
 * checks indexing, placement and the identity of the tiles present before any resize, and the
 * second checks that lookups answer the same with FastTileLookups on and off. Both change state
 * that outlives the test, the grid size and a config value, and put it back in finally blocks so
 * later tests start from the size and setting they found.
 */
using System.Collections.Generic;
using System.Linq;
using UngodlyReignfallMapGen;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class GridTests
    {
        [Fact]
        public void StockTilesKeepIdentityAndPlaceAcrossResizes()
        {
            World.Up();
            WorldMapNav nav = WorldMapManager.instance.mapNav;
            int w0 = nav.mapHorizontalSize, h0 = nav.mapVerticalSize;
            try
            {
                // The tiles and positions captured after Ensure(0, 0) are the reference for every
                // later size, and the loop ends by returning to StockW by StockH.
                GridResizer.Ensure(0, 0, "test: stock");
                int sw = GridResizer.StockW, sh = GridResizer.StockH;
                var stock = nav.grid.Cast<WorldMapTile>().ToArray();
                var pos = stock.Select(t => t.position).ToArray();
                float ns = nav.nodeSize;
                foreach (int s in new[] { 120, 160, sw })
                {
                    GridResizer.Ensure(s, s, "test");
                    Assert.Equal(s, nav.mapHorizontalSize);
                    Assert.Equal(s * s, nav.grid.Length);
                    Assert.Equal(s * s, WorldMapManager.instance.allTiles.Count);
                    // The reference block is shifted by off on both axes: if s is 40 more than sw,
                    // off is 20 and tile k lands at q = k % sw + 20; for an odd difference such as
                    // 41, division truncates to 20, leaving 20 new columns before the block and 21
                    // after.
                    int off = (s - sw) / 2;
                    for (int i = 0; i < nav.grid.Length; i++)
                    {
                        var t = (WorldMapTile)nav.grid[i];
                        // Tiles are row-major, so idx must equal r * s + q for every tile, new or
                        // old.
                        Assert.True(t.idx == i && t.q == i % s && t.r == i / s, "idx " + i + " at " + s);
                        // Every tile, new or stock, sits on the stock lattice around tile (0,0).
                        Vector3 p = t.position;
                        // Positions are checked to three decimal places, one nodeSize step per
                        // column or row away from the first reference tile.
                        Assert.Equal(pos[0].x + ns * (t.q - off), p.x, 3);
                        Assert.Equal(pos[0].z + ns * (t.r - off), p.z, 3);
                    }
                    for (int k = 0; k < stock.Length; k++)
                    {
                        int q = k % sw + off, r = k / sw + off;
                        // Same checks reference identity, so a copied tile with equal fields would
                        // fail here.
                        Assert.Same(stock[k], nav.grid[r * s + q]);
                        // A resize must move a reference tile only in the grid, never in the
                        // world.
                        Assert.Equal(pos[k], stock[k].position);
                    }
                }
                // Back at stock size the stock tiles are at their original coordinates.
                for (int k = 0; k < stock.Length; k++)
                    Assert.True(stock[k].q == k % sw && stock[k].r == k / sw && stock[k].idx == k);
            }
            finally
            {
                GridResizer.Ensure(w0, h0, "test: restore");
            }
        }

        [Fact]
        public void FastLookupsAnswerAsTheGamesOwnSearchOnAnEnlargedGrid()
        {
            World.Up();
            WorldMapManager wm = WorldMapManager.instance;
            WorldMapNav nav = wm.mapNav;
            int w0 = nav.mapHorizontalSize, h0 = nav.mapVerticalSize;
            // The config value is saved so the finally block can put back whatever the suite had.
            bool fast = C.FastTileLookups.Value;
            try
            {
                GridResizer.Ensure(120, 120, "test: lookups");
                // The comparison only means something if FastGrid accepts this 120 by 120 grid.
                Assert.True(FastGrid.Regular(nav));
                C.FastTileLookups.Value = true;
                List<object> a = Answers(wm, nav);
                C.FastTileLookups.Value = false;
                List<object> b = Answers(wm, nav);
                Assert.Equal(b.Count, a.Count);
                for (int i = 0; i < a.Count; i++)
                {
                    // Lists must match element by element and in the same order.
                    if (a[i] is List<WorldMapTile> la) Assert.Equal((List<WorldMapTile>)b[i], la);
                    else Assert.Equal(b[i], a[i]);
                }
            }
            finally
            {
                C.FastTileLookups.Value = fast;
                GridResizer.Ensure(w0, h0, "test: restore");
            }
        }

        /// <summary>
        /// Collects the answers to a fixed battery of queries, in a fixed order, so two calls can
        /// be compared position by position.
        /// </summary>
        static List<object> Answers(WorldMapManager wm, WorldMapNav nav)
        {
            int w = nav.mapHorizontalSize, h = nav.mapVerticalSize;
            var res = new List<object>();
            // Edge and off-grid coordinates are mixed in: at w = 120 the set is -1, 0, 1, 20, 60,
            // 118, 119, 120 and 500, giving 81 pairs.
            int[] cs = { -1, 0, 1, 20, w / 2, w - 2, w - 1, w, 500 };
            foreach (int q in cs)
                foreach (int r in cs)
                {
                    res.Add(nav.NodeIdx(q, r));
                    res.Add(new TileCoord(q, r).GetTile());
                    // Lookups by coordinate are asked even for off-grid pairs, but neighbour and
                    // area queries need a real tile, so those pairs stop here.
                    if (q < 0 || r < 0 || q >= w || r >= h || q == 500) continue;
                    var t = (WorldMapTile)nav.grid[r * w + q];
                    foreach (TileDirection d in new[] { TileDirection.North, TileDirection.East, TileDirection.South, TileDirection.West, TileDirection.None })
                        res.Add(t.GetTileInDirection(d));
                    if (q != 20 && r != 20) continue;   // the scans are slow: a cross of tiles only
                    res.Add(wm.GetTilesAroundSimple(t, 2, true));
                    res.Add(wm.GetTilesAroundSimple(t, 1, false));
                }
            // A null centre and a radius of zero are included as edge cases of the area scan.
            res.Add(wm.GetTilesAroundSimple(null, 2, true));
            res.Add(wm.GetTilesAroundSimple((WorldMapTile)nav.grid[0], 0, true));
            return res;
        }
    }
}
