/*
 * Runs MinHeap through two rounds of 1000 random pushes: each pop must come out no lower than the
 * one before and carry the priority its key was pushed with, every key must come out exactly once,
 * and Clear must leave the heap empty for the next round.
 */
using System.Collections.Generic;
using System.Linq;
using UngodlyReignfallMapGen;
using Xunit;

namespace Tests
{
    public class MinHeapTests
    {
        [Fact]
        public void PopsInPriorityOrderWithDuplicatesPastInitialCapacity()
        {
            var h = new MinHeap();
            var rng = new Rng(11);
            for (int round = 0; round < 2; round++)
            {
                // 1000 entries outgrow the 256 slots; 40 distinct priorities force duplicates.
                var pri = new Dictionary<int, float>();
                for (int k = 0; k < 1000; k++)
                {
                    // The integer draw from 0 to 39 is stored as a float, so many keys share a
                    // priority.
                    pri[k] = rng.Range(0, 40);
                    h.Push(k, pri[k]);
                }
                var seen = new HashSet<int>();
                float last = float.MinValue;
                while (h.Count > 0)
                {
                    int k = h.Pop(out float p);
                    // Equal priorities may come out in any order, hence greater-or-equal.
                    Assert.True(p >= last);
                    Assert.Equal(pri[k], p);
                    Assert.True(seen.Add(k));
                    last = p;
                }
                Assert.Equal(1000, seen.Count);
                // Clear is tested on a heap that is not empty.
                h.Push(5, 1f);
                h.Clear();
                Assert.Equal(0, h.Count);
            }
        }
    }
}
