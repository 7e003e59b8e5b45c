using System.Collections.Generic;
using UngodlyReignfallMapGen;
using Xunit;

namespace Tests
{
    public class PlanTests
    {
        [Fact]
        public void SquareClipsAtEdgesGoesColumnByColumnAndHonoursSelf()
        {
            var p = new Plan(5, 4, 2, 2);
            var o = new List<int> { 99 };
            // Corner (0,0): clipped to 2 x 2, column q=0 first; the stale entry is cleared.
            p.Square(0, 1, true, o);
            Assert.Equal(new[] { 0, 5, 1, 6 }, o);
            p.Square(0, 1, false, o);
            Assert.Equal(new[] { 5, 1, 6 }, o);
            // Interior (2,1): full 3 x 3, columns q=1,2,3 with rows 0..2 each.
            p.Square(7, 1, true, o);
            Assert.Equal(new[] { 1, 6, 11, 2, 7, 12, 3, 8, 13 }, o);
        }

        [Fact]
        public void N4GoesEastSouthWestNorthWithoutRowWrap()
        {
            var p = new Plan(5, 4, 2, 2);
            var o = new List<int> { 99 };
            p.N4(7, o);
            Assert.Equal(new[] { 8, 12, 6, 2 }, o);
            // (4,1) is the row's last tile: 10 would be the next row's first, so no east.
            p.N4(9, o);
            Assert.Equal(new[] { 14, 8, 4 }, o);
            // (0,1): 4 is the previous row's last tile, so no west.
            p.N4(5, o);
            Assert.Equal(new[] { 6, 10, 0 }, o);
            p.N4(19, o);
            Assert.Equal(new[] { 18, 14 }, o);
        }
    }
}
