// Stand-in for Unity.Mathematics (package): Random, a small xorshift generator held in a struct (state must be non-zero).
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct Random
    {
        public uint state;
        public Random(uint seed = 0x6E624EB7u) { state = seed; InitState(seed); }
        public void InitState(uint seed = 0x6E624EB7u)
        {
            if (seed == 0) throw new ArgumentException("Seed must be non-zero");
            state = seed; NextState();
        }
        uint NextState() { uint s = state; state ^= state << 13; state ^= state >> 17; state ^= state << 5; return s; }
        public bool NextBool() => (NextState() & 1) == 1;
        public uint NextUInt() => NextState() - 1u;
        public uint NextUInt(uint max) => (uint)((NextState() * (ulong)max) >> 32);
        public int NextInt() => (int)NextState() ^ int.MinValue;
        public int NextInt(int max) => (int)((NextState() * (ulong)(uint)Math.Max(0, max)) >> 32);
        public int NextInt(int min, int max) => min + (int)((NextState() * (ulong)(uint)(max - min)) >> 32);
        // [0, 1)
        public float NextFloat() => (NextState() >> 8) * (1f / 16777216f);
        public float NextFloat(float max) => NextFloat() * max;
        public float NextFloat(float min, float max) => min + NextFloat() * (max - min);
        public double NextDouble() => NextState() * (1.0 / 4294967296.0);
        public float2 NextFloat2() => new float2(NextFloat(), NextFloat());
        public float2 NextFloat2(float2 min, float2 max) => min + NextFloat2() * (max - min);
        public float3 NextFloat3() => new float3(NextFloat(), NextFloat(), NextFloat());
        public float3 NextFloat3(float3 max) => NextFloat3() * max;
        public float3 NextFloat3(float3 min, float3 max) => min + NextFloat3() * (max - min);
        public float3 NextFloat3Direction()
        {
            float z = NextFloat() * 2f - 1f, r = MathF.Sqrt(MathF.Max(1f - z * z, 0f)), a = NextFloat() * math.PI2;
            return new float3(MathF.Cos(a) * r, MathF.Sin(a) * r, z);
        }
    }
}
