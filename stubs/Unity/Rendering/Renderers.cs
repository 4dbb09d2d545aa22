// Stand-in for the engine's renderer components (Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter): materials, instance copies, bounds from mesh and transform.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] _mats = new Material[0];
        List<Material> _instances = new List<Material>();   // materials this renderer made through .material / .materials
        bool _hasBounds, _hasLocalBounds;
        Bounds _bounds, _localBounds;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public Matrix4x4 localToWorldMatrix => transform.localToWorldMatrix;
        public Matrix4x4 worldToLocalMatrix => transform.worldToLocalMatrix;

        public Material sharedMaterial
        {
            get => _mats.Length > 0 ? _mats[0] : null;
            set { if (_mats.Length == 0) _mats = new[] { value }; else { var m = (Material[])_mats.Clone(); m[0] = value; _mats = m; } }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])_mats.Clone();
            set => _mats = value == null ? new Material[0] : (Material[])value.Clone();
        }
        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(_mats); }

        // .material / .materials give this renderer its own copies of the shared materials (made once, named "<name> (Instance)").
        Material Instance(int i)
        {
            var m = _mats[i];
            if (m == null || _instances.Contains(m)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            _instances.Add(copy);
            var a = (Material[])_mats.Clone(); a[i] = copy; _mats = a;
            return copy;
        }
        public Material material
        {
            get => _mats.Length > 0 ? Instance(0) : null;
            set { sharedMaterial = value; if (value != null && !_instances.Contains(value)) _instances.Add(value); }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < _mats.Length; i++) Instance(i); return (Material[])_mats.Clone(); }
            set { sharedMaterials = value; foreach (var m in _mats) if (m != null && !_instances.Contains(m)) _instances.Add(m); }
        }

        internal virtual Mesh RenderMesh => null;
        internal virtual Matrix4x4 BoundsMatrix => transform.localToWorldMatrix;

        public Bounds localBounds
        {
            get => _hasLocalBounds ? _localBounds : RenderMesh != null ? RenderMesh.bounds : new Bounds();
            set { _localBounds = value; _hasLocalBounds = true; }
        }
        public void ResetLocalBounds() => _hasLocalBounds = false;

        // World-space axis-aligned box of the local bounds' eight corners.
        public Bounds bounds
        {
            get
            {
                if (_hasBounds) return _bounds;
                if (!_hasLocalBounds && RenderMesh == null) return new Bounds(transform.position, Vector3.zero);
                return TransformBounds(localBounds, BoundsMatrix);
            }
            set { _bounds = value; _hasBounds = true; }
        }
        public void ResetBounds() => _hasBounds = false;

        internal static Bounds TransformBounds(Bounds b, Matrix4x4 m)
        {
            Vector3 c = b.center, e = b.extents;
            var r = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
                r.Encapsulate(m.MultiplyPoint3x4(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return r;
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
        public bool updateWhenOffscreen { get; set; }
        internal override Mesh RenderMesh => sharedMesh;
        internal override Matrix4x4 BoundsMatrix => rootBone != null ? rootBone.localToWorldMatrix : transform.localToWorldMatrix;
    }

    public class MeshFilter : Component
    {
        Mesh _mesh, _owned;
        public Mesh sharedMesh { get => _mesh; set => _mesh = value; }
        // .mesh gives this filter its own copy of the shared mesh (an empty new mesh when none is set).
        public Mesh mesh
        {
            get
            {
                if (_mesh == null) { _mesh = _owned = new Mesh(); return _mesh; }
                if (!ReferenceEquals(_mesh, _owned)) _mesh = _owned = _mesh.Duplicate(_mesh.name + " Instance");
                return _mesh;
            }
            set { _mesh = value; _owned = value; }
        }
    }
}
