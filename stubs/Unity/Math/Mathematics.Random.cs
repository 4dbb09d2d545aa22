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
        // [0, 1)
        public float NextFloat() => (NextState() >> 8) * (1f / 16777216f);
        public float NextFloat(float min, float max) => min + NextFloat() * (max - min);
    }
}
