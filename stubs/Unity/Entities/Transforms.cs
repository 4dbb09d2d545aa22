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

        public static readonly LocalTransform Identity = new LocalTransform { Scale = 1f, Rotation = quaternion.identity };
        public static LocalTransform FromPosition(float3 position) => new LocalTransform { Position = position, Scale = 1f, Rotation = quaternion.identity };
        public static LocalTransform FromPosition(float x, float y, float z) => FromPosition(new float3(x, y, z));
        public static LocalTransform FromRotation(quaternion rotation) => new LocalTransform { Scale = 1f, Rotation = rotation };
        public static LocalTransform FromScale(float scale) => new LocalTransform { Scale = scale, Rotation = quaternion.identity };
        public static LocalTransform FromPositionRotation(float3 position, quaternion rotation) => new LocalTransform { Position = position, Scale = 1f, Rotation = rotation };
        public static LocalTransform FromPositionRotationScale(float3 position, quaternion rotation, float scale) => new LocalTransform { Position = position, Scale = scale, Rotation = rotation };
        public static LocalTransform FromMatrix(float4x4 matrix)
        {
            var c0 = new float3(matrix.c0.x, matrix.c0.y, matrix.c0.z);
            return FromPositionRotationScale(new float3(matrix.c3.x, matrix.c3.y, matrix.c3.z), TransformMath.RotationOf(matrix), math.length(c0));
        }

        public float3 Right() => math.mul(Rotation, new float3(1, 0, 0));
        public float3 Up() => math.mul(Rotation, new float3(0, 1, 0));
        public float3 Forward() => math.mul(Rotation, new float3(0, 0, 1));
        public float3 Left() => -Right();
        public float3 Down() => -Up();
        public float3 Back() => -Forward();
        public float4x4 ToMatrix() => float4x4.TRS(Position, Rotation, new float3(Scale, Scale, Scale));
        public float4x4 ToInverseMatrix() => math.inverse(ToMatrix());
        public float3 TransformPoint(float3 point) => Position + math.mul(Rotation, point * Scale);
        public float3 InverseTransformPoint(float3 point) => math.mul(math.inverse(Rotation), point - Position) / Scale;
        public float3 TransformDirection(float3 direction) => math.mul(Rotation, direction);
        public float3 InverseTransformDirection(float3 direction) => math.mul(math.inverse(Rotation), direction);
        public quaternion TransformRotation(quaternion rotation) => math.mul(Rotation, rotation);
        public LocalTransform TransformTransform(in LocalTransform t) => new LocalTransform { Position = TransformPoint(t.Position), Scale = Scale * t.Scale, Rotation = math.mul(Rotation, t.Rotation) };
        public LocalTransform WithPosition(float3 position) { var t = this; t.Position = position; return t; }
        public LocalTransform WithPosition(float x, float y, float z) => WithPosition(new float3(x, y, z));
        public LocalTransform WithRotation(quaternion rotation) { var t = this; t.Rotation = rotation; return t; }
        public LocalTransform WithScale(float scale) { var t = this; t.Scale = scale; return t; }
        public LocalTransform Translate(float3 translation) => WithPosition(Position + translation);
        public LocalTransform ApplyScale(float scale) => WithScale(Scale * scale);
        public LocalTransform Rotate(quaternion rotation) => WithRotation(math.mul(rotation, Rotation));
        public LocalTransform RotateX(float angle) => Rotate(quaternion.RotateX(angle));
        public LocalTransform RotateY(float angle) => Rotate(quaternion.RotateY(angle));
        public LocalTransform RotateZ(float angle) => Rotate(quaternion.RotateZ(angle));
        public override string ToString() => $"LocalTransform(Position={Position}, Rotation={Rotation}, Scale={Scale})";
    }

    public struct LocalToWorld : IComponentData
    {
        public float4x4 Value;
        public float3 Position => new float3(Value.c3.x, Value.c3.y, Value.c3.z);
        public float3 Right => math.normalize(new float3(Value.c0.x, Value.c0.y, Value.c0.z));
        public float3 Up => math.normalize(new float3(Value.c1.x, Value.c1.y, Value.c1.z));
        public float3 Forward => math.normalize(new float3(Value.c2.x, Value.c2.y, Value.c2.z));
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
            foreach (var e in all.Match()) World(em, e, done, 0);
        }

        static float4x4 World(EntityManager em, Entity e, Dictionary<Entity, float4x4> done, int depth)
        {
            if (done.TryGetValue(e, out var m)) return m;
            bool hasLocal = em.TryBox(e, typeof(LocalTransform)) is Box<LocalTransform> lt;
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
