// Stand-in for Unity.Mathematics (package): quaternion (radians; Euler default order ZXY) and RotationOrder.
using System;

namespace Unity.Mathematics
{
    public enum RotationOrder : byte { ZXY = 4 }

    [Serializable]
    public struct quaternion : IEquatable<quaternion>
    {
        public float4 value;
        public static readonly quaternion identity = new quaternion(0, 0, 0, 1);
        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        public quaternion(float4 value) { this.value = value; }
        // From a rotation matrix; columns are normalised first so a scaled basis still gives a unit rotation.
        public quaternion(float3x3 m)
        {
            // The package's constructor expects orthonormal columns and does not rescale them.
            // This stub normalises each column first and normalises the result again at the end.
            float3 a = math.normalizesafe(m.c0), b = math.normalizesafe(m.c1), c = math.normalizesafe(m.c2);
            float m00 = a.x, m10 = a.y, m20 = a.z, m01 = b.x, m11 = b.y, m21 = b.z, m02 = c.x, m12 = c.y, m22 = c.z;
            float tr = m00 + m11 + m22, s; float4 q;
            if (tr > 0) { s = MathF.Sqrt(tr + 1) * 2; q = new float4((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s); }
            else if (m00 > m11 && m00 > m22) { s = MathF.Sqrt(1 + m00 - m11 - m22) * 2; q = new float4(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s); }
            else if (m11 > m22) { s = MathF.Sqrt(1 + m11 - m00 - m22) * 2; q = new float4((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s); }
            else { s = MathF.Sqrt(1 + m22 - m00 - m11) * 2; q = new float4((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s); }
            value = math.normalize(q);
        }

        public static quaternion AxisAngle(float3 axis, float angle)
        {
            float s = MathF.Sin(angle * 0.5f), c = MathF.Cos(angle * 0.5f);
            return new quaternion(new float4(axis * s, c));
        }
        public static quaternion RotateX(float a) => new quaternion(MathF.Sin(a * 0.5f), 0, 0, MathF.Cos(a * 0.5f));
        public static quaternion RotateY(float a) => new quaternion(0, MathF.Sin(a * 0.5f), 0, MathF.Cos(a * 0.5f));
        public static quaternion RotateZ(float a) => new quaternion(0, 0, MathF.Sin(a * 0.5f), MathF.Cos(a * 0.5f));
        // EulerABC: rotation about A first, then B, then C (q = qC * qB * qA).
        public static quaternion EulerZXY(float3 r) => math.mul(RotateY(r.y), math.mul(RotateX(r.x), RotateZ(r.z)));
        /// <summary>
        /// order is ignored, so every call gives the ZXY rotation. The package's Euler builds the
        /// rotation in whichever order is passed. Only ZXY is declared in RotationOrder here.
        /// </summary>
        public static quaternion Euler(float3 xyz, RotationOrder order = RotationOrder.ZXY) => EulerZXY(xyz);
        // forward and up: unit length and not collinear (as the package documents).
        public static quaternion LookRotation(float3 forward, float3 up)
        {
            float3 t = math.normalize(math.cross(up, forward));
            return new quaternion(new float3x3(t, math.cross(forward, t), forward));
        }
        // Any lengths; identity when forward or up is zero or they are collinear.
        public static quaternion LookRotationSafe(float3 forward, float3 up)
        {
            float fl = math.lengthsq(forward), ul = math.lengthsq(up);
            if (!(fl > 1e-35f) || !(ul > 1e-35f) || float.IsInfinity(fl) || float.IsInfinity(ul)) return identity;
            float3 f = forward / MathF.Sqrt(fl);
            float3 t = math.cross(up / MathF.Sqrt(ul), f);
            float tl = math.lengthsq(t);
            if (!(tl > 1e-12f)) return identity;
            t /= MathF.Sqrt(tl);
            return new quaternion(new float3x3(t, math.cross(f, t), f));
        }

        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
        public bool Equals(quaternion o) => value.Equals(o.value);
        public override bool Equals(object o) => o is quaternion q && Equals(q);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => $"quaternion({value.x}f, {value.y}f, {value.z}f, {value.w}f)";
    }
}
