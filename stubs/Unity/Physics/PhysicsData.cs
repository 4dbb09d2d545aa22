// Stand-in for Unity Physics (com.unity.physics): body components, collider shapes, filters, materials, mass, Math.
using System;
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct PhysicsVelocity : IComponentData
    {
        public float3 Linear;
        public float3 Angular;
        public static readonly PhysicsVelocity Zero = default;
    }

    public struct PhysicsDamping : IComponentData
    {
        public float Linear;
        public float Angular;
    }

    public struct PhysicsGravityFactor : IComponentData
    {
        public float Value;
    }

    public struct PhysicsWorldIndex : ISharedComponentData, IEquatable<PhysicsWorldIndex>
    {
        public uint Value;
        public PhysicsWorldIndex(uint worldIndex = 0) { Value = worldIndex; }
        public bool Equals(PhysicsWorldIndex other) => Value == other.Value;
        public override bool Equals(object obj) => obj is PhysicsWorldIndex o && Equals(o);
        public override int GetHashCode() => (int)Value;
    }

    public struct MassDistribution
    {
        public RigidTransform Transform;
        public float3 InertiaTensor;
    }

    public struct MassProperties
    {
        public MassDistribution MassDistribution;
        public float Volume;
        public float AngularExpansionFactor;
        public static readonly MassProperties UnitSphere = new MassProperties
        {
            MassDistribution = new MassDistribution { Transform = RigidTransform.identity, InertiaTensor = new float3(0.4f) },
            Volume = 4f / 3f * math.PI,
            AngularExpansionFactor = 0f
        };
    }

    public struct PhysicsMass : IComponentData
    {
        public RigidTransform Transform;
        public float InverseMass;
        public float3 InverseInertia;
        public float AngularExpansionFactor;

        public float3 CenterOfMass { get => Transform.pos; set => Transform.pos = value; }
        public quaternion InertiaOrientation { get => Transform.rot; set => Transform.rot = value; }
        public bool IsKinematic => InverseMass == 0f && math.all(InverseInertia == float3.zero);

        public static PhysicsMass CreateDynamic(MassProperties massProperties, float mass)
        {
            if (mass <= 0f) throw new ArgumentOutOfRangeException(nameof(mass));
            return new PhysicsMass
            {
                Transform = massProperties.MassDistribution.Transform,
                InverseMass = 1f / mass,
                InverseInertia = 1f / (massProperties.MassDistribution.InertiaTensor * mass),
                AngularExpansionFactor = massProperties.AngularExpansionFactor
            };
        }

        public static PhysicsMass CreateKinematic(MassProperties massProperties) => new PhysicsMass
        {
            Transform = massProperties.MassDistribution.Transform,
            InverseMass = 0f,
            InverseInertia = float3.zero,
            AngularExpansionFactor = massProperties.AngularExpansionFactor
        };
    }

    public struct CollisionFilter : IEquatable<CollisionFilter>
    {
        public uint BelongsTo;
        public uint CollidesWith;
        public int GroupIndex;

        public static readonly CollisionFilter Default = new CollisionFilter { BelongsTo = 0xffffffff, CollidesWith = 0xffffffff };
        public bool IsEmpty => BelongsTo == 0 || CollidesWith == 0;

        public static bool IsCollisionEnabled(CollisionFilter a, CollisionFilter b)
        {
            if (a.GroupIndex > 0 && a.GroupIndex == b.GroupIndex) return true;
            if (a.GroupIndex < 0 && a.GroupIndex == b.GroupIndex) return false;
            return (a.BelongsTo & b.CollidesWith) != 0 && (b.BelongsTo & a.CollidesWith) != 0;
        }

        public bool Equals(CollisionFilter o) => BelongsTo == o.BelongsTo && CollidesWith == o.CollidesWith && GroupIndex == o.GroupIndex;
        public override bool Equals(object obj) => obj is CollisionFilter o && Equals(o);
        public override int GetHashCode() => (int)(BelongsTo * 31 + CollidesWith) ^ GroupIndex;
    }

    public enum CollisionResponsePolicy : byte
    {
        Collide = 0,
        RaiseTriggerEvents = 1,
        CollideRaiseCollisionEvents = 3,
        None = 4
    }

    public struct Material
    {
        public enum CombinePolicy : byte { GeometricMean, Minimum, Maximum, ArithmeticMean }
        public CollisionResponsePolicy CollisionResponse;
        public float Friction;
        public float Restitution;
        public CombinePolicy FrictionCombinePolicy;
        public CombinePolicy RestitutionCombinePolicy;
        public byte CustomTags;
        public static readonly Material Default = new Material { Friction = 0.5f, Restitution = 0f, CollisionResponse = CollisionResponsePolicy.Collide };
    }

    public enum ColliderType : byte { Convex = 0, Sphere = 1, Capsule = 2, Triangle = 3, Quad = 4, Box = 5, Cylinder = 6, Mesh = 7, Compound = 8, Terrain = 9 }

    public struct SphereGeometry
    {
        public float3 Center;
        public float Radius;
    }

    public struct BoxGeometry
    {
        public float3 Center;
        public quaternion Orientation;
        public float3 Size;
        public float BevelRadius;
    }

    public struct CapsuleGeometry
    {
        public float3 Vertex0;
        public float3 Vertex1;
        public float Radius;
    }

    public struct Aabb
    {
        public float3 Min;
        public float3 Max;
        public float3 Extents => Max - Min;
        public float3 Center => (Max + Min) * 0.5f;
        public bool Overlaps(Aabb o) => math.all(Max >= o.Min) && math.all(Min <= o.Max);
        public bool Contains(float3 p) => math.all(p >= Min) && math.all(p <= Max);
    }

    public struct ColliderKey : IEquatable<ColliderKey>
    {
        public uint Value;
        public static readonly ColliderKey Empty = new ColliderKey { Value = uint.MaxValue };
        public bool Equals(ColliderKey o) => Value == o.Value;
        public override bool Equals(object obj) => obj is ColliderKey o && Equals(o);
        public override int GetHashCode() => (int)Value;
    }

    // Plain shape description: one primitive (sphere, box, capsule; a mesh keeps its bounds as a box) in body space.
    public struct Collider
    {
        public ColliderType Type;
        public float3 Center;
        public quaternion Orientation;
        public float3 Size;
        public float Radius;
        public float3 Vertex0;
        public float3 Vertex1;
        public CollisionFilter Filter;
        public Material Material;

        public CollisionFilter GetCollisionFilter() => Filter;
        public void SetCollisionFilter(CollisionFilter filter) { Filter = filter; }
        public CollisionResponsePolicy GetCollisionResponse() => Material.CollisionResponse;
        public void SetCollisionResponse(CollisionResponsePolicy response) { Material.CollisionResponse = response; }

        public Aabb CalculateAabb() => CalculateAabb(RigidTransform.identity);
        public Aabb CalculateAabb(RigidTransform transform)
        {
            return WorldShape.From(this, new float4x4(transform.rot, transform.pos)).Bounds();
        }

        public MassProperties MassProperties
        {
            get
            {
                float volume; float3 inertia;
                switch (Type)
                {
                    case ColliderType.Sphere:
                        volume = 4f / 3f * math.PI * Radius * Radius * Radius;
                        inertia = new float3(0.4f * Radius * Radius);
                        break;
                    case ColliderType.Capsule:
                    {
                        float h = math.length(Vertex1 - Vertex0);
                        volume = math.PI * Radius * Radius * (h + 4f / 3f * Radius);
                        float r2 = Radius * Radius, l = h + 2f * Radius;
                        inertia = new float3((3f * r2 + l * l) / 12f, 0.5f * r2, (3f * r2 + l * l) / 12f);
                        break;
                    }
                    default:
                        volume = Size.x * Size.y * Size.z;
                        inertia = new float3(Size.y * Size.y + Size.z * Size.z, Size.x * Size.x + Size.z * Size.z, Size.x * Size.x + Size.y * Size.y) / 12f;
                        break;
                }
                return new MassProperties
                {
                    MassDistribution = new MassDistribution { Transform = new RigidTransform(Orientation, Type == ColliderType.Capsule ? (Vertex0 + Vertex1) * 0.5f : Center), InertiaTensor = math.max(inertia, new float3(1e-6f)) },
                    Volume = volume,
                    AngularExpansionFactor = 0f
                };
            }
        }

        internal static BlobAssetReference<Collider> Make(Collider c, CollisionFilter filter, Material material)
        {
            c.Filter = filter; c.Material = material;
            if (c.Orientation.value.x == 0 && c.Orientation.value.y == 0 && c.Orientation.value.z == 0 && c.Orientation.value.w == 0) c.Orientation = quaternion.identity;
            return BlobAssetReference<Collider>.Create(c);
        }
    }

    public static class SphereCollider
    {
        public static BlobAssetReference<Collider> Create(SphereGeometry geometry) => Create(geometry, CollisionFilter.Default, Material.Default);
        public static BlobAssetReference<Collider> Create(SphereGeometry geometry, CollisionFilter filter) => Create(geometry, filter, Material.Default);
        public static BlobAssetReference<Collider> Create(SphereGeometry geometry, CollisionFilter filter, Material material) =>
            Collider.Make(new Collider { Type = ColliderType.Sphere, Center = geometry.Center, Radius = geometry.Radius, Size = new float3(geometry.Radius * 2f) }, filter, material);
    }

    public static class BoxCollider
    {
        public static BlobAssetReference<Collider> Create(BoxGeometry geometry) => Create(geometry, CollisionFilter.Default, Material.Default);
        public static BlobAssetReference<Collider> Create(BoxGeometry geometry, CollisionFilter filter) => Create(geometry, filter, Material.Default);
        public static BlobAssetReference<Collider> Create(BoxGeometry geometry, CollisionFilter filter, Material material) =>
            Collider.Make(new Collider { Type = ColliderType.Box, Center = geometry.Center, Orientation = geometry.Orientation, Size = geometry.Size }, filter, material);
    }

    public static class CapsuleCollider
    {
        public static BlobAssetReference<Collider> Create(CapsuleGeometry geometry) => Create(geometry, CollisionFilter.Default, Material.Default);
        public static BlobAssetReference<Collider> Create(CapsuleGeometry geometry, CollisionFilter filter) => Create(geometry, filter, Material.Default);
        public static BlobAssetReference<Collider> Create(CapsuleGeometry geometry, CollisionFilter filter, Material material) =>
            Collider.Make(new Collider { Type = ColliderType.Capsule, Vertex0 = geometry.Vertex0, Vertex1 = geometry.Vertex1, Radius = geometry.Radius, Center = (geometry.Vertex0 + geometry.Vertex1) * 0.5f }, filter, material);
    }

    // A non-convex mesh is kept as its bounds (centre and size in body space).
    public static class MeshCollider
    {
        public static BlobAssetReference<Collider> CreateFromBounds(float3 center, float3 size, CollisionFilter filter, Material material) =>
            Collider.Make(new Collider { Type = ColliderType.Mesh, Center = center, Size = size, Orientation = quaternion.identity }, filter, material);
    }

    public struct PhysicsCollider : IComponentData
    {
        public BlobAssetReference<Collider> Value;
        public bool IsValid => Value.IsCreated;
        public MassProperties MassProperties => Value.IsCreated ? Value.Value.MassProperties : MassProperties.UnitSphere;
    }

    public static partial class Math
    {
        [Serializable]
        public struct FloatRange
        {
            public float2 Value;
            public float Min { get => Value.x; set => Value.x = value; }
            public float Max { get => Value.y; set => Value.y = value; }
            public FloatRange(float min, float max) { Value = new float2(min, max); }
            public float Mid => math.lerp(Min, Max, 0.5f);
            public FloatRange Sorted() => Min <= Max ? this : new FloatRange(Max, Min);
            public static implicit operator float2(FloatRange range) => range.Value;
            public static implicit operator FloatRange(float2 f) => new FloatRange { Value = f };
            public override string ToString() => $"FloatRange {{ Min = {Min}, Max = {Max} }}";
        }

        public static RigidTransform DecomposeRigidBodyTransform(in float4x4 transform) =>
            new RigidTransform(new quaternion(new float3x3(transform.c0.xyz, transform.c1.xyz, transform.c2.xyz)), transform.c3.xyz);

    }
}
