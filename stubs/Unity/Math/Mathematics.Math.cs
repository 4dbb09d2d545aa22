// Stand-in for Unity.Mathematics (package): static class math (scalar, vector, matrix, quaternion and RigidTransform functions).
using System;

namespace Unity.Mathematics
{
    public static partial class math
    {
        /// <summary>
        /// The package's math has far more functions and overloads than this, such as min, max and
        /// lerp for float2 and float4 and all the integer vector types. Only those written below
        /// exist here, so a call to any other will not compile.
        /// </summary>
        public const float PI = 3.14159265358979323846f;
        public const float FLT_MIN_NORMAL = 1.175494351e-38f;
        public const float TORADIANS = 0.017453292519943296f;

        // Scalars
        public static float abs(float v) => MathF.Abs(v);
        public static float max(float a, float b) => MathF.Max(a, b);
        public static int max(int a, int b) => Math.Max(a, b);
        /// <summary>
        /// This clamp differs from the package when lo is greater than hi. Here clamp(5, 3, 1)
        /// takes min(max(3, 5), 1) and gives 1, the upper bound. The package computes max(lo,
        /// min(hi, v)), so the same call gives 3, the lower bound.
        /// </summary>
        public static float clamp(float v, float lo, float hi) => MathF.Min(MathF.Max(lo, v), hi);
        public static float saturate(float v) => clamp(v, 0f, 1f);
        public static float lerp(float a, float b, float s) => a + (b - a) * s;
        public static float ceil(float v) => MathF.Ceiling(v);
        public static float sin(float v) => MathF.Sin(v);
        public static float cos(float v) => MathF.Cos(v);
        public static float radians(float v) => v * TORADIANS;
        public static float3 cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        // Directions (left-handed, y up, z forward)
        public static float3 up() => new float3(0, 1, 0);
        public static float3 forward() => new float3(0, 0, 1);

        // Matrices
        public static float4 mul(float4x4 m, float4 v) => m.c0 * v.x + m.c1 * v.y + m.c2 * v.z + m.c3 * v.w;
        public static float4x4 mul(float4x4 a, float4x4 b) => new float4x4(mul(a, b.c0), mul(a, b.c1), mul(a, b.c2), mul(a, b.c3));
        public static float3 transform(float4x4 m, float3 p) => (m.c0 * p.x + m.c1 * p.y + m.c2 * p.z + m.c3).xyz;
        public static float3 rotate(float4x4 m, float3 d) => (m.c0 * d.x + m.c1 * d.y + m.c2 * d.z).xyz;
        public static float4x4 transpose(float4x4 m) => new float4x4(new float4(m.c0.x, m.c1.x, m.c2.x, m.c3.x), new float4(m.c0.y, m.c1.y, m.c2.y, m.c3.y),
                                                                    new float4(m.c0.z, m.c1.z, m.c2.z, m.c3.z), new float4(m.c0.w, m.c1.w, m.c2.w, m.c3.w));
        public static float determinant(float4x4 m) { Inverse4(m, out float d, false); return d; }
        public static float4x4 inverse(float4x4 m) => Inverse4(m, out _, true);
        internal static float4x4 Inverse4(float4x4 m, out float det, bool invert)
        {
            float a00 = m.c0.x, a01 = m.c1.x, a02 = m.c2.x, a03 = m.c3.x, a10 = m.c0.y, a11 = m.c1.y, a12 = m.c2.y, a13 = m.c3.y;
            float a20 = m.c0.z, a21 = m.c1.z, a22 = m.c2.z, a23 = m.c3.z, a30 = m.c0.w, a31 = m.c1.w, a32 = m.c2.w, a33 = m.c3.w;
            float s0 = a00 * a11 - a10 * a01, s1 = a00 * a12 - a10 * a02, s2 = a00 * a13 - a10 * a03;
            float s3 = a01 * a12 - a11 * a02, s4 = a01 * a13 - a11 * a03, s5 = a02 * a13 - a12 * a03;
            float k5 = a22 * a33 - a32 * a23, k4 = a21 * a33 - a31 * a23, k3 = a21 * a32 - a31 * a22;
            float k2 = a20 * a33 - a30 * a23, k1 = a20 * a32 - a30 * a22, k0 = a20 * a31 - a30 * a21;
            det = s0 * k5 - s1 * k4 + s2 * k3 + s3 * k2 - s4 * k1 + s5 * k0;
            if (!invert) return default;
            float i = 1f / det;
            return new float4x4(
                (a11 * k5 - a12 * k4 + a13 * k3) * i, (-a01 * k5 + a02 * k4 - a03 * k3) * i, (a31 * s5 - a32 * s4 + a33 * s3) * i, (-a21 * s5 + a22 * s4 - a23 * s3) * i,
                (-a10 * k5 + a12 * k2 - a13 * k1) * i, (a00 * k5 - a02 * k2 + a03 * k1) * i, (-a30 * s5 + a32 * s2 - a33 * s1) * i, (a20 * s5 - a22 * s2 + a23 * s1) * i,
                (a10 * k4 - a11 * k2 + a13 * k0) * i, (-a00 * k4 + a01 * k2 - a03 * k0) * i, (a30 * s4 - a31 * s2 + a33 * s0) * i, (-a20 * s4 + a21 * s2 - a23 * s0) * i,
                (-a10 * k3 + a11 * k1 - a12 * k0) * i, (a00 * k3 - a01 * k1 + a02 * k0) * i, (-a30 * s3 + a31 * s1 - a32 * s0) * i, (a20 * s3 - a21 * s1 + a22 * s0) * i);
        }

