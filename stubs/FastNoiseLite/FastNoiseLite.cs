// Stand-in for the vendored FastNoiseLite noise class: seeded 2D simplex-style noise, fractals and domain warp.
using System;

namespace UngodlyReignfallMapGen.Vendor
{
    public class FastNoiseLite
    {
        public enum NoiseType { OpenSimplex2 }

        public enum FractalType { FBm, Ridged }

        public enum DomainWarpType { OpenSimplex2 }

        // Skew and unskew factors of the 2D triangular lattice.
        private const float F2 = 0.36602540378f;  // (sqrt(3) - 1) / 2
        private const float G2 = 0.21132486540f;  // (3 - sqrt(3)) / 6
        // Kernel radius squared; each corner's influence falls to zero at this distance.
        private const float R2 = 0.5f;
        // Brings the summed kernels of unit gradients to about -1..1 (measured raw peak ~ 0.01).
        private const float Scale = 99f;

        private const int GradCount = 24;
        private static readonly float[] GradX = new float[GradCount];
        private static readonly float[] GradY = new float[GradCount];

        private readonly int _seed;
        private FractalType _fractalType;
        private int _octaves;
        private float _frequency;
        private float _warpAmp;

        static FastNoiseLite()
        {
            // Unit directions offset half a step from the axes, so no gradient lines up with the grid.
            for (int k = 0; k < GradCount; k++)
            {
                double a = (k + 0.5) * (2.0 * Math.PI / GradCount);
                GradX[k] = (float)Math.Cos(a);
                GradY[k] = (float)Math.Sin(a);
            }
        }

        public FastNoiseLite(int seed)
        {
            _seed = seed;
        }

        public void SetNoiseType(NoiseType noiseType) { }

        public void SetFractalType(FractalType fractalType) { _fractalType = fractalType; }

        public void SetFractalOctaves(int octaves) { _octaves = octaves; }

        public void SetFrequency(float frequency) { _frequency = frequency; }

        public void SetDomainWarpType(DomainWarpType domainWarpType) { }

        public void SetDomainWarpAmp(float domainWarpAmp) { _warpAmp = domainWarpAmp; }

        // Noise at (x, y) scaled by the frequency, shaped by the fractal type; about -1..1.
        public float GetNoise(float x, float y)
        {
            x *= _frequency;
            y *= _frequency;
            return _fractalType == FractalType.FBm ? FBm(x, y) : Ridged(x, y);
        }

        // Moves (x, y) by amp times two independent noise samples taken at the frequency.
        public void DomainWarp(ref float x, ref float y)
        {
            float fx = x * _frequency, fy = y * _frequency;
            // A second seed and a far offset keep the two samples uncorrelated.
            float dx = Single(_seed, fx, fy);
            float dy = Single(_seed ^ 0x5bd1e995, fx + 131.7f, fy - 89.3f);
            x += _warpAmp * dx;
            y += _warpAmp * dy;
        }

        private float FBm(float x, float y)
        {
            float sum = 0f, amp = 1f, total = 0f;
            for (int o = 0; o < _octaves; o++)
            {
                sum += Single(_seed + o, x, y) * amp;
                total += amp;
                x *= 2f;
                y *= 2f;
                amp *= 0.5f;
            }
            return sum / total;
        }

        private float Ridged(float x, float y)
        {
            float sum = 0f, amp = 1f, total = 0f;
            for (int o = 0; o < _octaves; o++)
            {
                sum += (1f - Math.Abs(Single(_seed + o, x, y))) * amp;
                total += amp;
                x *= 2f;
                y *= 2f;
                amp *= 0.5f;
            }
            // 0..1 ridges mapped onto -1..1.
            return sum / total * 2f - 1f;
        }

        // One octave of 2D simplex noise: three lattice corners, each a hashed gradient under a
        // radial kernel.
        private static float Single(int seed, float x, float y)
        {
            float s = (x + y) * F2;
            int i = FastFloor(x + s);
            int j = FastFloor(y + s);
            float t = (i + j) * G2;
            float x0 = x - (i - t);
            float y0 = y - (j - t);

            // The middle corner depends on which triangle of the rhombus the point is in.
            int i1 = x0 > y0 ? 1 : 0;
            int j1 = 1 - i1;

            float x1 = x0 - i1 + G2;
            float y1 = y0 - j1 + G2;
            float x2 = x0 - 1f + 2f * G2;
            float y2 = y0 - 1f + 2f * G2;

            float n = Corner(seed, i, j, x0, y0)
                + Corner(seed, i + i1, j + j1, x1, y1)
                + Corner(seed, i + 1, j + 1, x2, y2);
            n *= Scale;
            return n > 1f ? 1f : (n < -1f ? -1f : n);
        }

        private static float Corner(int seed, int i, int j, float dx, float dy)
        {
            float a = R2 - dx * dx - dy * dy;
            if (a <= 0f) return 0f;
            int g = Grad(seed, i, j);
            a *= a;
            return a * a * (GradX[g] * dx + GradY[g] * dy);
        }

        // Integer hash of a lattice point and the seed, reduced to a gradient index.
        private static int Grad(int seed, int i, int j)
        {
            unchecked
            {
                uint h = (uint)seed * 0x9E3779B1u;
                h ^= (uint)i * 0x85EBCA77u;
                h = (h << 13) | (h >> 19);
                h ^= (uint)j * 0xC2B2AE3Du;
                h *= 0x27D4EB2Fu;
                h ^= h >> 15;
                h *= 0x165667B1u;
                h ^= h >> 13;
                return (int)(h % GradCount);
            }
        }

        private static int FastFloor(float f)
        {
            int k = (int)f;
            return f < k ? k - 1 : k;
        }
    }
}
