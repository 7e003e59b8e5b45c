using MapNavKit;

namespace UngodlyReignfallMapGen
{
    // Caches whether the nav grid is laid out as idx = r*W+q; the check is
    // repeated only when the grid array or its size changes.
    internal static class FastGrid
    {
        static MapNavNode[] _g;
        static int _w, _h;
        static bool _reg;
        public static void Invalidate() { _g = null; _reg = false; }
        public static bool Regular(MapNavSquare m)
        {
            var g = m.grid;
            int w = m.mapHorizontalSize, h = m.mapVerticalSize;
            // The cache is keyed on the array reference and the size. Replacing the array alone is
            // enough to force a recheck.
            if (!object.ReferenceEquals(g, _g) || w != _w || h != _h)
            {
                bool ok = g != null && w > 0 && h > 0 && g.Length == w * h;
                for (int i = 0; ok && i < g.Length; i++)
                {
                    var n = g[i];
                    if (object.ReferenceEquals(n, null) || n.idx != i || n.q != i % w || n.r != i / w) ok = false;
                }
                // A failed check is cached too, so an irregular grid is not rescanned on every
                // call.
                _w = w; _h = h; _reg = ok; _g = g;
                return ok;
            }
            return _reg;
        }
    }
}
