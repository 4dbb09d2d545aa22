// Stand-in for Unity.Entities SystemAPI, lookups, Entities.ForEach and IJobEntity: what the engine's source generators write, done at run time by reflection.
using System;
using System.Linq;
using System.Reflection;
using Unity.Collections;
using Unity.Core;
using Unity.Jobs;

namespace Unity.Entities
{
    /// <summary>Static access to the world of the system that is updating (set around each OnCreate/OnUpdate/OnDestroy).</summary>
    public static class SystemAPI
    {
        static SystemState s_State;
        internal static SystemState State => s_State ?? throw new InvalidOperationException("SystemAPI is only available while a system is being created or updated.");
        internal static SystemState Current => s_State;
        internal static void Run(SystemState state, Action action)
        {
            var prev = s_State;
            s_State = state;
            try { action(); }
            finally { s_State = prev; }
        }
        internal static void ResetState() => s_State = null;
        static EntityManager EM => State.EntityManager;
        static EntityQuery Q<T>() => State.RegisterQuery(QueryDesc.From(new ComponentType[] { typeof(T) }));

        public static TimeData Time => State.World.Time;
        public static QueryEnumerable<T1> Query<T1>() => new QueryEnumerable<T1>();
        public static QueryEnumerable<T1, T2> Query<T1, T2>() => new QueryEnumerable<T1, T2>();
        public static EntityQueryBuilder QueryBuilder() => new EntityQueryBuilder(Allocator.Temp);

        public static T GetSingleton<T>() where T : struct, IComponentData => Q<T>().GetSingleton<T>();
        public static RefRW<T> GetSingletonRW<T>() where T : struct, IComponentData => Q<T>().GetSingletonRW<T>();
        public static void SetSingleton<T>(T value) where T : struct, IComponentData => Q<T>().SetSingleton(value);
        public static bool TryGetSingleton<T>(out T value) where T : struct, IComponentData => Q<T>().TryGetSingleton(out value);
        public static Entity GetSingletonEntity<T>() => Q<T>().GetSingletonEntity();
        public static bool TryGetSingletonEntity<T>(out Entity value) => Q<T>().TryGetSingletonEntity<T>(out value);
        public static bool HasSingleton<T>() => Q<T>().HasSingleton<T>();

        public static T GetComponent<T>(Entity entity) where T : struct, IComponentData => EM.GetComponentData<T>(entity);
        public static void SetComponent<T>(Entity entity, T component) where T : struct, IComponentData => EM.SetComponentData(entity, component);
        public static bool HasComponent<T>(Entity entity) => EM.HasComponent<T>(entity);
        public static ComponentLookup<T> GetComponentLookup<T>(bool isReadOnly = false) where T : struct, IComponentData => new ComponentLookup<T>(EM, isReadOnly);
    }

    public struct ComponentLookup<T> where T : struct, IComponentData
    {
        EntityManager m_Manager;
        readonly bool m_ReadOnly;
        internal ComponentLookup(EntityManager manager, bool isReadOnly) { m_Manager = manager; m_ReadOnly = isReadOnly; }
        public bool HasComponent(Entity entity) => m_Manager.HasComponent<T>(entity);
        public T this[Entity entity]
        {
            get => m_Manager.GetBox<T>(entity).Value;
            set
            {
                if (m_ReadOnly) throw new InvalidOperationException($"The ComponentLookup<{typeof(T).Name}> has been declared as [ReadOnly] and cannot be written to.");
                m_Manager.GetBox<T>(entity).Value = value;
            }
        }
    }

    /// <summary>Runs a delegate or Execute method once per matching entity; parameters pick the components.</summary>
    internal static class EntityJobRunner
    {
        enum Kind { Entity, Index, ChunkIndex, Component }
        public static void Run(EntityManager em, ParameterInfo[] ps, QueryDesc extra, EntityQuery query, Func<object[], object> invoke)
        {
            var kinds = new Kind[ps.Length];
            var types = new Type[ps.Length];
            var desc = new QueryDesc { Options = extra?.Options ?? default };
            if (extra != null) { desc.Add(desc.All, extra.All.ToArray()); desc.Add(desc.Any, extra.Any.ToArray()); desc.Add(desc.None, extra.None.ToArray()); }
            for (int i = 0; i < ps.Length; i++)
            {
                var t = ps[i].ParameterType.IsByRef ? ps[i].ParameterType.GetElementType() : ps[i].ParameterType;
                types[i] = t;
                if (t == typeof(Entity)) kinds[i] = Kind.Entity;
                else if (t == typeof(int)) kinds[i] = ps[i].IsDefined(typeof(ChunkIndexInQueryAttribute)) ? Kind.ChunkIndex : Kind.Index;
                else { kinds[i] = Kind.Component; desc.Add(desc.All, AccessHelpers.Required(t)); }
            }
            var entities = query != null ? query.Match().Where(e => em.Matches(e, desc)).ToList() : em.Query(desc);
            int index = 0;
            foreach (var e in entities)
            {
                if (!em.Matches(e, desc)) continue;
                var args = new object[ps.Length];
                // An int parameter marked ChunkIndexInQuery gets the same running entity count as
                // a plain int index in this stub, unlike Unity, where it is the index of the
                // entity's chunk within the query.
                for (int i = 0; i < ps.Length; i++)
                    args[i] = kinds[i] switch { Kind.Entity => e, Kind.Index => index, Kind.ChunkIndex => index, _ => AccessHelpers.Get(types[i], em, e) };
                invoke(args);
                for (int i = 0; i < ps.Length; i++)
                    if (kinds[i] == Kind.Component && ps[i].ParameterType.IsByRef && !ps[i].IsIn && types[i].IsValueType && !types[i].IsGenericType && !Aspects.IsAspect(types[i]) && em.Exists(e))
                        em.GetBox(e, types[i]).Set(args[i]);
                index++;
            }
        }
    }

