// Stand-in for Unity.Entities.EntityManager: per-entity component store (boxed components), structural changes, instantiation, aspects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Collections;

namespace Unity.Entities
{
    internal sealed class EntityRecord
    {
        public int Version;
        public bool Alive;
        public string Name = "";
        public readonly Dictionary<Type, Box> Components = new Dictionary<Type, Box>();
    }

    public sealed class EntityManager
    {
        readonly World m_World;
        internal readonly List<EntityRecord> m_Records = new List<EntityRecord> { null };
        readonly Queue<int> m_Free = new Queue<int>();

        internal EntityManager(World world) { m_World = world; }
        public bool IsCreated => m_World != null && m_World.IsCreated;

        // ---- records ----
        internal EntityRecord Rec(Entity e) => e.Index > 0 && e.Index < m_Records.Count && m_Records[e.Index] is { Alive: true } r && r.Version == e.Version ? r : null;
        EntityRecord RecOrThrow(Entity e) => Rec(e) ?? throw new ArgumentException($"The entity {e} does not exist. Entities must exist before use (was it destroyed, or is it a deferred command-buffer entity?).");
        internal Box TryBox(Entity e, Type t) => Rec(e) is { } r && r.Components.TryGetValue(t, out var b) ? b : null;
        internal Box GetBox(Entity e, Type t)
        {
            var r = RecOrThrow(e);
            if (t == typeof(Simulate) && !r.Components.ContainsKey(t)) return new Box<Simulate>(default);
            return r.Components.TryGetValue(t, out var b) ? b : throw new ArgumentException($"A component with type:{t.Name} has not been added to the entity {e}.");
        }
        internal Box<T> GetBox<T>(Entity e) => (Box<T>)GetBox(e, typeof(T));
        internal IEnumerable<Entity> AllEntities()
        {
            for (int i = 1; i < m_Records.Count; i++) if (m_Records[i] is { Alive: true } r) yield return new Entity { Index = i, Version = r.Version };
        }

        internal static Box NewBox(Type t, object value)
        {
            if (typeof(IBufferElementData).IsAssignableFrom(t) && t.IsValueType) return (Box)Activator.CreateInstance(typeof(BufferBox<>).MakeGenericType(t));
            if (value == null) value = t.IsValueType ? Activator.CreateInstance(t) : (t.IsAbstract || t.GetConstructor(Type.EmptyTypes) == null ? null : Activator.CreateInstance(t));
            return Box.Create(t, value);
        }

        // ---- creation / destruction ----
        public Entity CreateEntity()
        {
            int index;
            if (m_Free.Count > 0) index = m_Free.Dequeue();
            else { index = m_Records.Count; m_Records.Add(new EntityRecord()); }
            var r = m_Records[index];
            r.Version++; r.Alive = true; r.Name = ""; r.Components.Clear();
            return new Entity { Index = index, Version = r.Version };
        }

        public bool Exists(Entity entity) => Rec(entity) != null;

        public void DestroyEntity(Entity entity)
        {
            var r = Rec(entity);
            if (r == null) return;
            if (r.Components.TryGetValue(typeof(LinkedEntityGroup), out var leg))
            {
                var group = ((BufferBox<LinkedEntityGroup>)leg);
                var members = new List<Entity>();
                for (int i = 0; i < group.Count; i++) members.Add(group.Items[i].Value);
                Kill(entity);
                foreach (var m in members) if (m != entity) DestroyEntity(m);
                return;
            }
            Kill(entity);
        }
        void Kill(Entity e)
        {
            var r = Rec(e);
            if (r == null) return;
            r.Alive = false; r.Components.Clear();
            m_Free.Enqueue(e.Index);
        }

        public Entity Instantiate(Entity srcEntity)
        {
            var src = RecOrThrow(srcEntity);
            var group = new List<Entity>();
            if (src.Components.TryGetValue(typeof(LinkedEntityGroup), out var leg))
            {
                var b = (BufferBox<LinkedEntityGroup>)leg;
                for (int i = 0; i < b.Count; i++) if (Exists(b.Items[i].Value) && !group.Contains(b.Items[i].Value)) group.Add(b.Items[i].Value);
            }
            if (!group.Contains(srcEntity)) group.Insert(0, srcEntity);
            var map = new Dictionary<Entity, Entity>();
            foreach (var old in group)
            {
                var o = Rec(old);
                var n = CreateEntity();
                var nr = Rec(n);
                nr.Name = o.Name;
                foreach (var kv in o.Components) if (kv.Key != typeof(Prefab)) nr.Components[kv.Key] = kv.Value.Clone();
                map[old] = n;
            }
            if (group.Count > 1)
                foreach (var n in map.Values)
                    foreach (var box in Rec(n).Components.Values) box.Remap(x => map.TryGetValue(x, out var y) ? y : x);
            return map[srcEntity];
        }

