// Stand-in for Unity.Entities worlds and systems: World, SystemState, SystemBase, ISystem, system groups, fixed step, command-buffer systems, world creation and the player-loop bridge.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Collections;
using Unity.Core;
using Unity.Jobs;

namespace Unity.Entities
{
    public class World : IDisposable
    {
        static readonly List<World> s_All = new List<World>();
        public static IReadOnlyList<World> All => s_All;
        public static World DefaultGameObjectInjectionWorld { get; set; }

        readonly List<ComponentSystemBase> m_Systems = new List<ComponentSystemBase>();
        readonly Stack<TimeData> m_TimeStack = new Stack<TimeData>();
        TimeData m_Time;
        public World(string name)
        {
            Name = name; IsCreated = true;
            EntityManager = new EntityManager(this);
            s_All.Add(this);
        }
        public string Name { get; }
        public bool IsCreated { get; private set; }
        public EntityManager EntityManager { get; private set; }
        public WorldUnmanaged Unmanaged => new WorldUnmanaged(this);
        public TimeData Time => m_Time;
        public float MaximumDeltaTime { get; set; } = 1f / 3f;
        public IReadOnlyList<ComponentSystemBase> Systems => m_Systems;
        public void SetTime(TimeData time) => m_Time = time;
        public void PushTime(TimeData time) { m_TimeStack.Push(m_Time); m_Time = time; }
        public void PopTime() { if (m_TimeStack.Count > 0) m_Time = m_TimeStack.Pop(); }
        public override string ToString() => Name;

        // ---- systems ----
        internal ComponentSystemBase Find(Type t) => m_Systems.FirstOrDefault(s => s.SystemType == t);
        internal ComponentSystemBase Create(Type t)
        {
            ComponentSystemBase sys;
            if (typeof(ComponentSystemBase).IsAssignableFrom(t)) sys = (ComponentSystemBase)Activator.CreateInstance(t, true);
            else if (t.IsValueType && typeof(ISystem).IsAssignableFrom(t)) sys = new UnmanagedSystem(Activator.CreateInstance(t));
            else throw new ArgumentException($"{t} is not a system type.");
            m_Systems.Add(sys);
            sys.Attach(this);
            return sys;
        }
        internal ComponentSystemBase GetOrCreate(Type t) => Find(t) ?? Create(t);

        public T GetOrCreateSystemManaged<T>() where T : ComponentSystemBase => (T)GetOrCreate(typeof(T));
        public T GetExistingSystemManaged<T>() where T : ComponentSystemBase => (T)Find(typeof(T));

        public void Dispose()
        {
            if (!IsCreated) return;
            foreach (var s in m_Systems.AsEnumerable().Reverse().ToArray()) s.Destroy();
            m_Systems.Clear();
            IsCreated = false;
            s_All.Remove(this);
            PlayerLoopBridge.s_Worlds.Remove(this);
            BakingHost.Forget(this);
            if (DefaultGameObjectInjectionWorld == this) DefaultGameObjectInjectionWorld = null;
        }
    }

    public readonly struct WorldUnmanaged
    {
        readonly World m_World;
        internal WorldUnmanaged(World world) { m_World = world; }
        public TimeData Time => m_World.Time;
    }

    /// <summary>Per-system state (a class here; the engine passes a struct by ref, which reads the same).</summary>
    public sealed class SystemState
    {
        internal readonly ComponentSystemBase m_System;
        internal readonly List<EntityQuery> m_Queries = new List<EntityQuery>();
        readonly Dictionary<string, EntityQuery> m_QueryByKey = new Dictionary<string, EntityQuery>();
        internal readonly List<EntityQuery> m_RequiredQueries = new List<EntityQuery>();
        internal readonly List<Type> m_RequiredSystems = new List<Type>();
        internal readonly List<EntityQuery[]> m_RequireAny = new List<EntityQuery[]>();
        internal SystemState(ComponentSystemBase system) { m_System = system; }

        public World World => m_System.World;
        public WorldUnmanaged WorldUnmanaged => World.Unmanaged;
        public EntityManager EntityManager => World.EntityManager;
        public JobHandle Dependency { get; set; }

