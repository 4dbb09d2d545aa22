// Stand-in for the engine's built-in primitive meshes (documented sizes: unit cube, sphere of diameter 1, unit quad).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PrimitiveMeshes
    {
        public static Mesh Build(PrimitiveType t)
        {
            var b = new Builder();
            switch (t)
            {
                case PrimitiveType.Cube:
                    // 6 faces x 4 vertices: face normal, two in-plane axes.
                    var faces = new[] { (Vector3.forward, Vector3.left), (Vector3.back, Vector3.right), (Vector3.up, Vector3.right), (Vector3.down, Vector3.right), (Vector3.right, Vector3.forward), (Vector3.left, Vector3.back) };
                    foreach (var (n, u) in faces)
                    {
                        var v = Vector3.Cross(n, u);
                        int s = b.V.Count;
                        for (int i = 0; i < 4; i++)
                        {
                            float x = (i & 1) == 0 ? -0.5f : 0.5f, y = (i & 2) == 0 ? -0.5f : 0.5f;
                            b.Add(n * 0.5f + u * x + v * y, n, new Vector2(x + 0.5f, y + 0.5f));
                        }
                        b.Quad(s, s + 1, s + 3, s + 2);
                    }
                    break;
                case PrimitiveType.Sphere:
                    // 17 profile rings of 25 vertices each, with the seam column repeated, give
                    // 425 vertices, so the vertex and triangle counts do not match Unity's
                    // built-in sphere.
                    b.Lathe(Profile(16, i => { float a = Mathf.PI * i / 16f; return (0.5f * Mathf.Sin(a), -0.5f * Mathf.Cos(a), Mathf.Sin(a), -Mathf.Cos(a)); }), 24);
                    break;
                case PrimitiveType.Quad:
                    for (int i = 0; i < 4; i++)
                    {
                        float x = (i & 1) == 0 ? -0.5f : 0.5f, y = (i & 2) == 0 ? -0.5f : 0.5f;
                        b.Add(new Vector3(x, y, 0f), Vector3.back, new Vector2(x + 0.5f, y + 0.5f));
                    }
                    b.Quad(0, 1, 3, 2);
                    break;
                default: throw new ArgumentException("Unknown primitive type " + t);
            }
            var m = new Mesh { name = t.ToString() };
            m.vertices = b.V.ToArray();
            m.normals = b.N.ToArray();
            m.uv = b.UV.ToArray();
            m.triangles = b.T.ToArray();
            m.RecalculateTangents();
            m.RecalculateBounds();
            return m;
        }

        static List<(float, float, float, float)> Profile(int steps, Func<int, (float, float, float, float)> at)
        {
            var l = new List<(float, float, float, float)>();
            for (int i = 0; i <= steps; i++) l.Add(at(i));
            return l;
        }

        class Builder
        {
            public readonly List<Vector3> V = new List<Vector3>(), N = new List<Vector3>();
            public readonly List<Vector2> UV = new List<Vector2>();
            public readonly List<int> T = new List<int>();
            public void Add(Vector3 p, Vector3 n, Vector2 uv) { V.Add(p); N.Add(n); UV.Add(uv); }
            // Adds a triangle wound so that it faces along its vertices' normals (front faces are clockwise, normal = cross(b-a, c-a)).
            public void Tri(int a, int b, int c)
            {
                var f = Vector3.Cross(V[b] - V[a], V[c] - V[a]);
                if (Vector3.Dot(f, N[a] + N[b] + N[c]) < 0f) (b, c) = (c, b);
                if (f.sqrMagnitude > 1e-12f) T.AddRange(new[] { a, b, c });
            }
            public void Quad(int a, int b, int c, int d) { Tri(a, b, c); Tri(a, c, d); }
            // Surface of revolution around Y from a bottom-to-top profile (radius, y, normal radius part, normal y part).
            public void Lathe(List<(float r, float y, float nr, float ny)> prof, int seg)
            {
                int s = V.Count;
                for (int j = 0; j < prof.Count; j++)
                    for (int i = 0; i <= seg; i++)
                    {
                        float a = 2f * Mathf.PI * i / seg, ca = Mathf.Cos(a), sa = Mathf.Sin(a);
                        var p = prof[j];
                        Add(new Vector3(p.r * ca, p.y, p.r * sa), new Vector3(p.nr * ca, p.ny, p.nr * sa).normalized, new Vector2(1f - (float)i / seg, (float)j / (prof.Count - 1)));
                    }
                for (int j = 1; j < prof.Count; j++)
                    for (int i = 1; i <= seg; i++)
                    {
                        int r0 = s + (j - 1) * (seg + 1), r1 = s + j * (seg + 1);
                        Quad(r0 + i - 1, r0 + i, r1 + i, r1 + i - 1);
                    }
            }
        }
    }
}