        // ---- add / remove ----
        public bool AddComponent<T>(Entity entity) => AddComponent(entity, typeof(T));
        public bool AddComponent(Entity entity, ComponentType componentType)
        {
            var r = RecOrThrow(entity);
            var t = componentType.GetManagedType();
            if (r.Components.ContainsKey(t)) return false;
            r.Components[t] = NewBox(t, null);
            return true;
        }
        public bool AddComponentData<T>(Entity entity, T componentData) where T : IComponentData
        {
            var t = TypeOf(componentData);
            var r = RecOrThrow(entity);
            bool added = !r.Components.ContainsKey(t);
            if (added) r.Components[t] = t == typeof(T) ? new Box<T>(componentData) : Box.Create(t, componentData);
            else r.Components[t].Set(componentData);
            return added;
        }
        public void AddComponentObject(Entity entity, object componentData)
        {
            if (componentData == null) throw new ArgumentNullException(nameof(componentData));
            var t = componentData.GetType();
            var r = RecOrThrow(entity);
            if (r.Components.TryGetValue(t, out var b)) b.Set(componentData); else r.Components[t] = Box.Create(t, componentData);
        }
        public void AddSharedComponent<T>(Entity entity, T componentData) where T : struct, ISharedComponentData => AddBoxed(entity, typeof(T), componentData);
        /// <summary>
        /// Unlike Unity's AddBuffer, which keeps the elements of a buffer the entity already has,
        /// this stub always stores a new empty buffer under the type, so any existing elements are
        /// lost.
        /// </summary>
        public DynamicBuffer<T> AddBuffer<T>(Entity entity) where T : struct, IBufferElementData
        {
            var r = RecOrThrow(entity);
            var b = new BufferBox<T>();
            r.Components[typeof(T)] = b;
            return new DynamicBuffer<T>(b);
        }
        internal void AddBoxed(Entity entity, Type t, object value)
        {
            var r = RecOrThrow(entity);
            if (r.Components.TryGetValue(t, out var b)) { if (value != null) b.Set(value); }
            else r.Components[t] = NewBox(t, value);
        }
        static Type TypeOf<T>(T value) => typeof(T).IsInterface || typeof(T).IsAbstract ? value.GetType() : typeof(T);

        public bool RemoveComponent(Entity entity, ComponentType type) { var r = Rec(entity); return r != null && r.Components.Remove(type.GetManagedType()); }

        // ---- access ----
        public bool HasComponent<T>(Entity entity) => HasComponent(entity, typeof(T));
        public bool HasComponent(Entity entity, ComponentType type)
        {
            var r = Rec(entity);
            return r != null && (r.Components.ContainsKey(type.GetManagedType()) || type.GetManagedType() == typeof(Simulate));
        }
        public T GetComponentData<T>(Entity entity) => (T)GetBox(entity, typeof(T)).Get();
        public void SetComponentData<T>(Entity entity, T componentData) where T : IComponentData
        {
            var b = GetBox(entity, TypeOf(componentData));
            if (b is Box<T> bt) bt.Value = componentData; else b.Set(componentData);
        }
        public T GetComponentObject<T>(Entity entity) => (T)GetBox(entity, typeof(T)).Get();
        public DynamicBuffer<T> GetBuffer<T>(Entity entity, bool isReadOnly = false) where T : struct, IBufferElementData => new DynamicBuffer<T>((BufferBox<T>)GetBox(entity, typeof(T)));

        // ---- names, listing, queries ----
        public string GetName(Entity entity) => Rec(entity)?.Name ?? "";
        public void SetName(Entity entity, string name) => RecOrThrow(entity).Name = name ?? "";
        /// <summary>
        /// The allocator argument is ignored in this stub, while Unity allocates the returned array
        /// with it.
        /// </summary>
        public NativeArray<Entity> GetAllEntities(Allocator allocator = Allocator.Temp) => new NativeArray<Entity>(AllEntities().ToArray());
        /// <summary>
        /// The allocator argument is ignored in this stub, unlike Unity, which allocates the
        /// returned array with it.
        /// </summary>
        public NativeArray<ComponentType> GetComponentTypes(Entity entity, Allocator allocator = Allocator.Temp) =>
            new NativeArray<ComponentType>(RecOrThrow(entity).Components.Keys.Select(t => new ComponentType(t)).ToArray());

        public EntityQuery CreateEntityQuery(params ComponentType[] requiredComponents) => new EntityQuery(this, QueryDesc.From(requiredComponents));

