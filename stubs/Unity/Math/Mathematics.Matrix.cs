// Stand-in for Unity.Mathematics (package): float3x3, float4x4 (column-major) and RigidTransform.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float3x3 : IEquatable<float3x3>
    {
        public float3 c0, c1, c2;
        public float3x3(float3 c0, float3 c1, float3 c2) { this.c0 = c0; this.c1 = c1; this.c2 = c2; }
        public float3x3(quaternion q)
        {
            float4 v = q.value; float x = v.x, y = v.y, z = v.z, w = v.w;
            c0 = new float3(1 - 2 * (y * y + z * z), 2 * (x * y + w * z), 2 * (x * z - w * y));
            c1 = new float3(2 * (x * y - w * z), 1 - 2 * (x * x + z * z), 2 * (y * z + w * x));
            c2 = new float3(2 * (x * z + w * y), 2 * (y * z - w * x), 1 - 2 * (x * x + y * y));
        }
        public bool Equals(float3x3 o) => c0.Equals(o.c0) && c1.Equals(o.c1) && c2.Equals(o.c2);
        public override bool Equals(object o) => o is float3x3 m && Equals(m);
        public override int GetHashCode() => HashCode.Combine(c0, c1, c2);
        public override string ToString() => $"float3x3({c0.x}f, {c1.x}f, {c2.x}f,  {c0.y}f, {c1.y}f, {c2.y}f,  {c0.z}f, {c1.z}f, {c2.z}f)";
    }

    /// <summary>
    /// The package's float4x4 also has component-wise operators, indexers and helpers such as
    /// Translate, LookAt and Ortho. None of them exist here, so matrix products and transforms must
    /// go through math.mul, math.transform and math.rotate.
    /// </summary>
    [Serializable]
    public struct float4x4 : IEquatable<float4x4>
    {
        public float4 c0, c1, c2, c3;
        public static readonly float4x4 identity = new float4x4(new float4(1, 0, 0, 0), new float4(0, 1, 0, 0), new float4(0, 0, 1, 0), new float4(0, 0, 0, 1));
        public float4x4(float4 c0, float4 c1, float4 c2, float4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }
        // Arguments in row-major reading order, as the package's constructor.
        public float4x4(float m00, float m01, float m02, float m03, float m10, float m11, float m12, float m13,
                        float m20, float m21, float m22, float m23, float m30, float m31, float m32, float m33)
        {
            c0 = new float4(m00, m10, m20, m30); c1 = new float4(m01, m11, m21, m31);
            c2 = new float4(m02, m12, m22, m32); c3 = new float4(m03, m13, m23, m33);
        }

        public static float4x4 TRS(float3 translation, quaternion rotation, float3 scale)
        {
            var r = new float3x3(rotation);
            return new float4x4(new float4(r.c0 * scale.x, 0), new float4(r.c1 * scale.y, 0), new float4(r.c2 * scale.z, 0), new float4(translation, 1));
        }
        public static float4x4 Scale(float3 s) => new float4x4(new float4(s.x, 0, 0, 0), new float4(0, s.y, 0, 0), new float4(0, 0, s.z, 0), new float4(0, 0, 0, 1));

        public static implicit operator float4x4(UnityEngine.Matrix4x4 m) => new float4x4(m.GetColumn(0), m.GetColumn(1), m.GetColumn(2), m.GetColumn(3));
        public static implicit operator UnityEngine.Matrix4x4(float4x4 m) => new UnityEngine.Matrix4x4(m.c0, m.c1, m.c2, m.c3);
        public bool Equals(float4x4 o) => c0.Equals(o.c0) && c1.Equals(o.c1) && c2.Equals(o.c2) && c3.Equals(o.c3);
        public override bool Equals(object o) => o is float4x4 m && Equals(m);
        public override int GetHashCode() => HashCode.Combine(c0, c1, c2, c3);
        public override string ToString() =>
            $"float4x4({c0.x}f, {c1.x}f, {c2.x}f, {c3.x}f,  {c0.y}f, {c1.y}f, {c2.y}f, {c3.y}f,  {c0.z}f, {c1.z}f, {c2.z}f, {c3.z}f,  {c0.w}f, {c1.w}f, {c2.w}f, {c3.w}f)";
    }

    [Serializable]
    public struct RigidTransform : IEquatable<RigidTransform>
    {
        public quaternion rot;
        public float3 pos;
        public static readonly RigidTransform identity = new RigidTransform(quaternion.identity, float3.zero);
        public RigidTransform(quaternion rotation, float3 translation) { rot = rotation; pos = translation; }
        public bool Equals(RigidTransform o) => rot.Equals(o.rot) && pos.Equals(o.pos);
        public override bool Equals(object o) => o is RigidTransform t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(rot, pos);
        public override string ToString() => $"RigidTransform({rot}, {pos})";
    }
}
