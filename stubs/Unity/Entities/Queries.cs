// Stand-in for Unity.Entities queries: EntityQuery, EntityQueryDesc/Builder, options and the SystemAPI.Query enumerables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Collections;

namespace Unity.Entities
{
    [Flags]
    public enum EntityQueryOptions
    {
        /// <summary>
        /// Only these four options exist in this stub; their values match Unity's, but Unity
        /// options such as FilterWriteGroup have no member here.
        /// </summary>
        Default = 0, IncludePrefab = 1, IncludeDisabledEntities = 2, IgnoreComponentEnabledState = 8,
    }

    internal sealed class QueryDesc
    {
        public readonly List<Type> All = new List<Type>(), Any = new List<Type>(), None = new List<Type>();
        public EntityQueryOptions Options;
        public void Add(List<Type> list, params Type[] types) { foreach (var t in types) if (!list.Contains(t)) list.Add(t); }
        public string Key => string.Join(",", All.Select(t => t.FullName)) + "|" + string.Join(",", Any.Select(t => t.FullName)) + "|" + string.Join(",", None.Select(t => t.FullName)) + "|" + (int)Options;
        public static QueryDesc From(ComponentType[] types)
        {
            var d = new QueryDesc();
            foreach (var t in types) d.Add(t.AccessModeType == ComponentType.AccessMode.Exclude ? d.None : d.All, t.GetManagedType());
            return d;
        }
        public static QueryDesc From(EntityQueryDesc q)
        {
            var d = new QueryDesc { Options = q.Options };
            foreach (var t in q.All ?? Array.Empty<ComponentType>()) d.Add(d.All, t.GetManagedType());
            foreach (var t in q.Any ?? Array.Empty<ComponentType>()) d.Add(d.Any, t.GetManagedType());
            foreach (var t in q.None ?? Array.Empty<ComponentType>()) d.Add(d.None, t.GetManagedType());
            return d;
        }
    }

    public class EntityQueryDesc
    {
        public ComponentType[] All = Array.Empty<ComponentType>();
        public ComponentType[] Any = Array.Empty<ComponentType>();
        public ComponentType[] None = Array.Empty<ComponentType>();
        public EntityQueryOptions Options = EntityQueryOptions.Default;
    }

    public sealed class EntityQuery : IDisposable
    {
        internal readonly EntityManager m_Manager;
        internal readonly QueryDesc m_Desc;
        internal EntityQuery(EntityManager manager, QueryDesc desc) { m_Manager = manager; m_Desc = desc; }
        internal List<Entity> Match() => m_Manager.Query(m_Desc);

        public int CalculateEntityCount() => Match().Count;
        public bool IsEmpty => Match().Count == 0;
        /// <summary>
        /// The allocator argument is ignored in this stub, while Unity allocates the returned array
        /// with it.
        /// </summary>
        public NativeArray<Entity> ToEntityArray(Allocator allocator) => new NativeArray<Entity>(Match().ToArray());
        /// <summary>
        /// The allocator argument is ignored here, unlike Unity.
        /// </summary>
        public NativeArray<T> ToComponentDataArray<T>(Allocator allocator) where T : struct, IComponentData =>
            new NativeArray<T>(Match().Select(e => m_Manager.GetComponentData<T>(e)).ToArray());
        Entity Single(Type t)
        {
            var list = Match();
            if (list.Count != 1) throw new InvalidOperationException($"GetSingleton<{t?.Name}>() requires that exactly one entity exists that matches this query, but there are {list.Count}.");
            return list[0];
        }
        public T GetSingleton<T>() => m_Manager.GetComponentData<T>(Single(typeof(T)));
        public Entity GetSingletonEntity() => Single(m_Desc.All.FirstOrDefault());
        public RefRW<T> GetSingletonRW<T>() where T : struct, IComponentData => new RefRW<T>(m_Manager.GetBox<T>(Single(typeof(T))));
        public void SetSingleton<T>(T value) where T : IComponentData => m_Manager.SetComponentData(Single(typeof(T)), value);
        public bool HasSingleton<T>() => Match().Count == 1;
        public bool TryGetSingleton<T>(out T value)
        {
            var list = Match();
            value = list.Count == 1 ? m_Manager.GetComponentData<T>(list[0]) : default;
            return list.Count == 1;
        }
        public bool TryGetSingletonEntity<T>(out Entity value)
        {
            var list = Match();
            value = list.Count == 1 ? list[0] : Entity.Null;
            return list.Count == 1;
        }
        /// <summary>
        /// In this stub Dispose does nothing, so the query stays usable afterwards, whereas Unity's
        /// Dispose releases the query.
        /// </summary>
        public void Dispose() { }
    }

    public struct EntityQueryBuilder : IDisposable
    {
        QueryDesc m_Desc;
        internal QueryDesc D => m_Desc ??= new QueryDesc();
        /// <summary>
        /// The allocator argument is ignored in this stub; the builder just holds a managed
        /// description.
        /// </summary>
        public EntityQueryBuilder(Allocator allocator) { m_Desc = new QueryDesc(); }
        public EntityQueryBuilder WithAll<T1>() { D.Add(D.All, typeof(T1)); return this; }
        public EntityQueryBuilder WithAll<T1,T2>() { D.Add(D.All, typeof(T1), typeof(T2)); return this; }
        public EntityQueryBuilder WithAll<T1,T2,T3,T4>() { D.Add(D.All, typeof(T1), typeof(T2), typeof(T3), typeof(T4)); return this; }
        public EntityQueryBuilder WithOptions(EntityQueryOptions options) { D.Options = options; return this; }
        public EntityQuery Build(EntityManager entityManager) => new EntityQuery(entityManager, D);
        /// <summary>SystemAPI.QueryBuilder().Build(): the query of the system that is updating.</summary>
        public EntityQuery Build() => SystemAPI.State.RegisterQuery(D);
        public void Dispose() { }
    }

