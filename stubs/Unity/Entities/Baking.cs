// Stand-in for Unity.Entities baking: Baker<T>, TransformUsageFlags, the engine's own transform baking and prefab baking, run by BakingHost.Bake.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace Unity.Entities
{
    /// <summary>
    /// Renderable (1) is missing from this enum, unlike Unity.Entities, whose TransformUsageFlags
    /// includes it.
    /// </summary>
    [Flags]
    public enum TransformUsageFlags { None = 0, Dynamic = 2, WorldSpace = 4, NonUniformScale = 8, ManualOverride = 16 }

    public abstract class IBaker
    {
        internal BakeContext m_Ctx;
        internal GameObject m_GameObject;
        internal abstract Type AuthoringType { get; }
        internal abstract void InvokeBake(Component authoring);
        EntityManager EM => m_Ctx.EM;

        public Entity GetEntity(TransformUsageFlags flags) => m_Ctx.EntityFor(m_GameObject, flags);
        public Entity GetEntity(GameObject authoring, TransformUsageFlags flags) => authoring == null ? Entity.Null : m_Ctx.EntityFor(authoring, flags);
        public Entity CreateAdditionalEntity(TransformUsageFlags transformUsageFlags, bool bakingOnlyEntity = false, string entityName = "")
        {
            var e = EM.CreateEntity();
            EM.SetName(e, string.IsNullOrEmpty(entityName) ? m_GameObject.name : entityName);
            if (m_Ctx.IsPrefabObject(m_GameObject)) m_Ctx.AddToPrefab(m_GameObject, e);
            if (bakingOnlyEntity) m_Ctx.BakingOnly.Add(e);
            m_Ctx.Additional.Add((m_GameObject, e, transformUsageFlags));
            return e;
        }

        void Added(Entity e, Type t)
        {
            if (EM.HasComponent(e, t)) UnityEngine.Debug.LogError($"Baking error: Attempt to add duplicate component {t.Name} for Baker {GetType().Name} with authoring component {AuthoringType.Name}.");
        }
        public void AddComponent<T>(Entity entity) { Added(entity, typeof(T)); EM.AddComponent(entity, typeof(T)); }
        public void AddComponent<T>(Entity entity, in T component) where T : IComponentData { Added(entity, typeof(T)); EM.AddComponentData(entity, component); }
        public void AddComponentObject<T>(Entity entity, T component) where T : class { Added(entity, component.GetType()); EM.AddComponentObject(entity, component); }
        public void AddSharedComponent<T>(Entity entity, T component) where T : struct, ISharedComponentData => EM.AddSharedComponent(entity, component);
        public DynamicBuffer<T> AddBuffer<T>(Entity entity) where T : struct, IBufferElementData { Added(entity, typeof(T)); return EM.AddBuffer<T>(entity); }
    }

    public abstract class Baker<TAuthoringType> : IBaker where TAuthoringType : Component
    {
        public abstract void Bake(TAuthoringType authoring);
        internal override Type AuthoringType => typeof(TAuthoringType);
        internal override void InvokeBake(Component authoring) => Bake((TAuthoringType)authoring);
    }

    /// <summary>Hands GameObjects to baking, as the engine does for a subscene.</summary>
    public static class BakingHost
    {
        static readonly Dictionary<World, Dictionary<GameObject, Entity>> s_Baked = new Dictionary<World, Dictionary<GameObject, Entity>>();

        /// <summary>Runs every baker over the roots and their descendants, and over the prefabs they reference (baked once each as prefab entities).</summary>
        public static void Bake(World world, params GameObject[] roots)
        {
            if (!s_Baked.TryGetValue(world, out var prefabs)) s_Baked[world] = prefabs = new Dictionary<GameObject, Entity>();
            new BakeContext(world, prefabs).Run(roots.Where(r => r != null).ToArray());
        }

        /// <summary>The entity a GameObject was baked into in this world (Entity.Null if none).</summary>
        public static Entity GetEntity(World world, GameObject gameObject) =>
            gameObject != null && s_Baked.TryGetValue(world, out var map) && map.TryGetValue(gameObject, out var e) && world.EntityManager.Exists(e) ? e : Entity.Null;

        internal static void Forget(World world) => s_Baked.Remove(world);
    }

    internal sealed class BakeContext
    {
        static List<Type> s_BakerTypes;
        static int s_AssemblyCount;
        readonly World m_World;
        readonly Dictionary<GameObject, Entity> m_Known;   // every object baked into this world (scene objects and prefabs)
        readonly Dictionary<GameObject, Entity> m_Primary = new Dictionary<GameObject, Entity>();
        readonly Dictionary<GameObject, TransformUsageFlags> m_Flags = new Dictionary<GameObject, TransformUsageFlags>();
        readonly HashSet<GameObject> m_Scene = new HashSet<GameObject>();
        readonly Dictionary<GameObject, GameObject> m_PrefabRoot = new Dictionary<GameObject, GameObject>();
        readonly Dictionary<GameObject, List<Entity>> m_PrefabGroup = new Dictionary<GameObject, List<Entity>>();
        readonly Queue<GameObject> m_PrefabQueue = new Queue<GameObject>();
        readonly Dictionary<Type, IBaker> m_Bakers = new Dictionary<Type, IBaker>();
        internal readonly List<Entity> BakingOnly = new List<Entity>();
        internal readonly List<(GameObject go, Entity e, TransformUsageFlags flags)> Additional = new List<(GameObject, Entity, TransformUsageFlags)>();
        readonly List<Entity> m_Created = new List<Entity>();
        internal EntityManager EM => m_World.EntityManager;

        public BakeContext(World world, Dictionary<GameObject, Entity> known) { m_World = world; m_Known = known; }

        internal static IEnumerable<GameObject> Descendants(GameObject go, bool recursive = true)
        {
            yield return go;
            var t = go.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                var c = t.GetChild(i).gameObject;
                if (recursive) foreach (var d in Descendants(c)) yield return d; else yield return c;
            }
        }

        internal bool IsPrefabObject(GameObject go) => m_PrefabRoot.ContainsKey(go);
        internal void AddToPrefab(GameObject go, Entity e) => m_PrefabGroup[m_PrefabRoot[go]].Add(e);

        Entity NewEntity(GameObject go)
        {
            var e = EM.CreateEntity();
            EM.SetName(e, go.name);
            m_Primary[go] = e;
            m_Known[go] = e;
            m_Flags[go] = TransformUsageFlags.None;
            m_Created.Add(e);
            return e;
        }

        internal Entity EntityFor(GameObject go, TransformUsageFlags flags)
        {
            if (!m_Primary.TryGetValue(go, out var e))
            {
                if (m_Known.TryGetValue(go, out e) && EM.Exists(e)) return e;   // a prefab baked by an earlier Bake call
                RegisterPrefab(go);
                e = m_Primary[go];
            }
            m_Flags[go] |= flags;
            return e;
        }

        void RegisterPrefab(GameObject root)
        {
            var group = new List<Entity>();
            m_PrefabGroup[root] = group;
            foreach (var go in Descendants(root))
            {
                m_PrefabRoot[go] = root;
                group.Add(NewEntity(go));
            }
            m_PrefabQueue.Enqueue(root);
        }

        public void Run(GameObject[] roots)
        {
            var scene = roots.SelectMany(r => Descendants(r)).Distinct().ToList();
            foreach (var go in scene) { m_Scene.Add(go); NewEntity(go); }
            foreach (var go in scene) RunBakers(go);
            while (m_PrefabQueue.Count > 0)
            {
                var root = m_PrefabQueue.Dequeue();
                var objs = Descendants(root).ToList();
                foreach (var go in objs) RunBakers(go);
                pendingPrefabs.Add((root, objs));
            }
            ApplyTransforms(scene, null);
            foreach (var go in scene) if (!go.activeInHierarchy) EM.AddComponent<Disabled>(m_Primary[go]);
            foreach (var (root, objs) in pendingPrefabs)
            {
                ApplyTransforms(objs, root);
                var group = m_PrefabGroup[root];
                foreach (var e in group) EM.AddComponent<Prefab>(e);
                if (group.Count > 1 || root.GetComponent<Unity.Entities.Hybrid.Baking.LinkedEntityGroupAuthoring>() != null)
                {
                    var leg = EM.AddBuffer<LinkedEntityGroup>(m_Primary[root]);
                    foreach (var e in group) leg.Add(e);
                }
            }
            foreach (var go in scene) if (go.GetComponent<Unity.Entities.Hybrid.Baking.LinkedEntityGroupAuthoring>() != null)
            {
                var leg = EM.AddBuffer<LinkedEntityGroup>(m_Primary[go]);
                foreach (var d in Descendants(go)) leg.Add(m_Primary[d]);
            }
            // baking-only data does not reach the runtime world
            foreach (var e in m_Created.Concat(BakingOnly).Distinct().ToList())
            {
                if (BakingOnly.Contains(e)) { EM.DestroyEntity(e); continue; }
                var rec = EM.Rec(e);
                if (rec == null) continue;
                foreach (var t in rec.Components.Keys.ToList())
                    if (t.IsDefined(typeof(TemporaryBakingTypeAttribute), false) || t.IsDefined(typeof(BakingTypeAttribute), false)) rec.Components.Remove(t);
            }
        }
        readonly List<(GameObject root, List<GameObject> objs)> pendingPrefabs = new List<(GameObject, List<GameObject>)>();

        void RunBakers(GameObject go)
        {
            foreach (var c in go.GetComponents<Component>())
            {
                if (c == null) continue;
                foreach (var bt in BakerTypes())
                {
                    if (!m_Bakers.TryGetValue(bt, out var baker)) m_Bakers[bt] = baker = (IBaker)Activator.CreateInstance(bt, true);
                    var at = baker.AuthoringType;
                    if (at != c.GetType() && !(bt.IsDefined(typeof(BakeDerivedTypesAttribute), true) && at.IsInstanceOfType(c))) continue;
                    baker.m_Ctx = this; baker.m_GameObject = go;
                    try { baker.InvokeBake(c); }
                    catch (Exception e) { UnityEngine.Debug.LogException(e); }
                }
            }
        }

        static List<Type> BakerTypes()
        {
            int n = AppDomain.CurrentDomain.GetAssemblies().Length;
            if (s_BakerTypes != null && n == s_AssemblyCount) return s_BakerTypes;
            s_AssemblyCount = n;
            return s_BakerTypes = TypeScan.AllTypes()
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(IBaker).IsAssignableFrom(t))
                .OrderBy(t => t.FullName, StringComparer.Ordinal).ToList();
        }

        /// <summary>The engine's transform baking: LocalTransform/LocalToWorld (and Parent under a baked parent) per TransformUsageFlags.</summary>
        void ApplyTransforms(List<GameObject> objs, GameObject prefabRoot)
        {
            var set = new HashSet<GameObject>(objs);
            bool InSet(GameObject g) => g != null && set.Contains(g);
            GameObject ParentOf(GameObject g) => g.transform.parent == null ? null : g.transform.parent.gameObject;
            foreach (var go in objs)
                if ((m_Flags[go] & TransformUsageFlags.Dynamic) != 0 && (m_Flags[go] & TransformUsageFlags.WorldSpace) == 0)
                    for (var p = ParentOf(go); InSet(p) && go != prefabRoot; p = ParentOf(p))
                    {
                        if ((m_Flags[p] & TransformUsageFlags.Dynamic) != 0) break;
                        m_Flags[p] |= TransformUsageFlags.Dynamic;
                        if (p == prefabRoot) break;
                    }
            foreach (var go in objs) AddTransform(go, m_Primary[go], m_Flags[go], InSet(ParentOf(go)) && go != prefabRoot);
            foreach (var (go, e, f) in Additional) if (set.Contains(go)) AddTransform(go, e, f, InSet(ParentOf(go)) && go != prefabRoot);
        }

        void AddTransform(GameObject go, Entity e, TransformUsageFlags f, bool parentBaked)
        {
            if (f == TransformUsageFlags.None || (f & TransformUsageFlags.ManualOverride) != 0) return;
            var t = go.transform;
            bool parented = (f & TransformUsageFlags.Dynamic) != 0 && (f & TransformUsageFlags.WorldSpace) == 0 && parentBaked;
            float3 pos = parented ? (float3)t.localPosition : (float3)t.position;
            quaternion rot = parented ? (quaternion)t.localRotation : (quaternion)t.rotation;
            float3 scale = parented ? (float3)t.localScale : (float3)t.lossyScale;
            bool uniform = math.abs(scale.x - scale.y) < 1e-5f && math.abs(scale.x - scale.z) < 1e-5f && (f & TransformUsageFlags.NonUniformScale) == 0;
            if (!EM.HasComponent<LocalTransform>(e)) EM.AddComponentData(e, new LocalTransform { Position = pos, Rotation = rot, Scale = uniform ? scale.x : 1f });
            if (!uniform && !EM.HasComponent<PostTransformMatrix>(e)) EM.AddComponentData(e, new PostTransformMatrix { Value = float4x4.Scale(scale) });
            if (parented && !EM.HasComponent<Parent>(e)) EM.AddComponentData(e, new Parent { Value = m_Primary[t.parent.gameObject] });
            if (!EM.HasComponent<LocalToWorld>(e))
                EM.AddComponentData(e, new LocalToWorld { Value = float4x4.TRS((float3)t.position, (quaternion)t.rotation, (float3)t.lossyScale) });
        }
    }
}

namespace Unity.Entities.Hybrid.Baking
{
    /// <summary>Puts the object and all its descendants in one LinkedEntityGroup when baked.</summary>
    public class LinkedEntityGroupAuthoring : MonoBehaviour { }
}
