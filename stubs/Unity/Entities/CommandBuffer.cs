// Stand-in for Unity.Entities.EntityCommandBuffer: recorded structural changes played back later, with deferred entities and a sort-keyed parallel writer.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Jobs;

namespace Unity.Entities
{
    public enum PlaybackPolicy { SinglePlayback, MultiPlayback }

    public struct EntityCommandBuffer : IDisposable
    {
        sealed class Data
        {
            public readonly List<(int sortKey, int seq, Action<EntityManager, Dictionary<Entity, Entity>> cmd)> Commands = new List<(int, int, Action<EntityManager, Dictionary<Entity, Entity>>)>();
            public int NextDeferred;
            public bool PlayedBack;
            public PlaybackPolicy Policy;
        }
        Data m_Data;

        public EntityCommandBuffer(Allocator allocator) : this(allocator, PlaybackPolicy.SinglePlayback) { }
        public EntityCommandBuffer(Allocator allocator, PlaybackPolicy playbackPolicy) { m_Data = new Data { Policy = playbackPolicy }; }
        public bool IsCreated => m_Data != null;
        public bool IsEmpty => m_Data.Commands.Count == 0;
        public bool ShouldPlayback { get; set; }
        public void Dispose() { m_Data = null; }
        public JobHandle Dispose(JobHandle inputDeps) { m_Data = null; return inputDeps; }

        void Add(int sortKey, Action<EntityManager, Dictionary<Entity, Entity>> cmd)
        {
            if (m_Data == null) throw new InvalidOperationException("The EntityCommandBuffer has not been created or has been disposed.");
            m_Data.Commands.Add((sortKey, m_Data.Commands.Count, cmd));
        }
        Entity NewDeferred() => new Entity { Index = -(++m_Data.NextDeferred), Version = -1 };
        static Entity Resolve(Dictionary<Entity, Entity> map, Entity e) => e.Index < 0 ? (map.TryGetValue(e, out var r) ? r : throw new InvalidOperationException("A deferred entity from this command buffer was used before it was created.")) : e;
        static T Fix<T>(Dictionary<Entity, Entity> map, T value)
        {
            if (value == null || map.Count == 0 || !EntityRemap.HasEntities(value.GetType())) return value;
            return (T)EntityRemap.Remap(value, e => e.Index < 0 && map.TryGetValue(e, out var r) ? r : e);
        }

        // ---- recording (main thread; sort key 0) ----
        public Entity CreateEntity() => CreateEntity(int.MinValue, null);
        public void SetName(Entity e, string name) => Add(int.MinValue, (em, map) => em.SetName(Resolve(map, e), name));
        internal Entity CreateEntity(int key, ComponentType[] types)
        {
            var d = NewDeferred();
            Add(key, (em, map) => map[d] = types == null ? em.CreateEntity() : em.CreateEntity(types));
            return d;
        }
        public Entity Instantiate(Entity e) => Instantiate(int.MinValue, e);
        internal Entity Instantiate(int key, Entity e)
        {
            var d = NewDeferred();
            Add(key, (em, map) => map[d] = em.Instantiate(Resolve(map, e)));
            return d;
        }
        public void DestroyEntity(Entity e) => DestroyEntity(int.MinValue, e);
        internal void DestroyEntity(int key, Entity e) => Add(key, (em, map) => em.DestroyEntity(Resolve(map, e)));
        public void DestroyEntity(NativeArray<Entity> entities) { foreach (var e in entities.ToArray()) DestroyEntity(e); }
        public void DestroyEntity(EntityQuery query) => Add(int.MinValue, (em, map) => em.DestroyEntity(query));

        public void AddComponent<T>(Entity e, T component) => AddComponent(int.MinValue, e, component);
        internal void AddComponent<T>(int key, Entity e, T component)
        {
            if (component is Type asType) { AddComponent(key, e, (ComponentType)asType); return; }
            var t = component == null || (!typeof(T).IsInterface && !typeof(T).IsAbstract) ? typeof(T) : component.GetType();
            Add(key, (em, map) => em.AddBoxed(Resolve(map, e), t, Fix(map, component)));
        }
        public void AddComponent<T>(Entity e) => AddComponent(e, (ComponentType)typeof(T));
        public void AddComponent(Entity e, ComponentType type) => AddComponent(int.MinValue, e, type);
        internal void AddComponent(int key, Entity e, ComponentType type) => Add(key, (em, map) => em.AddComponent(Resolve(map, e), type));
        public void AddComponent<T>(EntityQuery query) => Add(int.MinValue, (em, map) => em.AddComponent<T>(query));
        public void AddComponentObject(Entity e, object componentObject) => Add(int.MinValue, (em, map) => em.AddComponentObject(Resolve(map, e), componentObject));
        public void AddSharedComponent<T>(Entity e, T component) where T : struct, ISharedComponentData => AddComponent(e, component);
        public void AddSharedComponentManaged<T>(Entity e, T component) where T : struct, ISharedComponentData => AddComponent(e, component);
        public void SetComponent<T>(Entity e, T component) where T : struct, IComponentData => SetComponent(int.MinValue, e, component);
        internal void SetComponent<T>(int key, Entity e, T component) where T : struct, IComponentData => Add(key, (em, map) => em.SetComponentData(Resolve(map, e), Fix(map, component)));
        public void SetSharedComponent<T>(Entity e, T component) where T : struct, ISharedComponentData => Add(int.MinValue, (em, map) => em.SetSharedComponent(Resolve(map, e), component));
        public void SetSharedComponentManaged<T>(Entity e, T component) where T : struct, ISharedComponentData => SetSharedComponent(e, component);
        public void RemoveComponent<T>(Entity e) => RemoveComponent(int.MinValue, e, typeof(T));
        public void RemoveComponent(Entity e, ComponentType type) => RemoveComponent(int.MinValue, e, type);
        internal void RemoveComponent(int key, Entity e, ComponentType type) => Add(key, (em, map) => em.RemoveComponent(Resolve(map, e), type));
        public void RemoveComponent<T>(EntityQuery query) => Add(int.MinValue, (em, map) => em.RemoveComponent<T>(query));
        public void SetComponentEnabled<T>(Entity e, bool value) where T : struct, IEnableableComponent => SetComponentEnabled<T>(int.MinValue, e, value);
        internal void SetComponentEnabled<T>(int key, Entity e, bool value) => Add(key, (em, map) => em.SetComponentEnabled<T>(Resolve(map, e), value));
        public void SetEnabled(Entity e, bool value) => Add(int.MinValue, (em, map) => em.SetEnabled(Resolve(map, e), value));

