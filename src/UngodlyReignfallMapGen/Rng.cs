using System;

namespace UngodlyReignfallMapGen
{
    /// <summary>
    /// Deterministic PRNG: a xoshiro128** stream whose state is filled from the seed through a
    /// mixing step, so the same seed always gives the same sequence.
    /// </summary>
    public sealed class Rng
    {
        private uint _a, _b, _c, _d;

        public Rng(int seed)
        {
            uint s = (uint)seed;
            _a = Mix(ref s); _b = Mix(ref s); _c = Mix(ref s); _d = Mix(ref s);
            // An all-zero xoshiro state would only ever produce zeros, so one word is forced
            // non-zero.
            if ((_a | _b | _c | _d) == 0u) _a = 0x9E3779B9u;
        }

        private static uint Mix(ref uint s)
        {
            // The running value is stepped before each mix, so the four state words come from
            // different inputs even for seed 0.
            s += 0x9E3779B9u;
            uint z = s;
            z = (z ^ (z >> 16)) * 0x85EBCA6Bu;
            z = (z ^ (z >> 13)) * 0xC2B2AE35u;
            return z ^ (z >> 16);
        }

        private static uint Rotl(uint x, int k) { return (x << k) | (x >> (32 - k)); }

        public uint NextU()
        {
            uint result = Rotl(_b * 5u, 7) * 9u;
            uint t = _b << 9;
            _c ^= _a; _d ^= _b; _b ^= _c; _a ^= _d; _c ^= t; _d = Rotl(_d, 11);
            return result;
        }

        // Half-open range by multiply-shift.
        public int Range(int min, int maxExclusive)
        {
            if (maxExclusive <= min) return min;
            // The top 32 bits of draw * span fall in 0..span-1. With span 10, draw 0x80000000
            // gives 5. An empty or inverted range returns min and uses no draw.
            return min + (int)(((ulong)NextU() * (uint)(maxExclusive - min)) >> 32);
        }

        /// <summary>
        /// The top 24 bits give a value in [0, 1); the largest is 16777215/16777216.
        /// </summary>
        public float Value() { return (NextU() >> 8) * (1.0f / 16777216.0f); }

        public float Range(float min, float max) { return min + (max - min) * Value(); }

        public bool Percent(float pct) { return Value() * 100f < pct; }

        public int Fork() { return (int)NextU(); }

        // Counts up while below a fresh draw taken on every step.
        public int StockLoop(int a, int bExclusive)
        {
            // Uses one draw per step plus one for the final test, so later output depends on how
            // many steps ran.
            int i = 0; while (i < Range(a, bExclusive)) { i++; }
            return i;
        }

        // Rounds up with a probability equal to the fractional part.
        public int Round(float x)
        {
            if (x <= 0f) return 0;
            int f = (int)Math.Floor(x);
            // 2.3 gives 3 with a 30% chance, otherwise 2. Any x above 0 uses a draw, whole numbers
            // included.
            return f + (Value() < x - f ? 1 : 0);
        }
    }
}