        // Quaternions
        public static quaternion mul(quaternion a, quaternion b)
        {
            float4 p = a.value, q = b.value;
            return new quaternion(p.w * q.x + p.x * q.w + p.y * q.z - p.z * q.y, p.w * q.y + p.y * q.w + p.z * q.x - p.x * q.z,
                                  p.w * q.z + p.z * q.w + p.x * q.y - p.y * q.x, p.w * q.w - p.x * q.x - p.y * q.y - p.z * q.z);
        }
        public static float3 mul(quaternion q, float3 v)
        {
            float3 u = q.value.xyz, t = 2f * cross(u, v);
            return v + q.value.w * t + cross(u, t);
        }
        public static float3 rotate(quaternion q, float3 v) => mul(q, v);
        public static quaternion inverse(quaternion q) { float4 v = q.value; float l = dot(v, v); return new quaternion(-v.x / l, -v.y / l, -v.z / l, v.w / l); }
        public static quaternion normalize(quaternion q) => new quaternion(normalize(q.value));
        public static quaternion normalizesafe(quaternion q) { float l = dot(q.value, q.value); return l > FLT_MIN_NORMAL ? new quaternion(q.value * (1f / MathF.Sqrt(l))) : quaternion.identity; }
        public static quaternion slerp(quaternion a, quaternion b, float t)
        {
            float4 bv = b.value; float d = dot(a.value, bv);
            if (d < 0) { d = -d; bv = -bv; }
            if (d > 0.9995f) return normalize(new quaternion(a.value + (bv - a.value) * t));
            float th = MathF.Acos(d), s = MathF.Sin(th);
            return new quaternion(a.value * (MathF.Sin((1 - t) * th) / s) + bv * (MathF.Sin(t * th) / s));
        }

        // Rigid transforms
        public static RigidTransform mul(RigidTransform a, RigidTransform b) => new RigidTransform(mul(a.rot, b.rot), mul(a.rot, b.pos) + a.pos);
        public static float3 transform(RigidTransform a, float3 p) => mul(a.rot, p) + a.pos;
        public static RigidTransform inverse(RigidTransform t) { var r = inverse(t.rot); return new RigidTransform(r, -mul(r, t.pos)); }

        // Component-wise vector functions (float2/float3/float4)
        public static float2 radians(float2 v) => new float2(v.x * TORADIANS, v.y * TORADIANS);
        public static float3 abs(float3 v) => new float3(MathF.Abs(v.x), MathF.Abs(v.y), MathF.Abs(v.z));
        public static float3 radians(float3 v) => new float3(v.x * TORADIANS, v.y * TORADIANS, v.z * TORADIANS);
        public static float3 min(float3 a, float3 b) => new float3(MathF.Min(a.x, b.x), MathF.Min(a.y, b.y), MathF.Min(a.z, b.z));
        public static float3 max(float3 a, float3 b) => new float3(MathF.Max(a.x, b.x), MathF.Max(a.y, b.y), MathF.Max(a.z, b.z));
        /// <summary>
        /// The vector clamp has the same order of min and max as the scalar one. For each component
        /// where lo is greater than hi it gives hi, whereas the package gives lo.
        /// </summary>
        public static float3 clamp(float3 v, float3 lo, float3 hi) => min(max(lo, v), hi);
        public static float3 lerp(float3 a, float3 b, float s) => a + (b - a) * s;
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float lengthsq(float3 v) => dot(v, v);
        public static float length(float3 v) => MathF.Sqrt(dot(v, v));
        public static float3 normalize(float3 v) => v * (1f / MathF.Sqrt(dot(v, v)));
        public static float3 normalizesafe(float3 v, float3 defaultvalue = default) { float l = dot(v, v); return l > FLT_MIN_NORMAL ? v * (1f / MathF.Sqrt(l)) : defaultvalue; }
        public static bool all(bool3 b) => b.x && b.y && b.z;
        public static float cmin(float3 v) => MathF.Min(MathF.Min(v.x, v.y), v.z);
        public static float cmax(float3 v) => MathF.Max(MathF.Max(v.x, v.y), v.z);
        public static float dot(float4 a, float4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        public static float lengthsq(float4 v) => dot(v, v);
        public static float4 normalize(float4 v) => v * (1f / MathF.Sqrt(dot(v, v)));
    }
}
