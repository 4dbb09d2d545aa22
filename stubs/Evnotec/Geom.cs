// Stand-in for the processing engine's API: Geom (points, 4x4 matrices, bounding boxes and their lists).
using System;

namespace UnityEngine.Evnotec.Geom
{
    using UnityEngine.Evnotec.Core;

    public struct Point2
    {
        public double x, y;
        public Point2(double x, double y) { this.x = x; this.y = y; }
        public override string ToString() => $"({x}, {y})";
    }

    public struct Point3
    {
        public double x, y, z;
        public Point3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Point4
    {
        public double x, y, z, w;
        public Point4(double x, double y, double z, double w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public override string ToString() => $"({x}, {y}, {z}, {w})";
    }

    // tab[row, column]; points are columns, so the translation is tab[0..2, 3] and a parent's
    // matrix multiplies on the left: world = parentWorld * local.
    public class Matrix4
    {
        public double[,] tab = new double[4, 4];

        public static Matrix4 Identity()
        {
            var m = new Matrix4();
            for (int i = 0; i < 4; i++) m.tab[i, i] = 1;
            return m;
        }

        public Matrix4 Clone() { var m = new Matrix4(); Array.Copy(tab, m.tab, 16); return m; }

        public static Matrix4 Multiply(Matrix4 a, Matrix4 b)
        {
            var m = new Matrix4();
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    for (int k = 0; k < 4; k++) m.tab[r, c] += a.tab[r, k] * b.tab[k, c];
            return m;
        }

        public Point3 TransformPoint(Point3 p) => new Point3(
            tab[0, 0] * p.x + tab[0, 1] * p.y + tab[0, 2] * p.z + tab[0, 3],
            tab[1, 0] * p.x + tab[1, 1] * p.y + tab[1, 2] * p.z + tab[1, 3],
            tab[2, 0] * p.x + tab[2, 1] * p.y + tab[2, 2] * p.z + tab[2, 3]);

        public bool SameAs(Matrix4 o)
        {
            for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) if (tab[r, c] != o.tab[r, c]) return false;
            return true;
        }
    }

    public struct AABB
    {
        public Point3 low, high;
        public AABB(Point3 low, Point3 high) { this.low = low; this.high = high; }
        public override string ToString() => $"[{low} - {high}]";
    }

    public class Point2List : TypedList<Point2> { public Point2List() { } public Point2List(Point2[] a) : base(a) { } }
    public class Point3List : TypedList<Point3> { public Point3List() { } public Point3List(Point3[] a) : base(a) { } }
    public class Point4List : TypedList<Point4> { public Point4List() { } public Point4List(Point4[] a) : base(a) { } }
    public class Point2ListList : TypedList<Point2List> { public Point2ListList() { } public Point2ListList(Point2List[] a) : base(a) { } }
    public class Matrix4List : TypedList<Matrix4> { public Matrix4List() { } public Matrix4List(int n) : base(n) { } }

    public class GeomInterface : Utils.InterfaceBase { internal GeomInterface(API.Store s) : base(s) { } }
}
