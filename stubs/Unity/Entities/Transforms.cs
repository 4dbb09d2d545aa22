// Stand-in for Unity.Transforms: LocalTransform, LocalToWorld, Parent, PostTransformMatrix and the transform system group that computes world matrices.
using System.Collections.Generic;
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Transforms
{
    public struct LocalTransform : IComponentData
    {
        public float3 Position;
        public float Scale;
        public quaternion Rotation;

        public static LocalTransform FromPosition(float3 position) => new LocalTransform { Position = position, Scale = 1f, Rotation = quaternion.identity };
        public static LocalTransform FromPosition(float x, float y, float z) => FromPosition(new float3(x, y, z));

        public float4x4 ToMatrix() => float4x4.TRS(Position, Rotation, new float3(Scale, Scale, Scale));
        public override string ToString() => $"LocalTransform(Position={Position}, Rotation={Rotation}, Scale={Scale})";
    }

    public struct LocalToWorld : IComponentData
    {
        public float4x4 Value;
        public float3 Position => new float3(Value.c3.x, Value.c3.y, Value.c3.z);
        public quaternion Rotation => TransformMath.RotationOf(Value);
    }

    public struct Parent : IComponentData { public Entity Value; }
    public struct PostTransformMatrix : IComponentData { public float4x4 Value; }

    internal static class TransformMath
    {
        public static quaternion RotationOf(float4x4 m)
        {
            var r = new float3x3(math.normalizesafe(new float3(m.c0.x, m.c0.y, m.c0.z)), math.normalizesafe(new float3(m.c1.x, m.c1.y, m.c1.z)), math.normalizesafe(new float3(m.c2.x, m.c2.y, m.c2.z)));
            return math.normalizesafe(new quaternion(r));
        }
    }

    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(FixedStepSimulationSystemGroup))]
    public class TransformSystemGroup : ComponentSystemGroup { }

    /// <summary>LocalToWorld = parent's LocalToWorld x TRS(LocalTransform) x PostTransformMatrix, for every entity with LocalToWorld and LocalTransform or Parent.</summary>
    [UpdateInGroup(typeof(TransformSystemGroup))]
    public partial struct LocalToWorldSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            var em = state.EntityManager;
            var done = new Dictionary<Entity, float4x4>();
            var all = new EntityQueryBuilder(Unity.Collections.Allocator.Temp).WithAll<LocalToWorld>().WithOptions(EntityQueryOptions.IncludePrefab | EntityQueryOptions.IncludeDisabledEntities).Build(em);
            // Every matched entity is resolved here at once, on the calling thread: World computes
            // parents first by recursion and caches each result in done. Unity's
            // LocalToWorldSystem instead schedules jobs for this work.
            foreach (var e in all.Match()) World(em, e, done, 0);
        }

        static float4x4 World(EntityManager em, Entity e, Dictionary<Entity, float4x4> done, int depth)
        {
            if (done.TryGetValue(e, out var m)) return m;
            bool hasLocal = em.TryBox(e, typeof(LocalTransform)) is Box<LocalTransform>;
            var parentBox = em.TryBox(e, typeof(Parent)) as Box<Parent>;
            var l2w = em.TryBox(e, typeof(LocalToWorld)) as Box<LocalToWorld>;
            if (!hasLocal && parentBox == null) m = l2w != null ? l2w.Value.Value : float4x4.identity;
            else
            {
                m = hasLocal ? ((Box<LocalTransform>)em.TryBox(e, typeof(LocalTransform))).Value.ToMatrix() : float4x4.identity;
                if (em.TryBox(e, typeof(PostTransformMatrix)) is Box<PostTransformMatrix> post) m = math.mul(m, post.Value.Value);
                if (parentBox != null && em.Exists(parentBox.Value.Value) && depth < 64) m = math.mul(World(em, parentBox.Value.Value, done, depth + 1), m);
            }
            if (l2w != null) l2w.Value.Value = m;
            done[e] = m;
            return m;
        }
    }
}