    public sealed class ForEachLambdaJobDescription
    {
        readonly SystemState m_State;
        readonly QueryDesc m_Desc = new QueryDesc();
        Delegate m_Lambda;
        internal ForEachLambdaJobDescription(SystemState state) { m_State = state; }
        ForEachLambdaJobDescription Set(Delegate d) { m_Lambda = d; return this; }
        public ForEachLambdaJobDescription WithAll<T1>() { m_Desc.Add(m_Desc.All, typeof(T1)); return this; }
        QueryDesc BuildDesc()
        {
            var d = new QueryDesc { Options = m_Desc.Options };
            d.Add(d.All, m_Desc.All.ToArray()); d.Add(d.Any, m_Desc.Any.ToArray()); d.Add(d.None, m_Desc.None.ToArray());
            if (m_Lambda != null)
                foreach (var p in m_Lambda.GetType().GetMethod("Invoke").GetParameters())
                {
                    var t = p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
                    if (t != typeof(Entity) && t != typeof(int)) d.Add(d.All, AccessHelpers.Required(t));
                }
            return d;
        }
        public ForEachLambdaJobDescription ForEach<T0,T1>(UniversalDelegates.RR<T0,T1> lambda) => Set(lambda);
        public void Run()
        {
            m_State.RegisterQuery(BuildDesc());
            EntityJobRunner.Run(m_State.EntityManager, m_Lambda.GetType().GetMethod("Invoke").GetParameters(), m_Desc, null, args => m_Lambda.DynamicInvoke(args));
        }
        /// <summary>
        /// Runs the lambda at once on the calling thread, unlike Unity, which schedules it as a
        /// parallel job.
        /// </summary>
        public void ScheduleParallel() => Run();

        /// <summary>Lambda shapes by parameter kind: V by value, R by ref (an `in` lambda parameter binds to R too).</summary>
        public static class UniversalDelegates
        {
            public delegate void RR<T0,T1>(ref T0 t0, ref T1 t1);
        }
    }

    public interface IJobEntity { }

    /// <summary>Schedule/ScheduleParallel/Run of an IJobEntity: its Execute parameters (plus [WithAll]/[WithNone]/[WithAny]/[WithOptions]) make the query; runs at once.</summary>
    public static class IJobEntityExtensions
    {
        static void Execute<T>(T job, EntityQuery query) where T : struct, IJobEntity
        {
            var state = SystemAPI.Current;
            var em = query?.m_Manager ?? state?.EntityManager ?? World.DefaultGameObjectInjectionWorld.EntityManager;
            var t = typeof(T);
            var mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(m => m.Name == "Execute")
                ?? throw new InvalidOperationException($"{t.Name} has no Execute method.");
            var extra = new QueryDesc();
            foreach (var a in t.GetCustomAttributes<WithAllAttribute>()) extra.Add(extra.All, a.Types);
            foreach (var a in t.GetCustomAttributes<WithNoneAttribute>()) extra.Add(extra.None, a.Types);
            foreach (var a in t.GetCustomAttributes<WithAnyAttribute>()) extra.Add(extra.Any, a.Types);
            var opt = t.GetCustomAttribute<WithOptionsAttribute>();
            if (opt != null) extra.Options = opt.Options;
            object boxed = job;
            EntityJobRunner.Run(em, mi.GetParameters(), extra, query, args => mi.Invoke(boxed, args));
        }
        /// <summary>
        /// Runs Execute at once on the calling thread and hands back dependsOn unchanged, unlike
        /// Unity, which schedules the job and returns a new handle for it.
        /// </summary>
        public static JobHandle ScheduleParallel<T>(this T job, JobHandle dependsOn) where T : struct, IJobEntity { Execute(job, null); return dependsOn; }
    }
}
