/*
 * Pins down Rng's contract: a seed fixes the stream, Range and Round stay in bounds, and each call
 * uses a known number of draws, which is checked by keeping a twin with the same seed in step
 * through NextU.
 */
using UngodlyReignfallMapGen;
using Xunit;

namespace Tests
{
    public class RngTests
    {
        [Fact]
        public void SameSeedGivesSameStream()
        {
            Rng a = new Rng(42), b = new Rng(42), c = new Rng(43), z = new Rng(0);
            bool differs = false, zeroOnly = true;
            for (int i = 0; i < 100; i++)
            {
                uint x = a.NextU();
                Assert.Equal(x, b.NextU());
                if (x != c.NextU()) differs = true;
                // Seed 0 must still produce nonzero output.
                if (z.NextU() != 0u) zeroOnly = false;
            }
            Assert.True(differs);
            Assert.False(zeroOnly);
        }

        [Fact]
        public void RangeStaysInBoundsAndEmptyRangeUsesNoDraw()
        {
            Rng r = new Rng(7), twin = new Rng(7);
            bool lo = false, hi = false;
            for (int i = 0; i < 2000; i++)
            {
                // The integer upper bound is exclusive, so Range(-3, 4) gives -3 to 3, and both
                // ends must turn up.
                int v = r.Range(-3, 4);
                Assert.InRange(v, -3, 3);
                lo |= v == -3; hi |= v == 3;
                // The float range is checked as inclusive at both ends.
                float f = r.Range(2f, 5f);
                Assert.True(f >= 2f && f <= 5f);
                // Two NextU calls per pass on the twin, matching the two Range calls, so each
                // Range call must use exactly one draw.
                twin.NextU(); twin.NextU();
            }
            Assert.True(lo && hi);
            // Empty and inverted ranges return min and leave the stream where it was.
            Assert.Equal(5, r.Range(5, 5));
            Assert.Equal(9, r.Range(9, 2));
            Assert.Equal(twin.NextU(), r.NextU());
        }

        [Fact]
        public void RoundDrawsForWholeNumbersAndRoundsUpByFraction()
        {
            Rng r = new Rng(3), twin = new Rng(3);
            // Zero and negative inputs give 0 without a draw: after these two calls and Round(3f),
            // the twin needs only one NextU to catch up.
            Assert.Equal(0, r.Round(0f));
            Assert.Equal(0, r.Round(-2.5f));
            // Whole numbers come back unchanged but still use a draw.
            Assert.Equal(3, r.Round(3f));
            twin.NextU();
            Assert.Equal(twin.NextU(), r.NextU());
            int ups = 0;
            for (int i = 0; i < 20000; i++)
            {
                int v = r.Round(2.3f);
                Assert.InRange(v, 2, 3);
                ups += v - 2;
            }
            // The fractional part 0.3 sets the chance of rounding up, so about 6000 of 20000 calls
            // should give 3; the band allows 5600 to 6400.
            Assert.InRange(ups / 20000.0, 0.28, 0.32);
        }
    }
}