        internal EntityQuery RegisterQuery(QueryDesc d)
        {
            if (m_QueryByKey.TryGetValue(d.Key, out var q)) return q;
            q = new EntityQuery(EntityManager, d);
            m_QueryByKey[d.Key] = q;
            m_Queries.Add(q);
            return q;
        }
        public EntityQuery GetEntityQuery(params ComponentType[] componentTypes) => RegisterQuery(QueryDesc.From(componentTypes));
        /// <summary>
        /// Only the first EntityQueryDesc is used and any others are ignored in this stub, unlike
        /// Unity, which builds one query matching any of the given descriptions.
        /// </summary>
        public EntityQuery GetEntityQuery(params EntityQueryDesc[] queryDesc) => RegisterQuery(QueryDesc.From(queryDesc[0]));

        /// <summary>The system updates only while an entity with T exists (or, for a system type, while that system exists).</summary>
        public void RequireForUpdate<T>() => RequireForUpdate(typeof(T));
        internal void RequireForUpdate(Type t)
        {
            if (typeof(ComponentSystemBase).IsAssignableFrom(t) || typeof(ISystem).IsAssignableFrom(t)) m_RequiredSystems.Add(t);
            else m_RequiredQueries.Add(RegisterQuery(QueryDesc.From(new ComponentType[] { t })));
        }
        public void RequireForUpdate(EntityQuery query) { if (!m_Queries.Contains(query)) m_Queries.Add(query); m_RequiredQueries.Add(query); }

        public ComponentLookup<T> GetComponentLookup<T>(bool isReadOnly = false) where T : struct, IComponentData => new ComponentLookup<T>(EntityManager, isReadOnly);

        internal bool ShouldRun()
        {
            if (m_RequiredQueries.Count > 0 || m_RequiredSystems.Count > 0 || m_RequireAny.Count > 0)
            {
                foreach (var t in m_RequiredSystems) if (World.Find(t) == null) return false;
                foreach (var q in m_RequiredQueries) if (q.IsEmpty) return false;
                foreach (var any in m_RequireAny) if (any.All(q => q.IsEmpty)) return false;
                return true;
            }
            if (m_System.SystemType.IsDefined(typeof(RequireMatchingQueriesForUpdateAttribute), true) && m_Queries.Count > 0)
                return m_Queries.Any(q => !q.IsEmpty);
            return true;
        }
    }

    public interface ISystem
    {
        void OnCreate(ref SystemState state) { }
        void OnUpdate(ref SystemState state) { }
        void OnDestroy(ref SystemState state) { }
    }
    public interface ISystemStartStop
    {
        void OnStartRunning(ref SystemState state);
        void OnStopRunning(ref SystemState state);
    }

    public abstract class ComponentSystemBase
    {
        internal SystemState[] m_StateRef;   // one slot, so CheckedStateRef can hand out a ref
        World m_World;
        bool m_Running, m_Created;
        internal virtual Type SystemType => GetType();
        internal SystemState State => m_StateRef[0];
        public bool Enabled { get; set; } = true;
        public World World => m_World;
        public EntityManager EntityManager => m_World.EntityManager;

        protected virtual void OnCreate() { }
        protected virtual void OnStartRunning() { }
        protected virtual void OnStopRunning() { }
        protected virtual void OnDestroy() { }
        internal virtual void CallCreate() => OnCreate();
        internal virtual void CallStart() => OnStartRunning();
        internal virtual void CallStop() => OnStopRunning();
        internal virtual void CallDestroy() => OnDestroy();
        internal virtual void CallUpdate() { }

        internal void Attach(World world)
        {
            m_World = world;
            m_StateRef = new[] { new SystemState(this) };
            SystemAPI.Run(State, CallCreate);
            m_Created = true;
        }
        internal void Destroy()
        {
            if (!m_Created) return;
            m_Created = false;
            try { if (m_Running) { m_Running = false; SystemAPI.Run(State, CallStop); } SystemAPI.Run(State, CallDestroy); }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }
        }