        internal bool Matches(Entity e, QueryDesc q) => Rec(e) is { } r && Matches(r, q);
        internal static bool Matches(EntityRecord r, QueryDesc q)
        {
            bool ignoreEnabled = (q.Options & EntityQueryOptions.IgnoreComponentEnabledState) != 0;
            bool Has(Type t)
            {
                if (t == typeof(Simulate)) return true;
                return r.Components.TryGetValue(t, out var b) && (ignoreEnabled || b.Enabled);
            }
            if ((q.Options & EntityQueryOptions.IncludePrefab) == 0 && r.Components.ContainsKey(typeof(Prefab)) && !q.All.Contains(typeof(Prefab))) return false;
            if ((q.Options & EntityQueryOptions.IncludeDisabledEntities) == 0 && r.Components.ContainsKey(typeof(Disabled)) && !q.All.Contains(typeof(Disabled))) return false;
            foreach (var t in q.All) if (!Has(t)) return false;
            foreach (var t in q.None) if (Has(t)) return false;
            if (q.Any.Count > 0 && !q.Any.Any(Has)) return false;
            return true;
        }
        internal List<Entity> Query(QueryDesc q)
        {
            var list = new List<Entity>();
            for (int i = 1; i < m_Records.Count; i++)
                if (m_Records[i] is { Alive: true } r && Matches(r, q)) list.Add(new Entity { Index = i, Version = r.Version });
            return list;
        }
    }

    /// <summary>Deep-enough copies and entity remapping of component values (instantiate, command-buffer playback).</summary>
    internal static class EntityRemap
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly MethodInfo s_Memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public static object CloneValue(object v)
        {
            if (v == null || v.GetType().IsValueType || v is UnityEngine.Object) return v;
            if (v is ICloneable c) return c.Clone();
            return s_Memberwise.Invoke(v, null);
        }

        /// <summary>Fields (direct or inside nested structs) that hold entities; null when none.</summary>
        static FieldInfo[] EntityFields(Type t)
        {
            if (t == null || !t.IsValueType || t.IsPrimitive || t.IsEnum || t == typeof(Entity)) return null;
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(t, out var f)) return f;
                s_Fields[t] = null; // guards recursion
                var list = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(x => x.FieldType == typeof(Entity) || EntityFields(x.FieldType) != null).ToArray();
                return s_Fields[t] = list.Length == 0 ? null : list;
            }
        }
        public static bool HasEntities(Type t) => EntityFields(t) != null;
        public static object Remap(object boxedStruct, Func<Entity, Entity> map)
        {
            var fields = boxedStruct == null ? null : EntityFields(boxedStruct.GetType());
            if (fields == null) return boxedStruct;
            foreach (var f in fields)
            {
                var v = f.GetValue(boxedStruct);
                f.SetValue(boxedStruct, v is Entity e ? map(e) : Remap(v, map));
            }
            return boxedStruct;
        }
    }

    /// <summary>Builds aspect structs by filling their readonly fields (RefRW/RefRO, Entity, buffers, nested aspects).</summary>
    internal static class Aspects
    {
        static readonly Dictionary<Type, List<Type>> s_Required = new Dictionary<Type, List<Type>>();
        public static bool IsAspect(Type t) => t.IsValueType && typeof(IAspect).IsAssignableFrom(t);
        static FieldInfo[] Fields(Type t) => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        public static List<Type> Required(Type aspect)
        {
            lock (s_Required)
            {
                if (s_Required.TryGetValue(aspect, out var r)) return r;
                r = new List<Type>();
                foreach (var f in Fields(aspect))
                {
                    if (f.IsDefined(typeof(OptionalAttribute))) continue;
                    var ft = f.FieldType;
                    if (IsAspect(ft)) r.AddRange(Required(ft));
                    else if (ft.IsGenericType && (ft.GetGenericTypeDefinition() == typeof(RefRW<>) || ft.GetGenericTypeDefinition() == typeof(RefRO<>)
                        || ft.GetGenericTypeDefinition() == typeof(DynamicBuffer<>)))
                        r.Add(ft.GetGenericArguments()[0]);
                }
                return s_Required[aspect] = r.Distinct().ToList();
            }
        }

        public static object Create(Type aspect, EntityManager em, Entity e)
        {
            object a = Activator.CreateInstance(aspect);
            foreach (var f in Fields(aspect))
            {
                var ft = f.FieldType;
                if (ft == typeof(Entity)) f.SetValue(a, e);
                else if (IsAspect(ft)) f.SetValue(a, Create(ft, em, e));
                else if (ft.IsGenericType)
                {
                    var def = ft.GetGenericTypeDefinition();
                    var box = em.TryBox(e, ft.GetGenericArguments()[0]);
                    if (box == null) continue;
                    if (def == typeof(RefRW<>) || def == typeof(RefRO<>))
                        f.SetValue(a, Activator.CreateInstance(ft, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { box }, null));
                    else if (def == typeof(DynamicBuffer<>)) f.SetValue(a, box.Get());
                }
            }
            return a;
        }
    }
}
