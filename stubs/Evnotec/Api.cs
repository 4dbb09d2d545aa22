// Stand-in for the processing engine's API: the API object, its in-memory scene store, the function logger (Utils) and the Algo interface.
using System;
using System.Collections.Generic;

namespace UnityEngine.Evnotec.Utils
{
    // ConfigureFunctionLogger only records what was asked, per interface and function name.
    public sealed class FunctionLogger
    {
        public readonly Dictionary<string, (bool function, bool parameters, bool executionTime)> Configured =
            new Dictionary<string, (bool, bool, bool)>();
    }

    public abstract class InterfaceBase
    {
        internal readonly API.Store Store;
        public FunctionLogger Logger { get; } = new FunctionLogger();

        internal InterfaceBase(API.Store store) { Store = store; }

        public void ConfigureFunctionLogger(string functionName, bool enableFunction = true, bool enableParameters = true, bool enableExecutionTime = true)
        {
            Logger.Configured[functionName] = (enableFunction, enableParameters, enableExecutionTime);
        }
    }
}

namespace UnityEngine.Evnotec.Algo
{
    public class AlgoInterface : Utils.InterfaceBase { internal AlgoInterface(API.Store s) : base(s) { } }
}

namespace UnityEngine.Evnotec.API
{
    using UnityEngine.Evnotec.Geom;
    using UnityEngine.Evnotec.Scene;

    // One API object owns one scene: every id (occurrences, components, joints, meshes,
    // materials, images) comes from the same counter; the root occurrence is created first (id 1).
    public class EvnotecAPI
    {
        internal readonly Store Store = new Store();
        public Core.CoreInterface Core { get; }
        public Scene.SceneInterface Scene { get; }
        public Geom.GeomInterface Geom { get; }
        public Polygonal.PolygonalInterface Polygonal { get; }
        public Material.MaterialInterface Material { get; }
        public Algo.AlgoInterface Algo { get; }

        public EvnotecAPI()
        {
            Core = new Core.CoreInterface(Store);
            Scene = new Scene.SceneInterface(Store);
            Geom = new Geom.GeomInterface(Store);
            Polygonal = new Polygonal.PolygonalInterface(Store);
            Material = new Material.MaterialInterface(Store);
            Algo = new Algo.AlgoInterface(Store);
        }
    }

    internal class Entity
    {
        public uint Id;
        public readonly OrderedDictionary<string, string> Props = new OrderedDictionary<string, string>();
        public virtual string Get(string name) => Props.TryGetValue(name, out var v) ? v : null;
        public virtual bool Has(string name) => Props.ContainsKey(name);
        public virtual void Set(string name, string value) => Props[name] = value ?? "";
    }

    internal sealed class OccurrenceEntity : Entity
    {
        public uint Parent, Prototype;
        public bool Visible = true;
        public Matrix4 Local = Matrix4.Identity();
        public readonly List<uint> Children = new List<uint>();
        public readonly List<uint> Components = new List<uint>();
        public readonly Dictionary<uint, uint> SubpartMaterials = new Dictionary<uint, uint>();

        public override string Get(string name) => name == "Visible" ? (Visible ? "True" : "False") : base.Get(name);
        public override bool Has(string name) => name == "Visible" || base.Has(name);
        public override void Set(string name, string value)
        {
            if (name == "Visible") Visible = !(value == "0" || string.Equals(value, "false", StringComparison.OrdinalIgnoreCase));
            else base.Set(name, value);
        }
    }

    // Components keep their own properties: metadata blocks add theirs, a joint component holds "Joint".
    internal sealed class ComponentEntity : Entity
    {
        public ComponentType Type;
        public uint Occurrence, Mesh, Joint;
    }

    internal sealed class JointEntity : Entity { public uint Component; }
    internal sealed class MeshEntity : Entity { public Polygonal.MeshDefinition Def; }
    internal sealed class MaterialEntity : Entity { public Material.MaterialDefinition Def; }
    internal sealed class ImageEntity : Entity { public Material.ImageDefinition Def; }

    internal sealed class Store
    {
        readonly Dictionary<uint, Entity> _entities = new Dictionary<uint, Entity>();
        uint _next = 1;
        public readonly uint Root;
        public readonly HashSet<uint> Selection = new HashSet<uint>();
        public int LockDepth;

        public Store()
        {
            var root = Add(new OccurrenceEntity());
            root.Set("Name", "Root");
            Root = root.Id;
        }

        public T Add<T>(T e) where T : Entity
        {
            e.Id = _next++;
            _entities.Add(e.Id, e);
            return e;
        }

        public bool Exists(uint id) => _entities.ContainsKey(id);
        public void Remove(uint id) { _entities.Remove(id); Selection.Remove(id); }

        public Entity Get(uint id) =>
            _entities.TryGetValue(id, out var e) ? e : throw new ArgumentException("Entity " + id + " does not exist");

        public T Get<T>(uint id) where T : Entity =>
            Get(id) as T ?? throw new ArgumentException("Entity " + id + " is not a " + typeof(T).Name.Replace("Entity", "").ToLowerInvariant());

        public OccurrenceEntity Occ(uint id) => Get<OccurrenceEntity>(id);

        public Matrix4 World(uint occurrence)
        {
            var m = Matrix4.Identity();
            for (var o = Occ(occurrence); o != null; o = o.Parent != 0 ? Occ(o.Parent) : null)
                m = Matrix4.Multiply(o.Local, m);
            return m;
        }

        public IEnumerable<uint> SubTree(uint occurrence)
        {
            var stack = new Stack<uint>();
            stack.Push(occurrence);
            while (stack.Count > 0)
            {
                var id = stack.Pop();
                yield return id;
                var children = Occ(id).Children;
                for (int i = children.Count - 1; i >= 0; i--) stack.Push(children[i]);
            }
        }
    }
}
