// Stand-in for UnityEngine core math: Quaternion (degrees; Euler order Z, X, Y; left-handed, y up, z forward).
using System;
using System.Globalization;
using Unity.Mathematics;

namespace UnityEngine
{
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>, IFormattable
    {
        public const float kEpsilon = 0.000001f;
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);
        public static Quaternion Normalize(Quaternion q) { float m = MathF.Sqrt(Dot(q, q)); return m < Mathf.Epsilon ? identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m); }

        // Euler angles in degrees, applied z, then x, then y; read back in [0, 360).
        public Vector3 eulerAngles
        {
            get
            {
                var q = Normalize(this);
                float qx = q.x, qy = q.y, qz = q.z, qw = q.w;
                float m12 = 2 * (qy * qz - qw * qx);
                float ex, ey, ez;
                if (MathF.Abs(m12) < 0.99999f)
                {
                    ex = MathF.Asin(-m12);
                    ey = MathF.Atan2(2 * (qx * qz + qw * qy), 1 - 2 * (qx * qx + qy * qy));
                    ez = MathF.Atan2(2 * (qx * qy + qw * qz), 1 - 2 * (qx * qx + qz * qz));
                }
                else
                {
                    ex = m12 < 0 ? MathF.PI / 2 : -MathF.PI / 2;
                    ey = MathF.Atan2(-2 * (qx * qz - qw * qy), 1 - 2 * (qy * qy + qz * qz));
                    ez = 0;
                }
                return new Vector3(Wrap(ex * Mathf.Rad2Deg), Wrap(ey * Mathf.Rad2Deg), Wrap(ez * Mathf.Rad2Deg));
            }
            set => this = Euler(value);
        }
        static float Wrap(float a) { a %= 360f; if (a < 0) a += 360f; return a >= 360f ? 0f : a; }

        public static Quaternion Euler(float x, float y, float z) => quaternion.EulerZXY(new float3(x, y, z) * Mathf.Deg2Rad);
        public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float m = axis.magnitude;
            if (m < Mathf.Epsilon) return identity;
            return quaternion.AxisAngle((float3)(axis / m), angle * Mathf.Deg2Rad);
        }
        public static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            float la = from.magnitude, lb = to.magnitude;
            if (la < Mathf.Epsilon || lb < Mathf.Epsilon) return identity;
            Vector3 a = from / la, b = to / lb;
            float d = Vector3.Dot(a, b);
            if (d < -0.999999f)
            {
                var axis = Vector3.Cross(Vector3.right, a);
                if (axis.sqrMagnitude < 1e-6f) axis = Vector3.Cross(Vector3.up, a);
                return AngleAxis(180f, axis);
            }
            var c = Vector3.Cross(a, b);
            return Normalize(new Quaternion(c.x, c.y, c.z, 1 + d));
        }
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            float lf = forward.magnitude;
            if (lf < Vector3.kEpsilon) { Debug.Log("Look rotation viewing vector is zero"); return identity; }
            Vector3 f = forward / lf;
            Vector3 r = Vector3.Cross(upwards, f);
            if (r.sqrMagnitude < 1e-12f) return FromToRotation(Vector3.forward, f);
            r = r.normalized;
            return new quaternion(new float3x3(r, Vector3.Cross(f, r), f));
        }
        public static Quaternion Inverse(Quaternion q) { float l = Dot(q, q); return new Quaternion(-q.x / l, -q.y / l, -q.z / l, q.w / l); }
        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        public static float Angle(Quaternion a, Quaternion b)
        {
            float d = MathF.Min(MathF.Abs(Dot(a, b)), 1f);
            return d > 1f - kEpsilon ? 0f : MathF.Acos(d) * 2f * Mathf.Rad2Deg;
        }
        public static Quaternion operator *(Quaternion a, Quaternion b) => math.mul((quaternion)a, (quaternion)b);
        public static Vector3 operator *(Quaternion q, Vector3 v) => math.mul((quaternion)q, (float3)v);
        /// <summary>
        /// Unity's Quaternion also has == and != that count two rotations as equal when their dot
        /// product is within kEpsilon of 1. This stub defines neither, so this exact field-by-field
        /// comparison is the only equality there is.
        /// </summary>
        public bool Equals(Quaternion o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
        public override bool Equals(object o) => o is Quaternion q && Equals(q);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider p) { format ??= "F5"; p ??= CultureInfo.InvariantCulture; return $"({x.ToString(format, p)}, {y.ToString(format, p)}, {z.ToString(format, p)}, {w.ToString(format, p)})"; }
    }
}
