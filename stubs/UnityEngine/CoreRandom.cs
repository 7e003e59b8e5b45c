// Stand-in for UnityEngine.Random: a seeded xorshift128 generator with a saveable state.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            internal uint s0, s1, s2, s3;
        }

        static State s_State;

        // A fixed seed at start, so runs repeat.
        static Random() { InitState(0x1234567); }

        public static State state { get { return s_State; } set { s_State = value; } }

        public static void InitState(int seed)
        {
            // Each word is derived from the previous one, so even seed 0 gives a non-zero state.
            uint a = (uint)seed;
            uint b = a * 1812433253u + 1u;
            uint c = b * 1812433253u + 1u;
            uint d = c * 1812433253u + 1u;
            s_State = new State { s0 = a, s1 = b, s2 = c, s3 = d };
        }

        static uint Next()
        {
            uint t = s_State.s0 ^ (s_State.s0 << 11);
            s_State.s0 = s_State.s1;
            s_State.s1 = s_State.s2;
            s_State.s2 = s_State.s3;
            s_State.s3 = s_State.s3 ^ (s_State.s3 >> 19) ^ t ^ (t >> 8);
            return s_State.s3;
        }

        // 0..1 inclusive, as the engine's.
        public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        public static int Range(int min, int max)
        {
            if (min == max) return min;
            // Wide ranges such as int.MinValue..int.MaxValue are done in long.
            if (max > min) return (int)(min + (long)(Next() % (ulong)((long)max - min)));
            return (int)(min - (long)(Next() % (ulong)((long)min - max)));
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }
}
