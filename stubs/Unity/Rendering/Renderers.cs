// Stand-in for the engine's renderer components (Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter): materials, instance copies, bounds from mesh and transform.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] _mats = new Material[0];
        List<Material> _instances = new List<Material>();   // materials this renderer made through .material
        bool _hasBounds;
        Bounds _bounds;

        public bool enabled { get; set; } = true;
        public Matrix4x4 localToWorldMatrix => transform.localToWorldMatrix;

        public Material sharedMaterial
        {
            get => _mats.Length > 0 ? _mats[0] : null;
            set { var m = _mats.Length == 0 ? new Material[1] : (Material[])_mats.Clone(); m[0] = value; _mats = m; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])_mats.Clone();
            set => _mats = value == null ? new Material[0] : (Material[])value.Clone();
        }

        // .material gives this renderer its own copy of the shared material (made once, named "<name> (Instance)").
        public Material material
        {
            get
            {
                var m = sharedMaterial;
                if (m == null || _instances.Contains(m)) return m;
                var copy = new Material(m) { name = m.name + " (Instance)" };
                _instances.Add(copy);
                sharedMaterial = copy;
                return copy;
            }
            set { sharedMaterial = value; if (value != null && !_instances.Contains(value)) _instances.Add(value); }
        }

        internal virtual Mesh RenderMesh => null;
        internal virtual Matrix4x4 BoundsMatrix => transform.localToWorldMatrix;

        // World-space axis-aligned box of the mesh bounds' eight corners, unless set.
        public Bounds bounds
        {
            get
            {
                if (_hasBounds) return _bounds;
                var mesh = RenderMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Matrix4x4 m = BoundsMatrix; Vector3 c = mesh.bounds.center, e = mesh.bounds.extents;
                var r = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    r.Encapsulate(m.MultiplyPoint3x4(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return r;
            }
            set { _bounds = value; _hasBounds = true; }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Mesh RenderMesh { get { var f = GetComponent<MeshFilter>(); return f != null ? f.sharedMesh : null; } }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        Transform[] _bones = new Transform[0];
        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public Transform[] bones { get => (Transform[])_bones.Clone(); set => _bones = value == null ? new Transform[0] : (Transform[])value.Clone(); }
        internal override Mesh RenderMesh => sharedMesh;
        internal override Matrix4x4 BoundsMatrix => rootBone != null ? rootBone.localToWorldMatrix : transform.localToWorldMatrix;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