        public bool ShouldRunSystem() => m_Created && State.ShouldRun();

        /// <summary>Runs OnUpdate when enabled and its requirements are met; OnStartRunning/OnStopRunning on changes.</summary>
        public virtual void Update()
        {
            if (!m_Created) return;
            bool run = Enabled && ShouldRunSystem();
            if (!run)
            {
                if (m_Running) { m_Running = false; SystemAPI.Run(State, CallStop); }
                return;
            }
            if (!m_Running) { m_Running = true; SystemAPI.Run(State, CallStart); }
            SystemAPI.Run(State, CallUpdate);
        }

        protected internal EntityQuery GetEntityQuery(params ComponentType[] componentTypes) => State.GetEntityQuery(componentTypes);
        protected internal EntityQuery GetEntityQuery(params EntityQueryDesc[] queryDesc) => State.GetEntityQuery(queryDesc);
        protected internal void RequireForUpdate<T>() => State.RequireForUpdate<T>();
        protected internal void RequireForUpdate(EntityQuery query) => State.RequireForUpdate(query);
        protected internal ComponentLookup<T> GetComponentLookup<T>(bool isReadOnly = false) where T : struct, IComponentData => State.GetComponentLookup<T>(isReadOnly);
    }

    public abstract class SystemBase : ComponentSystemBase
    {
        protected abstract void OnUpdate();
        internal override void CallUpdate() => OnUpdate();
        public JobHandle Dependency { get => State.Dependency; set => State.Dependency = value; }
        protected internal ForEachLambdaJobDescription Entities => new ForEachLambdaJobDescription(State);
    }

    /// <summary>Holds one boxed ISystem struct, so its fields persist between updates.</summary>
    [DisableAutoCreation]
    internal sealed class UnmanagedSystem : ComponentSystemBase
    {
        internal readonly object Instance;
        internal UnmanagedSystem(object instance) { Instance = instance; }
        internal override Type SystemType => Instance.GetType();
        internal override void CallCreate() => ((ISystem)Instance).OnCreate(ref m_StateRef[0]);
        internal override void CallUpdate() => ((ISystem)Instance).OnUpdate(ref m_StateRef[0]);
        internal override void CallDestroy() => ((ISystem)Instance).OnDestroy(ref m_StateRef[0]);
        internal override void CallStart() { if (Instance is ISystemStartStop s) s.OnStartRunning(ref m_StateRef[0]); }
        internal override void CallStop() { if (Instance is ISystemStartStop s) s.OnStopRunning(ref m_StateRef[0]); }
        public override string ToString() => SystemType.Name;
    }

    // ---- groups ----
    public abstract class ComponentSystemGroup : SystemBase
    {
        readonly List<ComponentSystemBase> m_Systems = new List<ComponentSystemBase>();
        bool m_Dirty;
        public bool EnableSystemSorting { get; set; } = true;
        public void AddSystemToUpdateList(ComponentSystemBase sys) { if (sys != null && sys != this && !m_Systems.Contains(sys)) { m_Systems.Add(sys); m_Dirty = true; } }
        public void SortSystems()
        {
            if (EnableSystemSorting) SystemSorter.Sort(m_Systems);
            m_Dirty = false;
            foreach (var g in m_Systems.OfType<ComponentSystemGroup>()) g.SortSystems();
        }
        protected override void OnUpdate() => UpdateAllSystems();
        internal void UpdateAllSystems()
        {
            if (m_Dirty) SortSystems();
            foreach (var s in m_Systems.ToArray())
            {
                if (!s.World?.IsCreated ?? true) continue;
                try { s.Update(); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }
        }
    }

    public class InitializationSystemGroup : ComponentSystemGroup
    {
        /// <summary>Advances the world clock by the frame's delta time, as the engine's world-time system does.</summary>
        protected override void OnUpdate()
        {
            float dt = UnityEngine.Time.deltaTime;
            World.SetTime(new TimeData(World.Time.ElapsedTime + dt, dt));
            base.OnUpdate();
        }
    }
    public class SimulationSystemGroup : ComponentSystemGroup { }
    public class PresentationSystemGroup : ComponentSystemGroup { }

    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    [UpdateAfter(typeof(BeginSimulationEntityCommandBufferSystem))]
    public class FixedStepSimulationSystemGroup : ComponentSystemGroup
    {
        float m_Timestep = 1f / 60f;
        double m_LastStepTime;
        bool m_Started;
        /// <summary>The fixed step, 1/60 s by default as the engine documents.</summary>
        public float Timestep { get => m_Timestep; set => m_Timestep = Math.Clamp(value, 0.0001f, 10f); }

        protected override void OnUpdate()
        {
            float step = Timestep;
            double now = World.Time.ElapsedTime;
            if (!m_Started) { m_Started = true; m_LastStepTime = now - step; }
            double final = Math.Min(now, m_LastStepTime + Math.Max(World.MaximumDeltaTime, step));
            while (final - m_LastStepTime >= step - 1e-7)
            {
                m_LastStepTime += step;
                World.PushTime(new TimeData(m_LastStepTime, step));
                try { UpdateAllSystems(); }
                finally { World.PopTime(); }
            }
            if (now - m_LastStepTime > step) m_LastStepTime = now - step; // drop what the per-frame cap skipped
        }
    }

    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    [UpdateBefore(typeof(EndSimulationEntityCommandBufferSystem))]
    public class LateSimulationSystemGroup : ComponentSystemGroup { }

    // ---- command-buffer systems ----

    public abstract class EntityCommandBufferSystem : SystemBase
    {
        internal readonly List<EntityCommandBuffer> m_Pending = new List<EntityCommandBuffer>();
        public EntityCommandBuffer CreateCommandBuffer()
        {
            var b = new EntityCommandBuffer(Allocator.TempJob);
            m_Pending.Add(b);
            return b;
        }
        /// <summary>
        /// An empty body in this stub, as jobs here run at once; Unity records the handle and
        /// completes that producer job before the buffers are played back.
        /// </summary>
        public void AddJobHandleForProducer(JobHandle producerJob) { }
        // The singleton entities keep the engine's entity numbering (seeds derive from entity indices).
        protected void RegisterSingleton<T>(T singleton) where T : struct, IComponentData
        {
            var e = EntityManager.CreateEntity();
            EntityManager.AddComponentData(e, singleton);
            EntityManager.SetName(e, GetType().Name);
        }
        /// <summary>Plays back, in creation order, every buffer created since the last update.</summary>
        protected override void OnUpdate()
        {
            var list = m_Pending.ToArray();
            m_Pending.Clear();
            foreach (var b in list)
            {
                try { if (b.IsCreated) b.Playback(EntityManager); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
                finally { b.Dispose(); }
            }
        }
    }

    [UpdateInGroup(typeof(InitializationSystemGroup), OrderFirst = true)]
    public class BeginInitializationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData { }
        protected override void OnCreate() { base.OnCreate(); RegisterSingleton(new Singleton()); }
    }
    [UpdateInGroup(typeof(InitializationSystemGroup), OrderLast = true)]
    public class EndInitializationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData { }
        protected override void OnCreate() { base.OnCreate(); RegisterSingleton(new Singleton()); }
    }
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    public class BeginSimulationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData { }
        protected override void OnCreate() { base.OnCreate(); RegisterSingleton(new Singleton()); }
    }
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    public class EndSimulationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData { }
        protected override void OnCreate() { base.OnCreate(); RegisterSingleton(new Singleton()); }
    }
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup), OrderFirst = true)]
    public class BeginFixedStepSimulationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData { }
        protected override void OnCreate() { base.OnCreate(); RegisterSingleton(new Singleton()); }
    }
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup), OrderLast = true)]
    public class EndFixedStepSimulationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData { }
        protected override void OnCreate() { base.OnCreate(); RegisterSingleton(new Singleton()); }
    }
    [UpdateInGroup(typeof(PresentationSystemGroup), OrderFirst = true)]
    public class BeginPresentationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData { }
        protected override void OnCreate() { base.OnCreate(); RegisterSingleton(new Singleton()); }
    }

    /// <summary>Orders a group's systems: OrderFirst, then the rest, then OrderLast; UpdateBefore/After among siblings; by name otherwise.</summary>
    internal static class SystemSorter
    {
        static int Bucket(Type t, Type group)
        {
            foreach (var a in t.GetCustomAttributes<UpdateInGroupAttribute>(true))
                if (a.GroupType == group || a.GroupType.IsAssignableFrom(group)) return a.OrderFirst ? 0 : a.OrderLast ? 2 : 1;
            return 1;
        }
        public static void Sort(List<ComponentSystemBase> systems)
        {
            if (systems.Count < 2) return;
            var result = new List<ComponentSystemBase>();
            for (int bucket = 0; bucket < 3; bucket++)
            {
                var items = systems.Where(s => Bucket(s.SystemType, SystemGroups.GroupOf(s.SystemType)) == bucket).OrderBy(s => s.SystemType.FullName, StringComparer.Ordinal).ToList();
                var after = items.ToDictionary(s => s, s => new HashSet<ComponentSystemBase>()); // s runs after these
                foreach (var s in items)
                {
                    foreach (var a in s.SystemType.GetCustomAttributes<UpdateAfterAttribute>(true))
                        foreach (var o in items) if (o != s && a.SystemType.IsAssignableFrom(o.SystemType)) after[s].Add(o);
                    foreach (var b in s.SystemType.GetCustomAttributes<UpdateBeforeAttribute>(true))
                        foreach (var o in items) if (o != s && b.SystemType.IsAssignableFrom(o.SystemType)) after[o].Add(s);
                }
                while (items.Count > 0)
                {
                    // A cycle is broken by taking the first remaining system by name, unlike
                    // Unity, which reports circular ordering attributes as an error.
                    var next = items.FirstOrDefault(s => after[s].All(result.Contains)) ?? items[0]; // a cycle: take by name
                    items.Remove(next);
                    result.Add(next);
                }
            }
            systems.Clear();
            systems.AddRange(result);
        }
    }

    internal static class SystemGroups
    {
        public static Type GroupOf(Type t)
        {
            var a = t.GetCustomAttributes<UpdateInGroupAttribute>(true).FirstOrDefault();
            return a?.GroupType ?? typeof(SimulationSystemGroup);
        }
        public static bool IsRoot(Type t) => t == typeof(InitializationSystemGroup) || t == typeof(SimulationSystemGroup) || t == typeof(PresentationSystemGroup);
    }

    public static class DefaultWorldInitialization
    {
        /// <summary>Creates the default world with every system of the loaded assemblies, sorted into their groups.</summary>
        public static World Initialize(string defaultWorldName, bool editorWorld = false)
        {
            var world = new World(defaultWorldName);
            World.DefaultGameObjectInjectionWorld = world;
            AddSystemsToRootLevelSystemGroups(world, GetAllSystems());
            ScriptBehaviourUpdateOrder.AppendWorldToCurrentPlayerLoop(world);
            return world;
        }

        public static IReadOnlyList<Type> GetAllSystems()
        {
            var list = new List<Type>();
            foreach (var t in TypeScan.AllTypes())
            {
                // Unlike Unity, WorldSystemFilter attributes are not checked here, so every
                // concrete system type is taken unless DisableAutoCreation is set on it or on its
                // assembly.
                if (t.IsAbstract || t.ContainsGenericParameters || t.IsDefined(typeof(DisableAutoCreationAttribute), false)) continue;
                if (t.Assembly.IsDefined(typeof(DisableAutoCreationAttribute))) continue;
                bool managed = typeof(ComponentSystemBase).IsAssignableFrom(t) && t.IsClass;
                bool unmanaged = t.IsValueType && typeof(ISystem).IsAssignableFrom(t);
                if (!managed && !unmanaged) continue;
                list.Add(t);
            }
            return list.OrderBy(t => t.FullName, StringComparer.Ordinal).ToList();
        }

        public static void AddSystemsToRootLevelSystemGroups(World world, IEnumerable<Type> systemTypes)
        {
            world.GetOrCreate(typeof(InitializationSystemGroup));
            world.GetOrCreate(typeof(SimulationSystemGroup));
            world.GetOrCreate(typeof(PresentationSystemGroup));
            foreach (var t in systemTypes)
            {
                ComponentSystemBase sys;
                try { sys = world.GetOrCreate(t); }
                catch (Exception e) { UnityEngine.Debug.LogException(e.InnerException ?? e); continue; }
                if (SystemGroups.IsRoot(t)) continue;
                var group = world.GetOrCreate(SystemGroups.GroupOf(t)) as ComponentSystemGroup;
                group?.AddSystemToUpdateList(sys);
            }
            // groups created on demand (as a group of some system) still need a parent
            foreach (var g in world.Systems.OfType<ComponentSystemGroup>().ToArray())
            {
                if (SystemGroups.IsRoot(g.SystemType)) continue;
                var parent = world.GetOrCreate(SystemGroups.GroupOf(g.SystemType)) as ComponentSystemGroup;
                parent?.AddSystemToUpdateList(g);
            }
            foreach (var root in new[] { typeof(InitializationSystemGroup), typeof(SimulationSystemGroup), typeof(PresentationSystemGroup) })
                ((ComponentSystemGroup)world.Find(root)).SortSystems();
        }

    }

    public static class ScriptBehaviourUpdateOrder
    {
        /// <summary>
        /// Only adds the world to the list that PlayerLoopBridge walks, so its root groups update
        /// only when that class's methods are called, unlike Unity, which inserts the groups into
        /// the engine's PlayerLoop.
        /// </summary>
        public static void AppendWorldToCurrentPlayerLoop(World world) { if (!PlayerLoopBridge.s_Worlds.Contains(world)) PlayerLoopBridge.s_Worlds.Add(world); }
    }

    /// <summary>The engine's player loop calls these each frame for the worlds appended to it.</summary>
    public static class PlayerLoopBridge
    {
        internal static readonly List<World> s_Worlds = new List<World>();
        static void Each<T>() where T : ComponentSystemGroup
        {
            foreach (var w in s_Worlds.ToArray())
            {
                if (!w.IsCreated) continue;
                try { w.GetExistingSystemManaged<T>()?.Update(); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }
        }
        public static void Initialization() => Each<InitializationSystemGroup>();
        public static void Simulation() => Each<SimulationSystemGroup>();
        public static void Presentation() => Each<PresentationSystemGroup>();
        /// <summary>Disposes every world and clears the stand-in's entity statics.</summary>
        public static void Reset()
        {
            foreach (var w in World.All.ToArray()) w.Dispose();
            s_Worlds.Clear();
            World.DefaultGameObjectInjectionWorld = null;
            SystemAPI.ResetState();
        }
    }

    /// <summary>Types of the loaded assemblies that build on this stand-in.</summary>
    internal static class TypeScan
    {
        static bool Relevant(Assembly a)
        {
            if (a.IsDynamic) return false;
            var own = typeof(TypeScan).Assembly;
            return a == own || a.GetReferencedAssemblies().Any(n => n.Name == own.GetName().Name);
        }
        public static IEnumerable<Assembly> Assemblies()
        {
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            var entry = Assembly.GetEntryAssembly();
            if (entry != null) queue.Enqueue(entry);
            var result = new List<Assembly>();
            while (queue.Count > 0)
            {
                var a = queue.Dequeue();
                if (a.IsDynamic || !seen.Add(a.FullName)) continue;
                var name = a.GetName().Name ?? "";
                if (name.StartsWith("System") || name.StartsWith("Microsoft") || name == "mscorlib" || name == "netstandard") continue;
                if (Relevant(a)) result.Add(a);
                foreach (var r in a.GetReferencedAssemblies())
                {
                    if (r.Name.StartsWith("System") || r.Name.StartsWith("Microsoft") || seen.Contains(r.FullName)) continue;
                    try { queue.Enqueue(Assembly.Load(r)); } catch { }
                }
            }
            return result;
        }
        public static IEnumerable<Type> AllTypes()
        {
            foreach (var a in Assemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types) yield return t;
            }
        }
    }
}
