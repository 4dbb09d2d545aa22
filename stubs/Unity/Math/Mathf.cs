// Stand-in for UnityEngine core math: Mathf and the static UnityEngine.Random.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = MathF.PI;
        public const float Deg2Rad = PI * 2f / 360f;
        public const float Rad2Deg = 1f / Deg2Rad;
        public static readonly float Epsilon = float.Epsilon;
        public static float Abs(float f) => MathF.Abs(f);
        public static int Abs(int v) => Math.Abs(v);
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(params int[] v) { if (v.Length == 0) return 0; int m = v[0]; for (int i = 1; i < v.Length; i++) if (v[i] > m) m = v[i]; return m; }
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Round(float f) => MathF.Round(f);
        public static bool Approximately(float a, float b) => Abs(b - a) < Max(1E-06f * Max(Abs(a), Abs(b)), Epsilon * 8f);
    }

    // The engine's global generator; seeded from the clock at start, InitState makes it repeatable.
    public static class Random
    {
        static ulong s0, s1;
        static Random() { InitState(Environment.TickCount); }
        static ulong Mix(ref ulong z) { ulong r = z += 0x9E3779B97F4A7C15UL; r = (r ^ (r >> 30)) * 0xBF58476D1CE4E5B9UL; r = (r ^ (r >> 27)) * 0x94D049BB133111EBUL; return r ^ (r >> 31); }
        static uint NextUInt()
        {
            ulong a = s0, b = s1, r = a + b;
            b ^= a; s0 = ((a << 55) | (a >> 9)) ^ b ^ (b << 14); s1 = (b << 36) | (b >> 28);
            return (uint)(r >> 32);
        }
        /// <summary>
        /// InitState seeds this stub's own generator, so a given seed gives a sequence unlike the
        /// one UnityEngine.Random produces for the same seed.
        /// </summary>
        public static void InitState(int seed) { ulong z = (uint)seed; s0 = Mix(ref z); s1 = Mix(ref z) | 1; }
        // [0, 1] inclusive, as the engine documents.
        public static float value => (NextUInt() >> 8) / 16777215f;
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        // Integer overload: max exclusive (returns min when max <= min).
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            return minInclusive + (int)(NextUInt() % (uint)(maxExclusive - minInclusive));
        }
    }
}
