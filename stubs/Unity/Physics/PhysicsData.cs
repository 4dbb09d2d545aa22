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

    // Only passed to the PhysicsMass factories (their engine signatures); nothing reads a distribution.
    public struct MassProperties { }

    public struct PhysicsMass : IComponentData
    {
        public float InverseMass;

        /// <summary>
        /// The massProperties argument is ignored in this stub, and only InverseMass is set to
        /// 1/mass. In Unity Physics the factory also takes the inverse inertia and the body frame
        /// from the mass distribution.
        /// </summary>
        public static PhysicsMass CreateDynamic(MassProperties massProperties, float mass)
        {
            if (mass <= 0f) throw new ArgumentOutOfRangeException(nameof(mass));
            return new PhysicsMass { InverseMass = 1f / mass };
        }

        /// <summary>
        /// Only InverseMass is set here, to zero. The library's kinematic mass also zeroes the
        /// inverse inertia and keeps the mass properties' transform, and neither of those exists in
        /// this stub.
        /// </summary>
        public static PhysicsMass CreateKinematic(MassProperties massProperties) => new PhysicsMass { InverseMass = 0f };
    }

    public struct CollisionFilter : IEquatable<CollisionFilter>
    {
        public uint BelongsTo;
        public uint CollidesWith;
        public int GroupIndex;

        public static readonly CollisionFilter Default = new CollisionFilter { BelongsTo = 0xffffffff, CollidesWith = 0xffffffff };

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
        public enum CombinePolicy : byte { GeometricMean, Maximum }
        public CollisionResponsePolicy CollisionResponse;
        public float Friction;
        public float Restitution;
        public CombinePolicy FrictionCombinePolicy;
        public CombinePolicy RestitutionCombinePolicy;
        public byte CustomTags;
        /// <summary>
        /// RestitutionCombinePolicy is left at its zero value, GeometricMean, in this stub. Unity
        /// Physics' default material uses Maximum for restitution.
        /// </summary>
        public static readonly Material Default = new Material { Friction = 0.5f, Restitution = 0f, CollisionResponse = CollisionResponsePolicy.Collide };
    }

    public enum ColliderType : byte { Sphere = 1, Capsule = 2, Box = 5, Mesh = 7 }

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
    }

    public struct Aabb
    {
        public float3 Min;
        public float3 Max;
        public bool Overlaps(Aabb o) => math.all(Max >= o.Min) && math.all(Min <= o.Max);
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
    }

    public struct PhysicsCollider : IComponentData
    {
        public BlobAssetReference<Collider> Value;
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
            public FloatRange Sorted() => Min <= Max ? this : new FloatRange(Max, Min);
            public static implicit operator FloatRange(float2 f) => new FloatRange { Value = f };
            public override string ToString() => $"FloatRange {{ Min = {Min}, Max = {Max} }}";
        }

    }
}