    /// <summary>How a SystemAPI.Query / IJobEntity / ForEach element type reads an entity.</summary>
    internal static class Access<T>
    {
        public static readonly Type[] Required;
        public static readonly Func<EntityManager, Entity, T> Get;
        static Access()
        {
            var t = typeof(T);
            var def = t.IsGenericType ? t.GetGenericTypeDefinition() : null;
            string helper = def == typeof(RefRW<>) ? nameof(AccessHelpers.RW) : def == typeof(RefRO<>) ? nameof(AccessHelpers.RO)
                : def == typeof(DynamicBuffer<>) ? nameof(AccessHelpers.Buf) : null;
            if (helper != null)
            {
                var c = t.GetGenericArguments()[0];
                Required = new[] { c };
                var mi = typeof(AccessHelpers).GetMethod(helper, BindingFlags.Static | BindingFlags.Public).MakeGenericMethod(c);
                Get = (Func<EntityManager, Entity, T>)Delegate.CreateDelegate(typeof(Func<EntityManager, Entity, T>), mi);
            }
            else if (Aspects.IsAspect(t)) { Required = Aspects.Required(t).ToArray(); Get = (em, e) => (T)Aspects.Create(t, em, e); }
            else { Required = new[] { t }; Get = (em, e) => ((Box<T>)em.GetBox(e, t)).Value; }
        }
        public static void Require(QueryDesc d) => d.Add(d.All, Required);
    }

    internal static class AccessHelpers
    {
        public static RefRW<C> RW<C>(EntityManager em, Entity e) where C : struct, IComponentData => new RefRW<C>(em.GetBox<C>(e));
        public static RefRO<C> RO<C>(EntityManager em, Entity e) where C : struct, IComponentData => new RefRO<C>(em.GetBox<C>(e));
        public static DynamicBuffer<C> Buf<C>(EntityManager em, Entity e) where C : struct, IBufferElementData => em.GetBuffer<C>(e);
        /// <summary>Query-element access for a runtime type (IJobEntity / ForEach parameters).</summary>
        public static object Get(Type t, EntityManager em, Entity e) => Getter(t)(em, e);
        public static Type[] Required(Type t) => (Type[])typeof(Access<>).MakeGenericType(t).GetField("Required").GetValue(null);
        static readonly Dictionary<Type, Func<EntityManager, Entity, object>> s_Getters = new Dictionary<Type, Func<EntityManager, Entity, object>>();
        static Func<EntityManager, Entity, object> Getter(Type t)
        {
            lock (s_Getters)
            {
                if (s_Getters.TryGetValue(t, out var g)) return g;
                var d = (Delegate)typeof(Access<>).MakeGenericType(t).GetField("Get").GetValue(null);
                return s_Getters[t] = (em, e) => d.DynamicInvoke(em, e);
            }
        }
    }

    public abstract class QueryEnumerableBase<TSelf> where TSelf : QueryEnumerableBase<TSelf>
    {
        internal QueryDesc m_Desc = new QueryDesc();
        public TSelf WithAll<T1>() { m_Desc.Add(m_Desc.All, typeof(T1)); return (TSelf)this; }
        public TSelf WithNone<T1>() { m_Desc.Add(m_Desc.None, typeof(T1)); return (TSelf)this; }
        internal IEnumerable<(EntityManager, Entity)> Iterate()
        {
            var state = SystemAPI.State;
            var q = state.RegisterQuery(m_Desc);
            var em = state.EntityManager;
            foreach (var e in q.Match())
                if (em.Matches(e, m_Desc)) yield return (em, e);
        }
    }

    public sealed class QueryEnumerable<T1> : QueryEnumerableBase<QueryEnumerable<T1>>, IEnumerable<T1>
    {
        internal QueryEnumerable() { Access<T1>.Require(m_Desc); }
        public QueryEnumerableWithEntity<T1> WithEntityAccess() => new QueryEnumerableWithEntity<T1>(m_Desc);
        public IEnumerator<T1> GetEnumerator() { foreach (var (em, e) in Iterate()) yield return Access<T1>.Get(em, e); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public sealed class QueryEnumerableWithEntity<T1> : QueryEnumerableBase<QueryEnumerableWithEntity<T1>>, IEnumerable<(T1, Entity)>
    {
        internal QueryEnumerableWithEntity(QueryDesc d) { m_Desc = d; }
        public IEnumerator<(T1, Entity)> GetEnumerator() { foreach (var (em, e) in Iterate()) yield return (Access<T1>.Get(em, e), e); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public sealed class QueryEnumerable<T1,T2> : QueryEnumerableBase<QueryEnumerable<T1,T2>>, IEnumerable<(T1, T2)>
    {
        internal QueryEnumerable() { Access<T1>.Require(m_Desc); Access<T2>.Require(m_Desc); }
        public IEnumerator<(T1, T2)> GetEnumerator() { foreach (var (em, e) in Iterate()) yield return (Access<T1>.Get(em, e), Access<T2>.Get(em, e)); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
