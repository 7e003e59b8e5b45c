/*
 * Stores key and priority pairs in two parallel arrays laid out as an implicit binary tree, where
 * the children of slot i are at 2i+1 and 2i+2. Push sifts a hole up from the end, and Pop sifts
 * the last element down from the root.
 */
using System;

namespace UngodlyReignfallMapGen
{
    /// <summary>
    /// Binary min-heap keyed on float priority, paired with an int payload. Clear keeps capacity,
    /// so a reused heap does not reallocate.
    /// </summary>
    internal sealed class MinHeap
    {
        private int[] _k = new int[256];
        private float[] _p = new float[256];
        private int _n;

        public int Count { get { return _n; } }

        public void Clear() { _n = 0; }

        public void Push(int key, float pri)
        {
            // Both arrays grow together, for example from 256 to 512, so they always keep the same
            // length.
            if (_n == _k.Length) { Array.Resize(ref _k, _n * 2); Array.Resize(ref _p, _n * 2); }
            int i = _n++;
            while (i > 0)
            {
                int p = (i - 1) >> 1;
                // The sift stops at the first parent that is not larger, so the new entry never
                // climbs past an equal priority.
                if (_p[p] <= pri) break;
                _k[i] = _k[p]; _p[i] = _p[p]; i = p;
            }
            _k[i] = key; _p[i] = pri;
        }

        /// <summary>
        /// Requires Count &gt; 0, because nothing here checks for an empty heap.
        /// </summary>
        public int Pop(out float pri)
        {
            int top = _k[0];
            pri = _p[0];
            int lk = _k[--_n];
            float lp = _p[_n];
            int i = 0;
            while (true)
            {
                int l = (i << 1) + 1;
                if (l >= _n) break;
                int s = l;
                if (l + 1 < _n && _p[l + 1] < _p[l]) s = l + 1;
                if (_p[s] >= lp) break;
                _k[i] = _k[s]; _p[i] = _p[s]; i = s;
            }
            // When the pop empties the heap, there is no last element to put back.
            if (_n > 0) { _k[i] = lk; _p[i] = lp; }
            return top;
        }
    }
}
