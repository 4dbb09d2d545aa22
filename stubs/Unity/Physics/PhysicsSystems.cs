// Stand-in for Unity Physics systems (Unity.Physics.Systems): the plain fixed step (integrate velocities with gravity, find overlapping pairs).
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace Unity.Physics.Systems
{
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    public partial class PhysicsSystemGroup : ComponentSystemGroup { }

    [UpdateInGroup(typeof(PhysicsSystemGroup), OrderFirst = true)]
    public partial class PhysicsInitializeGroup : ComponentSystemGroup { }

    [UpdateInGroup(typeof(PhysicsSystemGroup))]
    [UpdateAfter(typeof(PhysicsInitializeGroup))]
    public partial class PhysicsSimulationGroup : ComponentSystemGroup { }

    // The simulation's stages: the body pairs are found first, and body pairs jobs see them until the contacts are made.
    [UpdateInGroup(typeof(PhysicsSimulationGroup), OrderFirst = true)]
    public partial class PhysicsCreateBodyPairsGroup : ComponentSystemGroup { }

    [UpdateInGroup(typeof(PhysicsSimulationGroup))]
    [UpdateAfter(typeof(PhysicsCreateBodyPairsGroup))]
    public partial class PhysicsCreateContactsGroup : ComponentSystemGroup { }

    [UpdateInGroup(typeof(PhysicsInitializeGroup), OrderFirst = true)]
    public partial class BuildPhysicsWorld : SystemBase
    {
        internal PhysicsWorldData Data;

        protected override void OnCreate()
        {
            Data = PhysicsWorldData.Create();
            var e = EntityManager.CreateEntity();
            EntityManager.AddComponentData(e, new PhysicsWorldSingleton { PhysicsWorld = new PhysicsWorld { Id = Data.Id } });
            EntityManager.AddComponentData(e, new SimulationSingleton { WorldId = Data.Id });
        }

        protected override void OnDestroy()
        {
            if (Data != null) PhysicsWorldData.Release(Data.Id);
        }

        protected override void OnUpdate()
        {
            // With integrate false, this call only snapshots the bodies into world-space shapes.
            // Unlike the library's build step, it builds no broadphase tree.
            PhysicsStepper.Build(EntityManager, Data, 0f, false);
        }
    }

    // Steps the world built this fixed step: integrates moving bodies, then records the overlapping pairs.
    [UpdateInGroup(typeof(PhysicsCreateBodyPairsGroup), OrderFirst = true)]
    public partial class PhysicsStepSystem : SystemBase
    {
        protected override void OnUpdate()
        {
            var build = World.GetExistingSystemManaged<BuildPhysicsWorld>();
            if (build == null || build.Data == null) return;
            // Bodies are moved before the pairs are found, and nothing in this stub solves
            // contacts or joints. Overlapping bodies pass through each other, where Unity Physics
            // would push them apart.
            PhysicsStepper.Build(EntityManager, build.Data, SystemAPI.Time.DeltaTime, true);
            build.Data.FindPairs(PhysicsStepper.JointPairsWithoutCollision(EntityManager));
        }
    }

    // Makes this step's collision events from the pairs left enabled; the body pairs are used up.
    [UpdateInGroup(typeof(PhysicsCreateContactsGroup), OrderFirst = true)]
    internal partial class PhysicsCreateContactsSystem : SystemBase
    {
        protected override void OnUpdate() => World.GetExistingSystemManaged<BuildPhysicsWorld>()?.Data?.CreateContacts();
    }

    // Transforms and velocities are written by the step itself; this system marks the export point other systems order against.
    [UpdateInGroup(typeof(PhysicsSystemGroup), OrderLast = true)]
    [UpdateAfter(typeof(PhysicsSimulationGroup))]
    public partial class ExportPhysicsWorld : SystemBase
    {
        protected override void OnUpdate() { }
    }

    internal static class PhysicsStepper
    {
        /// <summary>
        /// Gravity is fixed in this stub. No PhysicsStep singleton is read, so a scene's own
        /// gravity setting has no effect here.
        /// </summary>
        public static readonly float3 Gravity = new float3(0f, -9.81f, 0f);

        static bool Usable(EntityManager em, Entity e) =>
            em.Exists(e) && !em.HasComponent<Prefab>(e) && !em.HasComponent<Disabled>(e);

        static float4x4 WorldMatrix(EntityManager em, Entity e)
        {
            if (!em.HasComponent<Parent>(e) && em.HasComponent<LocalTransform>(e))
            {
                var lt = em.GetComponentData<LocalTransform>(e);
                var m = float4x4.TRS(lt.Position, lt.Rotation, new float3(lt.Scale));
                if (em.HasComponent<PostTransformMatrix>(e)) m = math.mul(m, em.GetComponentData<PostTransformMatrix>(e).Value);
                return m;
            }
            if (em.HasComponent<LocalToWorld>(e)) return em.GetComponentData<LocalToWorld>(e).Value;
            return float4x4.identity;
        }

        static Entity[] LineageOf(EntityManager em, Entity e)
        {
            var l = new List<Entity> { e };
            for (int i = 0; i < 64 && em.HasComponent<Parent>(e); i++)
            {
                e = em.GetComponentData<Parent>(e).Value;
                if (!em.Exists(e)) break;
                l.Add(e);
            }
            return l.ToArray();
        }

        static void Collect(EntityManager em, ComponentType type, List<Entity> into, HashSet<Entity> seen)
        {
            var q = em.CreateEntityQuery(type);
            var arr = q.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < arr.Length; i++) if (seen.Add(arr[i])) into.Add(arr[i]);
            arr.Dispose();
        }

        public static void Build(EntityManager em, PhysicsWorldData data, float dt, bool integrate)
        {
            var entities = new List<Entity>();
            var seen = new HashSet<Entity>();
            Collect(em, ComponentType.ReadOnly<PhysicsVelocity>(), entities, seen);
            Collect(em, ComponentType.ReadOnly<PhysicsCollider>(), entities, seen);

            var moving = new List<PhysicsWorldData.BodyData>();
            var statics = new List<PhysicsWorldData.BodyData>();
            foreach (var e in entities)
            {
                if (!Usable(em, e)) continue;
                bool hasVel = em.HasComponent<PhysicsVelocity>(e);
                bool dynamic = hasVel && em.HasComponent<PhysicsMass>(e) && em.GetComponentData<PhysicsMass>(e).InverseMass > 0f;
                if (integrate && hasVel && !em.HasComponent<Parent>(e) && em.HasComponent<LocalTransform>(e))
                    Integrate(em, e, dynamic, dt);

                var m = WorldMatrix(em, e);
                var b = new PhysicsWorldData.BodyData { HasVelocity = hasVel, IsDynamic = dynamic, Lineage = LineageOf(em, e) };
                b.Body = new RigidBody { Entity = e };
                if (em.HasComponent<PhysicsCollider>(e))
                {
                    var pc = em.GetComponentData<PhysicsCollider>(e);
                    if (pc.Value.IsCreated)
                    {
                        b.HasShape = true;
                        b.Collider = pc.Value.Value;
                        b.Shape = WorldShape.From(b.Collider, m);
                        b.Aabb = b.Shape.Bounds();
                    }
                }
                (hasVel ? moving : statics).Add(b);
            }
            data.Bodies.Clear();
            data.Bodies.AddRange(moving);
            data.Bodies.AddRange(statics);
        }

        static void Integrate(EntityManager em, Entity e, bool dynamic, float dt)
        {
            var v = em.GetComponentData<PhysicsVelocity>(e);
            var lt = em.GetComponentData<LocalTransform>(e);
            if (dynamic)
            {
                float gf = em.HasComponent<PhysicsGravityFactor>(e) ? em.GetComponentData<PhysicsGravityFactor>(e).Value : 1f;
                v.Linear += Gravity * gf * dt;
                if (em.HasComponent<PhysicsDamping>(e))
                {
                    var d = em.GetComponentData<PhysicsDamping>(e);
                    v.Linear *= math.clamp(1f - d.Linear * dt, 0f, 1f);
                    v.Angular *= math.clamp(1f - d.Angular * dt, 0f, 1f);
                }
            }
            lt.Position += v.Linear * dt;
            float w = math.length(v.Angular);
            if (w > 1e-9f)
                lt.Rotation = math.normalize(math.mul(lt.Rotation, quaternion.AxisAngle(v.Angular / w, w * dt)));
            em.SetComponentData(e, lt);
            em.SetComponentData(e, v);
        }

        public static HashSet<(Entity, Entity)> JointPairsWithoutCollision(EntityManager em)
        {
            var set = new HashSet<(Entity, Entity)>();
            var q = em.CreateEntityQuery(ComponentType.ReadOnly<PhysicsConstrainedBodyPair>());
            var arr = q.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < arr.Length; i++)
            {
                var p = em.GetComponentData<PhysicsConstrainedBodyPair>(arr[i]);
                if (p.EnableCollision == 0) set.Add((p.EntityA, p.EntityB));
            }
            arr.Dispose();
            return set;
        }
    }
}
