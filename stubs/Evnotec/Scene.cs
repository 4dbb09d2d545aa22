// Stand-in for the processing engine's API: Scene (occurrence tree, components, prototypes, metadata, joints, packed trees).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Evnotec.Scene
{
    using UnityEngine.Evnotec.API;
    using UnityEngine.Evnotec.Core;
    using UnityEngine.Evnotec.Geom;

    public enum ComponentType { Mesh, Metadata, Joint }
    public enum PropertyType { }
    public enum VisibilityMode { AllOccurrences, VisibleOccurrences }

    public class OccurrenceList : TypedList<uint> { public OccurrenceList() { } public OccurrenceList(uint[] a) : base(a) { } }
    public class ComponentList : TypedList<uint> { public ComponentList() { } public ComponentList(uint[] a) : base(a) { } }
    public class MetadataList : TypedList<uint> { public MetadataList() { } public MetadataList(uint[] a) : base(a) { } }
    public class JointList : TypedList<uint> { public JointList() { } public JointList(int n) : base(n) { } public JointList(uint[] a) : base(a) { } }
    public class MetadataDefinitionList : TypedList<MetadataDefinition> { public MetadataDefinitionList() { } public MetadataDefinitionList(int n) : base(n) { } }
    public class JointDefinitionList : TypedList<JointDefinition> { public JointDefinitionList() { } public JointDefinitionList(int n) : base(n) { } }

    // The properties of one metadata component, in the order they were added.
    public class MetadataDefinition { public PropertyValueList _base = new PropertyValueList(); }

    // id: the joint; jointComponent: the joint component holding it; rootJoint: the joint of the
    // topmost ancestor occurrence (itself included) that has a joint component.
    public struct JointDefinition { public uint id, jointComponent, rootJoint; }

    // A subtree flattened depth first: index 0 is the root (parent -1); parents are indices; each
    // occurrence's local matrix is transformMatrices[transformIndices[i]]; visibles 1 shown, 0 hidden.
    public class PackedTree
    {
        public OccurrenceList occurrences = new OccurrenceList();
        public IntList parents = new IntList();
        public StringList names = new StringList();
        public IntList visibles = new IntList();
        public IntList transformIndices = new IntList();
        public Matrix4List transformMatrices = new Matrix4List();
    }

    public class SceneInterface : Utils.InterfaceBase
    {
        internal SceneInterface(Store s) : base(s) { }

        public uint GetRoot() => Store.Root;

        public uint CreateOccurrence(string name, uint parent = 0)
        {
            var p = Store.Occ(parent != 0 ? parent : Store.Root);
            var o = Store.Add(new OccurrenceEntity { Parent = p.Id });
            o.Set("Name", name ?? "");
            p.Children.Add(o.Id);
            return o.Id;
        }

        public uint GetParent(uint occurrence) => Store.Occ(occurrence).Parent;
        public OccurrenceList GetChildren(uint occurrence) => new OccurrenceList(Store.Occ(occurrence).Children.ToArray());

        public void SetParent(uint occurrence, uint parent)
        {
            var o = Store.Occ(occurrence);
            var p = Store.Occ(parent != 0 ? parent : Store.Root);
            if (o.Id == Store.Root || Store.SubTree(o.Id).Contains(p.Id))
                throw new ArgumentException("Cannot move occurrence " + occurrence + " under " + p.Id);
            if (o.Parent != 0) Store.Occ(o.Parent).Children.Remove(o.Id);
            o.Parent = p.Id;
            p.Children.Add(o.Id);
        }

        public Matrix4 GetLocalMatrix(uint occurrence) => Store.Occ(occurrence).Local.Clone();
        public void SetLocalMatrix(uint occurrence, Matrix4 matrix) => Store.Occ(occurrence).Local = matrix?.Clone() ?? Matrix4.Identity();

        public void Show(uint occurrence) => Store.Occ(occurrence).Visible = true;
        public void Hide(uint occurrence) => Store.Occ(occurrence).Visible = false;
        public void ClearSelection() => Store.Selection.Clear();

        // Deletes each occurrence with its subtree and components. The scene root stays: deleting it empties it.
        public void DeleteOccurrences(OccurrenceList occurrences)
        {
            foreach (var id in occurrences.list)
            {
                if (!Store.Exists(id)) continue;
                var o = Store.Occ(id);
                if (id == Store.Root) { foreach (var c in o.Children.ToArray()) Delete(c); continue; }
                Delete(id);
            }
        }

        void Delete(uint id)
        {
            var o = Store.Occ(id);
            if (o.Parent != 0 && Store.Exists(o.Parent)) Store.Occ(o.Parent).Children.Remove(id);
            foreach (var sub in Store.SubTree(id).ToArray())
            {
                foreach (var c in Store.Occ(sub).Components)
                {
                    var comp = Store.Get<ComponentEntity>(c);
                    if (comp.Joint != 0) Store.Remove(comp.Joint);
                    Store.Remove(c);
                }
                Store.Remove(sub);
            }
        }

        public PackedTree GetSubTree(uint root, VisibilityMode visibilityMode = VisibilityMode.AllOccurrences, int depth = -1)
        {
            var t = new PackedTree();
            var occ = new List<uint>(); var parents = new List<int>(); var names = new List<string>();
            var vis = new List<int>(); var idx = new List<int>(); var mats = new List<Matrix4>();
            void Walk(uint id, int parent, int level)
            {
                var o = Store.Occ(id);
                if (visibilityMode == VisibilityMode.VisibleOccurrences && !o.Visible) return;
                int me = occ.Count;
                occ.Add(id); parents.Add(parent); names.Add(o.Get("Name") ?? ""); vis.Add(o.Visible ? 1 : 0);
                int m = mats.FindIndex(x => x.SameAs(o.Local));
                if (m < 0) { m = mats.Count; mats.Add(o.Local.Clone()); }
                idx.Add(m);
                if (depth >= 0 && level >= depth) return;
                foreach (var c in o.Children) Walk(c, me, level + 1);
            }
            Walk(root, -1, 0);
            t.occurrences.list = occ.ToArray(); t.parents.list = parents.ToArray(); t.names.list = names.ToArray();
            t.visibles.list = vis.ToArray(); t.transformIndices.list = idx.ToArray(); t.transformMatrices.list = mats.ToArray();
            return t;
        }

        // ---- components ----
        public uint AddComponent(uint occurrence, ComponentType componentType)
        {
            var o = Store.Occ(occurrence);
            var c = Store.Add(new ComponentEntity { Type = componentType, Occurrence = o.Id });
            if (componentType == ComponentType.Joint)
            {
                c.Joint = Store.Add(new JointEntity { Component = c.Id }).Id;
                c.Set("Joint", c.Joint.ToString());
            }
            o.Components.Add(c.Id);
            return c.Id;
        }

        // Own components, then (followPrototypes) those of the prototype chain whose type the occurrence
        // lacks; joint components are never lent (a joint is one node of a skeleton).
        public ComponentList ListComponents(uint occurrence, bool followPrototypes = true)
        {
            var result = new List<uint>(Store.Occ(occurrence).Components);
            var seen = new HashSet<uint> { occurrence };
            for (var p = Store.Occ(occurrence).Prototype; followPrototypes && p != 0 && Store.Exists(p) && seen.Add(p); p = Store.Occ(p).Prototype)
            {
                var own = result.Select(c => Store.Get<ComponentEntity>(c).Type).ToHashSet();
                result.AddRange(Store.Occ(p).Components.Where(c => Store.Get<ComponentEntity>(c).Type is var t && t != ComponentType.Joint && !own.Contains(t)));
            }
            return new ComponentList(result.ToArray());
        }

        public bool HasComponent(uint occurrence, ComponentType componentType, bool followPrototypes = true) =>
            GetComponent(occurrence, componentType, followPrototypes) != 0;

        public uint GetComponent(uint occurrence, ComponentType componentType, bool followPrototypes = true) =>
            ListComponents(occurrence, followPrototypes).list.FirstOrDefault(c => Store.Get<ComponentEntity>(c).Type == componentType);

        public ComponentType GetComponentType(uint component) => Store.Get<ComponentEntity>(component).Type;
        public uint GetComponentOccurrence(uint component) => Store.Get<ComponentEntity>(component).Occurrence;

        public void SetPrototype(uint occurrence, uint prototype)
        {
            var o = Store.Occ(occurrence);
            if (prototype != 0) Store.Occ(prototype);
            o.Prototype = prototype;
        }

        // ---- parts ----
        public void SetPartMesh(uint part, uint mesh)
        {
            var c = Part(part);
            Store.Get<MeshEntity>(mesh);
            c.Mesh = mesh;
        }

        public uint GetPartMesh(uint part) => Part(part).Mesh;

        ComponentEntity Part(uint id)
        {
            var c = Store.Get<ComponentEntity>(id);
            return c.Type == ComponentType.Mesh ? c : throw new ArgumentException("Component " + id + " is not a part");
        }

        public void SetSubpartMaterial(uint occurrence, uint subpartIndex, uint material)
        {
            if (material != 0) Store.Get<MaterialEntity>(material);
            Store.Occ(occurrence).SubpartMaterials[subpartIndex] = material;
        }

        // The occurrence's own material for that subpart, else its prototype chain's, else 0.
        public uint GetSubpartMaterial(uint occurrence, uint subpartIndex)
        {
            var seen = new HashSet<uint>();
            for (var o = Store.Occ(occurrence); o != null && seen.Add(o.Id); o = o.Prototype != 0 && Store.Exists(o.Prototype) ? Store.Occ(o.Prototype) : null)
                if (o.SubpartMaterials.TryGetValue(subpartIndex, out var m) && m != 0) return m;
            return 0;
        }

        // Materials set on a mesh's surface patches (dressed polys) become the subpart materials of
        // every occurrence in the subtree that shows that mesh and has none of its own there.
        public void TransferMaterialsOnPatches(uint root)
        {
            foreach (var id in Store.SubTree(root).ToArray())
            {
                var part = GetComponent(id, ComponentType.Mesh, true);
                if (part == 0 || Part(part).Mesh == 0) continue;
                var polys = Store.Get<MeshEntity>(Part(part).Mesh).Def.dressedPolys;
                for (int i = 0; i < polys.length; i++)
                    if (polys[i].material != 0 && Store.Exists(polys[i].material) && GetSubpartMaterial(id, (uint)i) == 0)
                        Store.Occ(id).SubpartMaterials[(uint)i] = polys[i].material;
            }
        }

        // Parts carry no transform of their own here (meshes are in occurrence space): nothing to reset.
        public void ResetPartTransform(uint root) => Store.Occ(root);

        // World-space box of the meshes under the occurrences (zero box when there is none).
        public AABB GetAABB(OccurrenceList occurrences)
        {
            bool any = false;
            var lo = new Point3(double.MaxValue, double.MaxValue, double.MaxValue);
            var hi = new Point3(double.MinValue, double.MinValue, double.MinValue);
            foreach (var root in occurrences.list)
                foreach (var id in Store.SubTree(root))
                {
                    var part = GetComponent(id, ComponentType.Mesh, true);
                    if (part == 0 || Part(part).Mesh == 0) continue;
                    var def = Store.Get<MeshEntity>(Part(part).Mesh).Def;
                    var world = Store.World(id);
                    foreach (var list in new[] { def.vertices, def.points })
                        foreach (var v in list.list)
                        {
                            var p = world.TransformPoint(v);
                            lo = new Point3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
                            hi = new Point3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
                            any = true;
                        }
                }
            return any ? new AABB(lo, hi) : new AABB();
        }

        // ---- metadata ----
        public void AddMetadataBlock(uint metadata, StringList propertyNames, StringList propertyValues)
        {
            var c = Store.Get<ComponentEntity>(metadata);
            if (c.Type != ComponentType.Metadata) throw new ArgumentException("Component " + metadata + " is not a metadata");
            if (propertyNames.length != propertyValues.length) throw new ArgumentException("Names and values differ in count");
            for (int i = 0; i < propertyNames.length; i++) c.Set(propertyNames[i], propertyValues[i]);
        }

        public MetadataDefinitionList GetMetadatasDefinitions(MetadataList metadatas)
        {
            var r = new MetadataDefinitionList(metadatas.length);
            for (int i = 0; i < r.length; i++)
            {
                var c = Store.Get<ComponentEntity>(metadatas[i]);
                r[i] = new MetadataDefinition { _base = new PropertyValueList(c.Props.Select(p => new PropertyValue(p.Key, p.Value)).ToArray()) };
            }
            return r;
        }

        // ---- joints ----
        public JointDefinitionList GetJointDefinitions(JointList joints)
        {
            var r = new JointDefinitionList(joints.length);
            for (int i = 0; i < r.length; i++)
            {
                var j = Store.Get<JointEntity>(joints[i]);
                uint root = j.Id;
                for (var o = Store.Get<ComponentEntity>(j.Component).Occurrence; o != 0; o = Store.Occ(o).Parent)
                {
                    var jc = Store.Occ(o).Components.FirstOrDefault(c => Store.Get<ComponentEntity>(c).Type == ComponentType.Joint);
                    if (jc != 0) root = Store.Get<ComponentEntity>(jc).Joint;
                }
                r[i] = new JointDefinition { id = j.Id, jointComponent = j.Component, rootJoint = root };
            }
            return r;
        }
    }
}
