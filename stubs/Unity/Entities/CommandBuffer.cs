// Stand-in for Unity.Entities.EntityCommandBuffer: recorded structural changes played back later, with deferred entities and a sort-keyed parallel writer.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace Unity.Entities
{
    /// <summary>
    /// Only SinglePlayback exists in this stub, unlike Unity, which also offers MultiPlayback.
    /// </summary>
    public enum PlaybackPolicy { SinglePlayback }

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
        public void Dispose() { m_Data = null; }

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
        internal Entity Instantiate(int key, Entity e)
        {
            var d = NewDeferred();
            Add(key, (em, map) => map[d] = em.Instantiate(Resolve(map, e)));
            return d;
        }
        public void DestroyEntity(Entity e) => DestroyEntity(int.MinValue, e);
        internal void DestroyEntity(int key, Entity e) => Add(key, (em, map) => em.DestroyEntity(Resolve(map, e)));

        /// <summary>
        /// This overload has no constraint here, so managed values and System.Type arguments are
        /// accepted; Unity's overload requires an unmanaged IComponentData.
        /// </summary>
        public void AddComponent<T>(Entity e, T component) => AddComponent(int.MinValue, e, component);
        internal void AddComponent<T>(int key, Entity e, T component)
        {
            if (component is Type asType) { AddComponent(key, e, (ComponentType)asType); return; }
            var t = component == null || (!typeof(T).IsInterface && !typeof(T).IsAbstract) ? typeof(T) : component.GetType();
            Add(key, (em, map) => em.AddBoxed(Resolve(map, e), t, Fix(map, component)));
        }
        internal void AddComponent(int key, Entity e, ComponentType type) => Add(key, (em, map) => em.AddComponent(Resolve(map, e), type));
        internal void SetComponent<T>(int key, Entity e, T component) where T : struct, IComponentData => Add(key, (em, map) => em.SetComponentData(Resolve(map, e), Fix(map, component)));
        public void RemoveComponent<T>(Entity e) => RemoveComponent(int.MinValue, e, typeof(T));
        internal void RemoveComponent(int key, Entity e, ComponentType type) => Add(key, (em, map) => em.RemoveComponent(Resolve(map, e), type));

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
            /// <summary>
            /// This writer exposes only Instantiate and SetComponent, unlike Unity's
            /// ParallelWriter, which also records adds, removes and destroys.
            /// </summary>
            public Entity Instantiate(int sortKey, Entity e) => m_Buffer.Instantiate(sortKey, e);
            public void SetComponent<T>(int sortKey, Entity e, T component) where T : struct, IComponentData => m_Buffer.SetComponent(sortKey, e, component);
        }
    }
}
