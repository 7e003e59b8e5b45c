/*
 * Keeps one array entry per tile of a W by H grid, indexed flat as i = r * W + q. The constructor
 * clamps the keep into the map, flags the outer ring as Border and every tile within Chebyshev
 * distance 5 of the keep as Center, and starts Dark and Dep at -1. Square and N4 clear the
 * caller's list before filling it, so one list can be reused.
 */
using System;
using System.Collections.Generic;

namespace UngodlyReignfallMapGen
{
    /// <summary>
    /// The decided terrain for one run.
    /// </summary>
    public sealed class Plan
    {
        public const byte Open = 0, Cliff = 1, Water = 2;

        public readonly int W, H, N;
        // The player's tile, clamped into the map; Keep is that tile in flat-index form.
        public readonly int KeepQ, KeepR, Keep;
        public readonly byte[] K;            // Open / Cliff / Water
        public readonly bool[] Fert;
        public readonly bool[] Grass;
        public readonly bool[] Border, Center, CampTile;
        public readonly float[] Dark;         // -1 = none
        public readonly sbyte[] Dep;          // -1 = unset
        public readonly List<int> DepOrder = new List<int>();
        public readonly List<int> CampAt = new List<int>();
        public readonly List<int> CampTier = new List<int>();

        /// <summary>
        /// Public counters that this class never sets.
        /// </summary>
        public int CarvedTiles, FilledTiles, RemovedCliffSpecks, RemovedLakeSpecks, RiverTiles, Regions;

        public Plan(int w, int h, int keepQ, int keepR)
        {
            W = w; H = h; N = w * h;
            // With w = 40, keepQ = -3 becomes 0 and keepQ = 55 becomes 39.
            KeepQ = Math.Max(0, Math.Min(w - 1, keepQ));
            KeepR = Math.Max(0, Math.Min(h - 1, keepR));
            Keep = KeepR * W + KeepQ;
            K = new byte[N]; Fert = new bool[N]; Grass = new bool[N];
            Border = new bool[N]; Center = new bool[N]; CampTile = new bool[N];
            Dark = new float[N]; Dep = new sbyte[N];
            for (int i = 0; i < N; i++)
            {
                int q = i % W, r = i / W;
                Border[i] = q == 0 || r == 0 || q == W - 1 || r == H - 1;
                Center[i] = Math.Max(Math.Abs(q - KeepQ), Math.Abs(r - KeepR)) <= 5;
                Dark[i] = -1f; Dep[i] = -1;
            }
        }

        public int Q(int i) { return i % W; }
        public int R(int i) { return i / W; }
        public bool In(int q, int r) { return q >= 0 && r >= 0 && q < W && r < H; }
        public int Cheb(int a, int b)
        {
            // With W = 10, tiles 12 (q 2, r 1) and 35 (q 5, r 3) give max(3, 2) = 3.
            return Math.Max(Math.Abs(a % W - b % W), Math.Abs(a / W - b / W));
        }
        public bool Protected(int i) { return Center[i] || Border[i] || CampTile[i]; }
        // True when the tile lies within e tiles of the map's edge.
        public bool InBand(int i, int e)
        {
            int q = i % W, r = i / W;
            // e = 1 selects the same tiles as Border, and e = 0 selects none.
            return q < e || r < e || q >= W - e || r >= H - e;
        }

        /// <summary>
        /// Collects the square of radius rad around i, clipped at the map edges and filled column
        /// by column. self decides whether i itself is included.
        /// </summary>
        public void Square(int i, int rad, bool self, List<int> o)
        {
            o.Clear();
            int iq = i % W, ir = i / W;
            int q0 = Math.Max(0, iq - rad), q1 = Math.Min(W - 1, iq + rad);
            int r0 = Math.Max(0, ir - rad), r1 = Math.Min(H - 1, ir + rad);
            for (int q = q0; q <= q1; q++)
            for (int r = r0; r <= r1; r++)
            {
                int j = r * W + q;
                if (self || j != i) o.Add(j);
            }
        }

        /// <summary>
        /// Adds the in-map side neighbours in the order east, south, west, north. The column checks
        /// stop east and west from wrapping onto the next row.
        /// </summary>
        public void N4(int i, List<int> o)
        {
            o.Clear();
            int q = i % W, r = i / W;
            if (q + 1 < W) o.Add(i + 1);
            if (r + 1 < H) o.Add(i + W);
            if (q - 1 >= 0) o.Add(i - 1);
            if (r - 1 >= 0) o.Add(i - W);
        }
    }
}
