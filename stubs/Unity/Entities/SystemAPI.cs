// Stand-in for Unity.Entities SystemAPI, lookups, Entities.ForEach and IJobEntity: what the engine's source generators write, done at run time by reflection.
using System;
using System.Collections.Generic;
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
        public static QueryEnumerable<T1, T2, T3> Query<T1, T2, T3>() => new QueryEnumerable<T1, T2, T3>();
        public static QueryEnumerable<T1, T2, T3, T4> Query<T1, T2, T3, T4>() => new QueryEnumerable<T1, T2, T3, T4>();
        public static EntityQueryBuilder QueryBuilder() => new EntityQueryBuilder(Allocator.Temp);

        public static T GetSingleton<T>() where T : struct, IComponentData => Q<T>().GetSingleton<T>();
        public static RefRW<T> GetSingletonRW<T>() where T : struct, IComponentData => Q<T>().GetSingletonRW<T>();
        public static void SetSingleton<T>(T value) where T : struct, IComponentData => Q<T>().SetSingleton(value);
        public static bool TryGetSingleton<T>(out T value) where T : struct, IComponentData => Q<T>().TryGetSingleton(out value);
        public static bool TryGetSingletonRW<T>(out RefRW<T> value) where T : struct, IComponentData => Q<T>().TryGetSingletonRW(out value);
        public static Entity GetSingletonEntity<T>() => Q<T>().GetSingletonEntity();
        public static bool TryGetSingletonEntity<T>(out Entity value) => Q<T>().TryGetSingletonEntity<T>(out value);
        public static bool HasSingleton<T>() => Q<T>().HasSingleton<T>();
        public static DynamicBuffer<T> GetSingletonBuffer<T>(bool isReadOnly = false) where T : struct, IBufferElementData => Q<T>().GetSingletonBuffer<T>();
        public static bool TryGetSingletonBuffer<T>(out DynamicBuffer<T> value, bool isReadOnly = false) where T : struct, IBufferElementData => Q<T>().TryGetSingletonBuffer(out value);

        public static T GetComponent<T>(Entity entity) where T : struct, IComponentData => EM.GetComponentData<T>(entity);
        public static void SetComponent<T>(Entity entity, T component) where T : struct, IComponentData => EM.SetComponentData(entity, component);
        public static bool HasComponent<T>(Entity entity) => EM.HasComponent<T>(entity);
        public static RefRW<T> GetComponentRW<T>(Entity entity) where T : struct, IComponentData => new RefRW<T>(EM.GetBox<T>(entity));
        public static RefRO<T> GetComponentRO<T>(Entity entity) where T : struct, IComponentData => new RefRO<T>(EM.GetBox<T>(entity));
        public static DynamicBuffer<T> GetBuffer<T>(Entity entity) where T : struct, IBufferElementData => EM.GetBuffer<T>(entity);
        public static bool HasBuffer<T>(Entity entity) where T : struct, IBufferElementData => EM.HasBuffer<T>(entity);
        public static bool Exists(Entity entity) => EM.Exists(entity);
        public static T GetAspect<T>(Entity entity) where T : struct, IAspect => EM.GetAspect<T>(entity);
        public static bool IsComponentEnabled<T>(Entity entity) where T : struct, IEnableableComponent => EM.IsComponentEnabled<T>(entity);
        public static void SetComponentEnabled<T>(Entity entity, bool value) where T : struct, IEnableableComponent => EM.SetComponentEnabled<T>(entity, value);
        public static ComponentLookup<T> GetComponentLookup<T>(bool isReadOnly = false) where T : struct, IComponentData => new ComponentLookup<T>(EM, isReadOnly);

    }

    public struct ComponentLookup<T> where T : struct, IComponentData
    {
        EntityManager m_Manager;
        readonly bool m_ReadOnly;
        internal ComponentLookup(EntityManager manager, bool isReadOnly) { m_Manager = manager; m_ReadOnly = isReadOnly; }
        public bool HasComponent(Entity entity) => m_Manager.HasComponent<T>(entity);
        public bool HasComponent(Entity entity, out bool entityExists) { entityExists = m_Manager.Exists(entity); return HasComponent(entity); }
        public bool EntityExists(Entity entity) => m_Manager.Exists(entity);
        public T this[Entity entity]
        {
            get => m_Manager.GetBox<T>(entity).Value;
            set
            {
                if (m_ReadOnly) throw new InvalidOperationException($"The ComponentLookup<{typeof(T).Name}> has been declared as [ReadOnly] and cannot be written to.");
                m_Manager.GetBox<T>(entity).Value = value;
            }
        }
        public bool TryGetComponent(Entity entity, out T componentData)
        {
            var b = m_Manager.TryBox(entity, typeof(T)) as Box<T>;
            componentData = b != null ? b.Value : default;
            return b != null;
        }
        public RefRW<T> GetRefRW(Entity entity) => new RefRW<T>(m_Manager.GetBox<T>(entity));
        public RefRO<T> GetRefRO(Entity entity) => new RefRO<T>(m_Manager.GetBox<T>(entity));
        public RefRW<T> GetRefRWOptional(Entity entity) => new RefRW<T>(m_Manager.TryBox(entity, typeof(T)) as Box<T>);
        public RefRO<T> GetRefROOptional(Entity entity) => new RefRO<T>(m_Manager.TryBox(entity, typeof(T)) as Box<T>);
        public bool IsComponentEnabled(Entity entity) => m_Manager.IsComponentEnabled<T>(entity);
        public void SetComponentEnabled(Entity entity, bool value) => m_Manager.SetComponentEnabled<T>(entity, value);
        public bool DidChange(Entity entity, uint version) => true;
        public void Update(ref SystemState systemState) => m_Manager = systemState.EntityManager;
        public void Update(SystemBase system) => m_Manager = system.EntityManager;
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
        public ForEachLambdaJobDescription WithAll<T1, T2>() { m_Desc.Add(m_Desc.All, typeof(T1), typeof(T2)); return this; }
        public ForEachLambdaJobDescription WithAll<T1, T2, T3>() { m_Desc.Add(m_Desc.All, typeof(T1), typeof(T2), typeof(T3)); return this; }
        public ForEachLambdaJobDescription WithNone<T1>() { m_Desc.Add(m_Desc.None, typeof(T1)); return this; }
        public ForEachLambdaJobDescription WithNone<T1, T2>() { m_Desc.Add(m_Desc.None, typeof(T1), typeof(T2)); return this; }
        public ForEachLambdaJobDescription WithNone<T1, T2, T3>() { m_Desc.Add(m_Desc.None, typeof(T1), typeof(T2), typeof(T3)); return this; }
        public ForEachLambdaJobDescription WithAny<T1>() { m_Desc.Add(m_Desc.Any, typeof(T1)); return this; }
        public ForEachLambdaJobDescription WithAny<T1, T2>() { m_Desc.Add(m_Desc.Any, typeof(T1), typeof(T2)); return this; }
        public ForEachLambdaJobDescription WithAny<T1, T2, T3>() { m_Desc.Add(m_Desc.Any, typeof(T1), typeof(T2), typeof(T3)); return this; }
        public ForEachLambdaJobDescription WithEntityQueryOptions(EntityQueryOptions options) { m_Desc.Options = options; return this; }
        public ForEachLambdaJobDescription WithChangeFilter<T1>() => this;
        public ForEachLambdaJobDescription WithSharedComponentFilter<T>(T sharedComponent) => this;
        public ForEachLambdaJobDescription WithName(string name) => this;
        public ForEachLambdaJobDescription WithBurst(Unity.Burst.FloatMode floatMode = default, Unity.Burst.FloatPrecision floatPrecision = default, bool synchronousCompilation = false) => this;
        public ForEachLambdaJobDescription WithoutBurst() => this;
        public ForEachLambdaJobDescription WithStructuralChanges() => this;
        public ForEachLambdaJobDescription WithReadOnly<T>(T capturedVariable) => this;
        public ForEachLambdaJobDescription WithDisposeOnCompletion<T>(T capturedVariable) => this;
        public ForEachLambdaJobDescription WithNativeDisableParallelForRestriction<T>(T capturedVariable) => this;
        public ForEachLambdaJobDescription WithNativeDisableContainerSafetyRestriction<T>(T capturedVariable) => this;
        public ForEachLambdaJobDescription WithStoreEntityQueryInField(ref EntityQuery query) { query = m_State.RegisterQuery(BuildDesc()); return this; }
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
        public ForEachLambdaJobDescription ForEach<T0>(ForEachDelegates.V<T0> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0>(ForEachDelegates.R<T0> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1>(ForEachDelegates.VV<T0,T1> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1>(ForEachDelegates.VR<T0,T1> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1>(ForEachDelegates.RV<T0,T1> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1>(ForEachDelegates.RR<T0,T1> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2>(ForEachDelegates.VVV<T0,T1,T2> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2>(ForEachDelegates.VVR<T0,T1,T2> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2>(ForEachDelegates.VRV<T0,T1,T2> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2>(ForEachDelegates.VRR<T0,T1,T2> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2>(ForEachDelegates.RVV<T0,T1,T2> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2>(ForEachDelegates.RVR<T0,T1,T2> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2>(ForEachDelegates.RRV<T0,T1,T2> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2>(ForEachDelegates.RRR<T0,T1,T2> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2,T3>(ForEachDelegates.VVVV<T0,T1,T2,T3> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2,T3>(ForEachDelegates.VVVR<T0,T1,T2,T3> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2,T3>(ForEachDelegates.VVRV<T0,T1,T2,T3> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2,T3>(ForEachDelegates.VVRR<T0,T1,T2,T3> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2,T3>(ForEachDelegates.VRVV<T0,T1,T2,T3> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2,T3>(ForEachDelegates.VRVR<T0,T1,T2,T3> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2,T3>(ForEachDelegates.VRRV<T0,T1,T2,T3> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2,T3>(ForEachDelegates.VRRR<T0,T1,T2,T3> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2,T3>(ForEachDelegates.RVVV<T0,T1,T2,T3> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2,T3>(ForEachDelegates.RVVR<T0,T1,T2,T3> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2,T3>(ForEachDelegates.RVRV<T0,T1,T2,T3> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2,T3>(ForEachDelegates.RVRR<T0,T1,T2,T3> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2,T3>(ForEachDelegates.RRVV<T0,T1,T2,T3> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2,T3>(ForEachDelegates.RRVR<T0,T1,T2,T3> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2,T3>(ForEachDelegates.RRRV<T0,T1,T2,T3> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2,T3>(ForEachDelegates.RRRR<T0,T1,T2,T3> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2,T3,T4>(ForEachDelegates.VVRRR<T0,T1,T2,T3,T4> lambda) => Set(lambda);
        public ForEachLambdaJobDescription ForEach<T0,T1,T2,T3,T4>(ForEachDelegates.VRRRR<T0,T1,T2,T3,T4> lambda) => Set(lambda);
        public void Run()
        {
            m_State.RegisterQuery(BuildDesc());
            EntityJobRunner.Run(m_State.EntityManager, m_Lambda.GetType().GetMethod("Invoke").GetParameters(), m_Desc, null, args => m_Lambda.DynamicInvoke(args));
        }
        public void Schedule() => Run();
        public JobHandle Schedule(JobHandle dependency) { Run(); return dependency; }
        public void ScheduleParallel() => Run();
        public JobHandle ScheduleParallel(JobHandle dependency) { Run(); return dependency; }

        /// <summary>Lambda shapes by parameter kind: V by value, R by ref (an `in` lambda parameter binds to R too).</summary>
        public static class ForEachDelegates
        {
            public delegate void V<T0>(T0 t0);
            public delegate void R<T0>(ref T0 t0);
            public delegate void VV<T0,T1>(T0 t0, T1 t1);
            public delegate void VR<T0,T1>(T0 t0, ref T1 t1);
            public delegate void RV<T0,T1>(ref T0 t0, T1 t1);
            public delegate void RR<T0,T1>(ref T0 t0, ref T1 t1);
            public delegate void VVV<T0,T1,T2>(T0 t0, T1 t1, T2 t2);
            public delegate void VVR<T0,T1,T2>(T0 t0, T1 t1, ref T2 t2);
            public delegate void VRV<T0,T1,T2>(T0 t0, ref T1 t1, T2 t2);
            public delegate void VRR<T0,T1,T2>(T0 t0, ref T1 t1, ref T2 t2);
            public delegate void RVV<T0,T1,T2>(ref T0 t0, T1 t1, T2 t2);
            public delegate void RVR<T0,T1,T2>(ref T0 t0, T1 t1, ref T2 t2);
            public delegate void RRV<T0,T1,T2>(ref T0 t0, ref T1 t1, T2 t2);
            public delegate void RRR<T0,T1,T2>(ref T0 t0, ref T1 t1, ref T2 t2);
            public delegate void VVVV<T0,T1,T2,T3>(T0 t0, T1 t1, T2 t2, T3 t3);
            public delegate void VVVR<T0,T1,T2,T3>(T0 t0, T1 t1, T2 t2, ref T3 t3);
            public delegate void VVRV<T0,T1,T2,T3>(T0 t0, T1 t1, ref T2 t2, T3 t3);
            public delegate void VVRR<T0,T1,T2,T3>(T0 t0, T1 t1, ref T2 t2, ref T3 t3);
            public delegate void VRVV<T0,T1,T2,T3>(T0 t0, ref T1 t1, T2 t2, T3 t3);
            public delegate void VRVR<T0,T1,T2,T3>(T0 t0, ref T1 t1, T2 t2, ref T3 t3);
            public delegate void VRRV<T0,T1,T2,T3>(T0 t0, ref T1 t1, ref T2 t2, T3 t3);
            public delegate void VRRR<T0,T1,T2,T3>(T0 t0, ref T1 t1, ref T2 t2, ref T3 t3);
            public delegate void RVVV<T0,T1,T2,T3>(ref T0 t0, T1 t1, T2 t2, T3 t3);
            public delegate void RVVR<T0,T1,T2,T3>(ref T0 t0, T1 t1, T2 t2, ref T3 t3);
            public delegate void RVRV<T0,T1,T2,T3>(ref T0 t0, T1 t1, ref T2 t2, T3 t3);
            public delegate void RVRR<T0,T1,T2,T3>(ref T0 t0, T1 t1, ref T2 t2, ref T3 t3);
            public delegate void RRVV<T0,T1,T2,T3>(ref T0 t0, ref T1 t1, T2 t2, T3 t3);
            public delegate void RRVR<T0,T1,T2,T3>(ref T0 t0, ref T1 t1, T2 t2, ref T3 t3);
            public delegate void RRRV<T0,T1,T2,T3>(ref T0 t0, ref T1 t1, ref T2 t2, T3 t3);
            public delegate void RRRR<T0,T1,T2,T3>(ref T0 t0, ref T1 t1, ref T2 t2, ref T3 t3);
            public delegate void VVRRR<T0,T1,T2,T3,T4>(T0 t0, T1 t1, ref T2 t2, ref T3 t3, ref T4 t4);
            public delegate void VRRRR<T0,T1,T2,T3,T4>(T0 t0, ref T1 t1, ref T2 t2, ref T3 t3, ref T4 t4);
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
        public static void Schedule<T>(this T job) where T : struct, IJobEntity => Execute(job, null);
        public static JobHandle Schedule<T>(this T job, JobHandle dependsOn) where T : struct, IJobEntity { Execute(job, null); return dependsOn; }
        public static void Schedule<T>(this T job, EntityQuery query) where T : struct, IJobEntity => Execute(job, query);
        public static JobHandle Schedule<T>(this T job, EntityQuery query, JobHandle dependsOn) where T : struct, IJobEntity { Execute(job, query); return dependsOn; }
        public static void ScheduleParallel<T>(this T job) where T : struct, IJobEntity => Execute(job, null);
        public static JobHandle ScheduleParallel<T>(this T job, JobHandle dependsOn) where T : struct, IJobEntity { Execute(job, null); return dependsOn; }
        public static void ScheduleParallel<T>(this T job, EntityQuery query) where T : struct, IJobEntity => Execute(job, query);
        public static JobHandle ScheduleParallel<T>(this T job, EntityQuery query, JobHandle dependsOn) where T : struct, IJobEntity { Execute(job, query); return dependsOn; }
        public static void Run<T>(this T job) where T : struct, IJobEntity => Execute(job, null);
        public static void Run<T>(this T job, EntityQuery query) where T : struct, IJobEntity => Execute(job, query);
    }
}