        /// <summary>Adds (or replaces) the buffer; what is written into the returned buffer is what playback sets.</summary>
        public DynamicBuffer<T> AddBuffer<T>(Entity e) where T : struct, IBufferElementData => AddBuffer<T>(int.MinValue, e, true);
        public DynamicBuffer<T> SetBuffer<T>(Entity e) where T : struct, IBufferElementData => AddBuffer<T>(int.MinValue, e, false);
        internal DynamicBuffer<T> AddBuffer<T>(int key, Entity e, bool add) where T : struct, IBufferElementData
        {
            var recorded = new DynamicBuffer<T>(new BufferBox<T>());
            Add(key, (em, map) =>
            {
                var target = Resolve(map, e);
                var b = add || !em.HasBuffer<T>(target) ? em.AddBuffer<T>(target) : em.GetBuffer<T>(target);
                b.Clear();
                foreach (var x in recorded) b.Add(Fix(map, x));
            });
            return recorded;
        }
        public void AppendToBuffer<T>(Entity e, T element) where T : struct, IBufferElementData => AppendToBuffer(int.MinValue, e, element);
        internal void AppendToBuffer<T>(int key, Entity e, T element) where T : struct, IBufferElementData =>
            Add(key, (em, map) => em.GetBuffer<T>(Resolve(map, e)).Add(Fix(map, element)));

        /// <summary>Runs the commands (parallel-writer ones ordered by sort key, then recording order).</summary>
        public void Playback(EntityManager mgr)
        {
            if (m_Data == null) throw new InvalidOperationException("The EntityCommandBuffer has not been created or has been disposed.");
            if (m_Data.PlayedBack && m_Data.Policy == PlaybackPolicy.SinglePlayback)
                throw new InvalidOperationException("Attempted to playback a single-playback EntityCommandBuffer that has already been played back.");
            m_Data.PlayedBack = true;
            var map = new Dictionary<Entity, Entity>();
            foreach (var c in m_Data.Commands.OrderBy(c => c.sortKey).ThenBy(c => c.seq).ToArray()) c.cmd(mgr, map);
        }

        public ParallelWriter AsParallelWriter() => new ParallelWriter(this);

        public struct ParallelWriter
        {
            EntityCommandBuffer m_Buffer;
            internal ParallelWriter(EntityCommandBuffer buffer) { m_Buffer = buffer; }
            public Entity CreateEntity(int sortKey) => m_Buffer.CreateEntity(sortKey, null);
            public Entity Instantiate(int sortKey, Entity e) => m_Buffer.Instantiate(sortKey, e);
            public void DestroyEntity(int sortKey, Entity e) => m_Buffer.DestroyEntity(sortKey, e);
            public void AddComponent<T>(int sortKey, Entity e, T component) => m_Buffer.AddComponent(sortKey, e, component);
            public void AddComponent<T>(int sortKey, Entity e) => m_Buffer.AddComponent(sortKey, e, (ComponentType)typeof(T));
            public void AddComponent(int sortKey, Entity e, ComponentType type) => m_Buffer.AddComponent(sortKey, e, type);
            public void SetComponent<T>(int sortKey, Entity e, T component) where T : struct, IComponentData => m_Buffer.SetComponent(sortKey, e, component);
            public void RemoveComponent<T>(int sortKey, Entity e) => m_Buffer.RemoveComponent(sortKey, e, typeof(T));
            public void RemoveComponent(int sortKey, Entity e, ComponentType type) => m_Buffer.RemoveComponent(sortKey, e, type);
            public DynamicBuffer<T> AddBuffer<T>(int sortKey, Entity e) where T : struct, IBufferElementData => m_Buffer.AddBuffer<T>(sortKey, e, true);
            public DynamicBuffer<T> SetBuffer<T>(int sortKey, Entity e) where T : struct, IBufferElementData => m_Buffer.AddBuffer<T>(sortKey, e, false);
            public void AppendToBuffer<T>(int sortKey, Entity e, T element) where T : struct, IBufferElementData => m_Buffer.AppendToBuffer(sortKey, e, element);
            public void SetComponentEnabled<T>(int sortKey, Entity e, bool value) where T : struct, IEnableableComponent => m_Buffer.SetComponentEnabled<T>(sortKey, e, value);
        }
    }
}
