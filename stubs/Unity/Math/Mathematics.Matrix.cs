// Stand-in for Unity.Mathematics (package): float3x3, float4x4 (column-major) and RigidTransform.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float3x3 : IEquatable<float3x3>
    {
        public float3 c0, c1, c2;
        public static readonly float3x3 identity = new float3x3(new float3(1, 0, 0), new float3(0, 1, 0), new float3(0, 0, 1));
        public static readonly float3x3 zero;
        public float3x3(float3 c0, float3 c1, float3 c2) { this.c0 = c0; this.c1 = c1; this.c2 = c2; }
        // Arguments in row-major reading order, as the package's constructor.
        public float3x3(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
        { c0 = new float3(m00, m10, m20); c1 = new float3(m01, m11, m21); c2 = new float3(m02, m12, m22); }
        public float3x3(float4x4 m) { c0 = m.c0.xyz; c1 = m.c1.xyz; c2 = m.c2.xyz; }
        public float3x3(quaternion q)
        {
            float4 v = q.value; float x = v.x, y = v.y, z = v.z, w = v.w;
            c0 = new float3(1 - 2 * (y * y + z * z), 2 * (x * y + w * z), 2 * (x * z - w * y));
            c1 = new float3(2 * (x * y - w * z), 1 - 2 * (x * x + z * z), 2 * (y * z + w * x));
            c2 = new float3(2 * (x * z + w * y), 2 * (y * z - w * x), 1 - 2 * (x * x + y * y));
        }
        public float3 this[int i] { get => i switch { 0 => c0, 1 => c1, 2 => c2, _ => throw new IndexOutOfRangeException() }; set { switch (i) { case 0: c0 = value; break; case 1: c1 = value; break; case 2: c2 = value; break; default: throw new IndexOutOfRangeException(); } } }
        public static float3x3 Scale(float3 s) => new float3x3(new float3(s.x, 0, 0), new float3(0, s.y, 0), new float3(0, 0, s.z));
        public static float3x3 AxisAngle(float3 axis, float angle) => new float3x3(quaternion.AxisAngle(axis, angle));
        public static float3x3 LookRotation(float3 forward, float3 up) => new float3x3(quaternion.LookRotation(forward, up));
        public bool Equals(float3x3 o) => c0.Equals(o.c0) && c1.Equals(o.c1) && c2.Equals(o.c2);
        public override bool Equals(object o) => o is float3x3 m && Equals(m);
        public override int GetHashCode() => HashCode.Combine(c0, c1, c2);
        public override string ToString() => $"float3x3({c0.x}f, {c1.x}f, {c2.x}f,  {c0.y}f, {c1.y}f, {c2.y}f,  {c0.z}f, {c1.z}f, {c2.z}f)";
    }

    [Serializable]
    public struct float4x4 : IEquatable<float4x4>
    {
        public float4 c0, c1, c2, c3;
        public static readonly float4x4 identity = new float4x4(new float4(1, 0, 0, 0), new float4(0, 1, 0, 0), new float4(0, 0, 1, 0), new float4(0, 0, 0, 1));
        public static readonly float4x4 zero;
        public float4x4(float4 c0, float4 c1, float4 c2, float4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }
        // Arguments in row-major reading order, as the package's constructor.
        public float4x4(float m00, float m01, float m02, float m03, float m10, float m11, float m12, float m13,
                        float m20, float m21, float m22, float m23, float m30, float m31, float m32, float m33)
        {
            c0 = new float4(m00, m10, m20, m30); c1 = new float4(m01, m11, m21, m31);
            c2 = new float4(m02, m12, m22, m32); c3 = new float4(m03, m13, m23, m33);
        }
        public float4x4(float3x3 rotation, float3 translation)
        { c0 = new float4(rotation.c0, 0); c1 = new float4(rotation.c1, 0); c2 = new float4(rotation.c2, 0); c3 = new float4(translation, 1); }
        public float4x4(quaternion rotation, float3 translation) : this(new float3x3(rotation), translation) { }
        public float4x4(RigidTransform t) : this(t.rot, t.pos) { }
        public float4 this[int i] { get => i switch { 0 => c0, 1 => c1, 2 => c2, 3 => c3, _ => throw new IndexOutOfRangeException() }; set { switch (i) { case 0: c0 = value; break; case 1: c1 = value; break; case 2: c2 = value; break; case 3: c3 = value; break; default: throw new IndexOutOfRangeException(); } } }

        public static float4x4 TRS(float3 translation, quaternion rotation, float3 scale)
        {
            var r = new float3x3(rotation);
            return new float4x4(new float4(r.c0 * scale.x, 0), new float4(r.c1 * scale.y, 0), new float4(r.c2 * scale.z, 0), new float4(translation, 1));
        }
        public static float4x4 Translate(float3 t) => new float4x4(float3x3.identity, t);
        public static float4x4 Scale(float s) => Scale(new float3(s));
        public static float4x4 Scale(float x, float y, float z) => Scale(new float3(x, y, z));
        public static float4x4 Scale(float3 s) => new float4x4(new float4(s.x, 0, 0, 0), new float4(0, s.y, 0, 0), new float4(0, 0, s.z, 0), new float4(0, 0, 0, 1));
        public static float4x4 RotateX(float a) => new float4x4(quaternion.RotateX(a), float3.zero);
        public static float4x4 RotateY(float a) => new float4x4(quaternion.RotateY(a), float3.zero);
        public static float4x4 RotateZ(float a) => new float4x4(quaternion.RotateZ(a), float3.zero);
        // Object-to-world matrix placed at eye with +z toward target.
        public static float4x4 LookAt(float3 eye, float3 target, float3 up)
            => new float4x4(float3x3.LookRotation(math.normalize(target - eye), up), eye);

        public static implicit operator float4x4(UnityEngine.Matrix4x4 m) => new float4x4(m.GetColumn(0), m.GetColumn(1), m.GetColumn(2), m.GetColumn(3));
        public static implicit operator UnityEngine.Matrix4x4(float4x4 m) => new UnityEngine.Matrix4x4(m.c0, m.c1, m.c2, m.c3);
        // Component-wise, as in the package (math.mul is the matrix product).
        public static float4x4 operator *(float4x4 a, float4x4 b) => new float4x4(a.c0 * b.c0, a.c1 * b.c1, a.c2 * b.c2, a.c3 * b.c3);
        public static float4x4 operator *(float4x4 a, float b) => new float4x4(a.c0 * b, a.c1 * b, a.c2 * b, a.c3 * b);
        public static float4x4 operator +(float4x4 a, float4x4 b) => new float4x4(a.c0 + b.c0, a.c1 + b.c1, a.c2 + b.c2, a.c3 + b.c3);
        public static float4x4 operator -(float4x4 a, float4x4 b) => new float4x4(a.c0 - b.c0, a.c1 - b.c1, a.c2 - b.c2, a.c3 - b.c3);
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
        public RigidTransform(float3x3 rotation, float3 translation) { rot = new quaternion(rotation); pos = translation; }
        public RigidTransform(float4x4 m) { rot = new quaternion(m); pos = m.c3.xyz; }
        public static RigidTransform Translate(float3 t) => new RigidTransform(quaternion.identity, t);
        public bool Equals(RigidTransform o) => rot.Equals(o.rot) && pos.Equals(o.pos);
        public override bool Equals(object o) => o is RigidTransform t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(rot, pos);
        public override string ToString() => $"RigidTransform({rot}, {pos})";
    }
}
