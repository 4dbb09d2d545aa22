// Stand-in for the processing engine's API: Polygonal (meshes created from definitions and read back, skinning).
using System;

namespace UnityEngine.Evnotec.Polygonal
{
    using UnityEngine.Evnotec.API;
    using UnityEngine.Evnotec.Core;
    using UnityEngine.Evnotec.Geom;
    using UnityEngine.Evnotec.Scene;

    // A surface patch: a range of triangles (3 indices each) and of quadrangles (4 each) with its material.
    public struct DressedPoly
    {
        public uint material, externalId;
        public int firstTri, triCount, firstQuad, quadCount;
    }

    // A line patch: pairs of vertex indices into the mesh's vertices.
    public struct StylizedLine
    {
        public IntList lines;
        public ColorAlpha color;
        public double width;
        public uint externalId;
    }

    public class DressedPolyList : TypedList<DressedPoly> { public DressedPolyList() { } public DressedPolyList(DressedPoly[] a) : base(a) { } }
    public class StylizedLineList : TypedList<StylizedLine> { public StylizedLineList() { } public StylizedLineList(StylizedLine[] a) : base(a) { } }
    public class MeshDefinitionList : TypedList<MeshDefinition> { public MeshDefinitionList() { } public MeshDefinitionList(MeshDefinition[] a) : base(a) { } }
    public class MeshList : TypedList<uint> { public MeshList() { } public MeshList(int n) : base(n) { } }

    // Per-vertex arrays are parallel to vertices; uvs holds one Point2List per channel named in uvChannels;
    // skinning: jointIndices/jointWeights (4 per vertex) index into joints, inverseBindMatrices parallel to joints.
    public class MeshDefinition
    {
        public uint id;
        public Point3List vertices = new Point3List(), normals = new Point3List();
        public IntList uvChannels = new IntList();
        public Point2ListList uvs = new Point2ListList();
        public IntList triangles = new IntList(), quadrangles = new IntList();
        public DressedPolyList dressedPolys = new DressedPolyList();
        public StylizedLineList lines = new StylizedLineList();
        public Point3List points = new Point3List();
        public JointList joints = new JointList();
        public Matrix4List inverseBindMatrices = new Matrix4List();
        public IntList jointIndices = new IntList();
        public Point4List jointWeights = new Point4List();

        internal MeshDefinition Copy(uint newId)
        {
            var d = (MeshDefinition)MemberwiseClone();
            d.id = newId;
            d.vertices ??= new Point3List(); d.normals ??= new Point3List();
            d.uvChannels ??= new IntList(); d.uvs ??= new Point2ListList();
            d.triangles ??= new IntList(); d.quadrangles ??= new IntList(); d.dressedPolys ??= new DressedPolyList();
            d.lines ??= new StylizedLineList(); d.points ??= new Point3List();
            d.joints ??= new JointList(); d.inverseBindMatrices ??= new Matrix4List();
            d.jointIndices ??= new IntList(); d.jointWeights ??= new Point4List();
            return d;
        }
    }

    public class PolygonalInterface : Utils.InterfaceBase
    {
        internal PolygonalInterface(Store s) : base(s) { }

        // One mesh per definition, ids in the order given.
        public MeshList CreateMeshesFromDefinitions(MeshDefinitionList meshDefinitions)
        {
            var r = new MeshList(meshDefinitions.length);
            for (int i = 0; i < r.length; i++)
            {
                var e = Store.Add(new MeshEntity());
                e.Def = (meshDefinitions[i] ?? throw new ArgumentNullException(nameof(meshDefinitions))).Copy(e.Id);
                r[i] = e.Id;
            }
            return r;
        }

        public MeshDefinition GetMeshDefinition(uint mesh) => Store.Get<MeshEntity>(mesh).Def.Copy(mesh);

        public void SetMeshSkinning(uint mesh, JointList joints, Matrix4List inverseBindMatrices)
        {
            var def = Store.Get<MeshEntity>(mesh).Def;
            foreach (var j in joints.list) Store.Get<JointEntity>(j);
            if (inverseBindMatrices != null && inverseBindMatrices.length != 0 && inverseBindMatrices.length != joints.length)
                throw new ArgumentException("One bind matrix per joint (or none) is expected");
            def.joints = new JointList((uint[])joints.list.Clone());
            def.inverseBindMatrices = inverseBindMatrices ?? new Matrix4List();
        }
    }
}
