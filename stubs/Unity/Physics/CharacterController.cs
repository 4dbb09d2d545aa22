// Stand-in for the Character Controller package (Unity.CharacterController): a kinematic character moved by its velocity, grounded and kept out of static/kinematic colliders.
using System;
using Unity.Core;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;

namespace Unity.CharacterController
{
    [UpdateInGroup(typeof(PhysicsSystemGroup))]
    [UpdateAfter(typeof(PhysicsInitializeGroup))]
    [UpdateBefore(typeof(PhysicsSimulationGroup))]
    public partial class KinematicCharacterPhysicsUpdateGroup : ComponentSystemGroup { }

    // A hit on a body. Material is reached by reference (callers pass `ref hit.Material` from an `in` hit), so the value
    // lives in a small interned store and the hit keeps its slot number: the struct stays a plain copyable value.
    public struct BasicHit
    {
        public Entity Entity;
        public int RigidBodyIndex;
        public ColliderKey ColliderKey;
        public float3 Position;
        public float3 Normal;
        int m_MaterialSlot;

        /// <summary>
        /// The material sits in a shared interned array, and the hit keeps only its slot index. In
        /// the package, BasicHit holds Material as an ordinary field.
        /// </summary>
        public ref Unity.Physics.Material Material => ref MaterialStore.Slot(m_MaterialSlot);
        public void SetMaterial(Unity.Physics.Material material) { m_MaterialSlot = MaterialStore.Intern(material); }

        public BasicHit(KinematicVelocityProjectionHit hit)
        {
            Entity = hit.Entity; RigidBodyIndex = hit.RigidBodyIndex; ColliderKey = hit.ColliderKey; Position = hit.Position; Normal = hit.Normal;
            m_MaterialSlot = MaterialStore.Intern(hit.Material);
        }
    }

    internal static class MaterialStore
    {
        static Unity.Physics.Material[] s_Slots = { default };   // slot 0: the default (zero) material
        static int s_Count = 1;
        static readonly object s_Lock = new object();

        public static ref Unity.Physics.Material Slot(int index) => ref s_Slots[index];

        /// <summary>
        /// An equal material is found by a linear scan under a lock, or else appended, doubling the
        /// array when it is full. Slots are never freed, and the package has no such store.
        /// </summary>
        public static int Intern(Unity.Physics.Material m)
        {
            lock (s_Lock)
            {
                for (int i = 0; i < s_Count; i++)
                {
                    var o = s_Slots[i];
                    if (o.CollisionResponse == m.CollisionResponse && o.Friction == m.Friction && o.Restitution == m.Restitution
                        && o.FrictionCombinePolicy == m.FrictionCombinePolicy && o.RestitutionCombinePolicy == m.RestitutionCombinePolicy && o.CustomTags == m.CustomTags) return i;
                }
                if (s_Count == s_Slots.Length) Array.Resize(ref s_Slots, s_Count * 2);
                s_Slots[s_Count] = m;
                return s_Count++;
            }
        }
    }

    public struct KinematicVelocityProjectionHit : IBufferElementData
    {
        public Entity Entity;
        public int RigidBodyIndex;
        public ColliderKey ColliderKey;
        public float3 Position;
        public float3 Normal;
        public Unity.Physics.Material Material;
        public bool IsGroundedOnHit;

        public KinematicVelocityProjectionHit(BasicHit hit, bool isGroundedOnHit)
        {
            Entity = hit.Entity; RigidBodyIndex = hit.RigidBodyIndex; ColliderKey = hit.ColliderKey; Position = hit.Position; Normal = hit.Normal;
            Material = hit.Material; IsGroundedOnHit = isGroundedOnHit;
        }

    }

    [Serializable]
    public struct BasicStepAndSlopeHandlingParameters
    {
        public bool ConstrainVelocityToGroundPlane;

        public static BasicStepAndSlopeHandlingParameters GetDefault() => new BasicStepAndSlopeHandlingParameters { ConstrainVelocityToGroundPlane = true };
    }

    [Serializable]
    public struct AuthoringKinematicCharacterProperties
    {
        public bool EvaluateGrounding;
        public bool SnapToGround;
        public float GroundSnappingDistance;
        public float MaxGroundedSlopeAngle;
        public bool DetectMovementCollisions;
        public byte MaxOverlapDecollisionIterations;

        public static AuthoringKinematicCharacterProperties GetDefault() => new AuthoringKinematicCharacterProperties
        {
            EvaluateGrounding = true, SnapToGround = true, GroundSnappingDistance = 0.5f, MaxGroundedSlopeAngle = 60f,
            DetectMovementCollisions = true, MaxOverlapDecollisionIterations = 2
        };
    }

    public struct KinematicCharacterProperties : IComponentData
    {
        public bool EvaluateGrounding;
        public bool SnapToGround;
        public float GroundSnappingDistance;
        public float MaxGroundedSlopeDotProduct;
        public bool DetectMovementCollisions;
        public byte MaxOverlapDecollisionIterations;

        public KinematicCharacterProperties(AuthoringKinematicCharacterProperties a)
        {
            EvaluateGrounding = a.EvaluateGrounding; SnapToGround = a.SnapToGround; GroundSnappingDistance = a.GroundSnappingDistance;
            MaxGroundedSlopeDotProduct = math.cos(math.radians(a.MaxGroundedSlopeAngle));
            DetectMovementCollisions = a.DetectMovementCollisions; MaxOverlapDecollisionIterations = a.MaxOverlapDecollisionIterations;
        }
    }

    public struct KinematicCharacterBody : IComponentData
    {
        public bool IsGrounded;
        public float3 RelativeVelocity;
        public float3 GroundingUp;
        public BasicHit GroundHit;
        public bool WasGroundedBeforeCharacterUpdate;

        public KinematicCharacterBody(bool isGrounded) : this()
        {
            IsGrounded = isGrounded; GroundingUp = math.up();
        }

        public static KinematicCharacterBody GetDefault() => new KinematicCharacterBody(false);

        public void Unground() { IsGrounded = false; GroundHit = default; }
    }

    public interface IKinematicCharacterProcessor<C>
    {
        bool CanCollideWithHit(ref C context, ref KinematicCharacterUpdateContext baseContext, in BasicHit hit);
        bool IsGroundedOnHit(ref C context, ref KinematicCharacterUpdateContext baseContext, in BasicHit hit, int groundingEvaluationType);
        void ProjectVelocityOnHits(ref C context, ref KinematicCharacterUpdateContext baseContext, ref float3 velocity, ref bool characterIsGrounded, ref BasicHit characterGroundHit, in DynamicBuffer<KinematicVelocityProjectionHit> velocityProjectionHits, float3 originalVelocityDirection);
    }

    public struct KinematicCharacterUpdateContext
    {
        public TimeData Time;
        public PhysicsWorld PhysicsWorld;

        /// <summary>
        /// Empty in this stub, unlike the package, where this call creates the component lookups
        /// that the character update reads.
        /// </summary>
        public void OnSystemCreate(ref SystemState state) { }
        public void OnSystemUpdate(ref SystemState state, TimeData time, PhysicsWorldSingleton physicsWorldSingleton)
        {
            Time = time;
            PhysicsWorld = physicsWorldSingleton.PhysicsWorld;
        }
        /// <summary>
        /// Allocates nothing here, while the package creates in this call the temporary native
        /// collections used during the update.
        /// </summary>
        public void EnsureCreationOfTmpCollections() { }
    }

    public static class PhysicsUtilities
    {
        public static bool IsCollidable(in Unity.Physics.Material material) =>
            material.CollisionResponse == CollisionResponsePolicy.Collide || material.CollisionResponse == CollisionResponsePolicy.CollideRaiseCollisionEvents;
    }

    public static class MathUtilities
    {
        public static float3 GetUpFromRotation(quaternion rot) => math.mul(rot, math.up());
        public static float3 ProjectOnPlane(float3 vector, float3 planeNormal) => vector - planeNormal * math.dot(vector, planeNormal);
    }

    public static class CharacterControlUtilities
    {
        public static void StandardJump(ref KinematicCharacterBody characterBody, float3 jumpVelocity, bool cancelVelocityBeforeJump, float3 velocityCancelingUpDirection)
        {
            if (cancelVelocityBeforeJump)
                characterBody.RelativeVelocity = MathUtilities.ProjectOnPlane(characterBody.RelativeVelocity, velocityCancelingUpDirection);
            characterBody.RelativeVelocity += jumpVelocity;
            characterBody.Unground();
        }
    }

    public static class KinematicCharacterUtilities
    {
        // Adds the character's components to the authoring object's entity: a kinematic body moved by the character update.
        public static void BakeCharacter<T>(Baker<T> baker, T authoring, AuthoringKinematicCharacterProperties authoringProperties) where T : UnityEngine.Component
        {
            var entity = baker.GetEntity(TransformUsageFlags.Dynamic);
            baker.AddComponent(entity, new KinematicCharacterProperties(authoringProperties));
            baker.AddComponent(entity, KinematicCharacterBody.GetDefault());
            baker.AddBuffer<KinematicVelocityProjectionHit>(entity);
            var go = authoring.gameObject;
            bool isBody = go.GetComponent<Unity.Physics.Authoring.PhysicsBodyAuthoring>() != null;
            if (!isBody && Unity.Physics.Authoring.ShapeBaking.FirstOwnShape(go) == null)
            {
                // No shape of its own: the first shape below it, else the package's usual capsule (radius 0.5, height 2, feet at the origin).
                var child = Unity.Physics.Authoring.ShapeBaking.FirstDescendantShape(go);
                var col = child != null ? Unity.Physics.Authoring.ShapeBaking.DescribeIn(child, go)
                    : new Unity.Physics.Collider { Type = ColliderType.Capsule, Center = new float3(0, 1, 0), Vertex0 = new float3(0, 0.5f, 0), Vertex1 = new float3(0, 1.5f, 0), Radius = 0.5f, Orientation = quaternion.identity, Filter = CollisionFilter.Default, Material = Unity.Physics.Material.Default };
                baker.AddComponent(entity, Unity.Physics.Authoring.ShapeBaking.Make(col));
                baker.AddSharedComponent(entity, new PhysicsWorldIndex(0));
            }
            if (!isBody)
            {
                baker.AddComponent(entity, new PhysicsVelocity());
                baker.AddComponent(entity, PhysicsMass.CreateKinematic(default));
                baker.AddComponent(entity, new PhysicsGravityFactor { Value = 0f });
            }
        }

    }

    public readonly partial struct KinematicCharacterAspect : IAspect
    {
        public readonly Entity Entity;
        public readonly RefRW<LocalTransform> LocalTransform;
        public readonly RefRO<KinematicCharacterProperties> CharacterProperties;
        public readonly RefRW<KinematicCharacterBody> CharacterBody;
        public readonly RefRW<PhysicsCollider> PhysicsCollider;
        public readonly DynamicBuffer<KinematicVelocityProjectionHit> VelocityProjectionHits;

        const float k_Skin = 0.01f;

        public void Update_Initialize<T, C>(in T processor, ref C context, ref KinematicCharacterUpdateContext baseContext, ref KinematicCharacterBody characterBody, float deltaTime)
            where T : struct, IKinematicCharacterProcessor<C> where C : struct
        {
            VelocityProjectionHits.Clear();
            characterBody.WasGroundedBeforeCharacterUpdate = characterBody.IsGrounded;
            characterBody.IsGrounded = false;
            characterBody.GroundHit = default;
        }

        public void Default_UpdateGroundingUp(ref KinematicCharacterBody characterBody)
        {
            characterBody.GroundingUp = MathUtilities.GetUpFromRotation(LocalTransform.ValueRO.Rotation);
        }

        // Grounded when a collidable surface lies within the skin (or, when it was grounded, within the snapping distance)
        // under the character, on a slope the processor accepts; snapping then moves the character onto it.
        public void Update_Grounding<T, C>(in T processor, ref C context, ref KinematicCharacterUpdateContext baseContext, ref KinematicCharacterBody characterBody, ref float3 characterPosition)
            where T : struct, IKinematicCharacterProcessor<C> where C : struct
        {
            Default_UpdateGroundingUp(ref characterBody);
            var props = CharacterProperties.ValueRO;
            if (!props.EvaluateGrounding) return;
            // Ground is found by testing each body's penetration against the character's shape,
            // where the package casts the collider along the grounding direction.
            if (!characterBody.WasGroundedBeforeCharacterUpdate && math.dot(characterBody.RelativeVelocity, characterBody.GroundingUp) > 0.01f) return;
            float reach = characterBody.WasGroundedBeforeCharacterUpdate && props.SnapToGround ? math.max(props.GroundSnappingDistance, k_Skin) : k_Skin;
            if (!TryGetShape(characterPosition, out var shape)) return;
            var up = characterBody.GroundingUp;
            var data = baseContext.PhysicsWorld.Data;
            if (data == null) return;

            float best = float.MaxValue; BasicHit bestHit = default; float bestDot = 1f;
            for (int i = 0; i < data.Bodies.Count; i++)
            {
                var b = data.Bodies[i];
                // Dynamic bodies are passed over, so the character never pushes them or is pushed
                // by them. The package handles interactions with dynamic bodies.
                if (!b.HasShape || b.IsDynamic || b.IsUnder(Entity)) continue;
                WorldShape.Penetration(shape, b.Shape, out float3 n, out float depth);
                float gap = -depth;
                float dn = math.dot(n, up);
                if (gap > reach || dn <= 0f) continue;
                var hit = MakeHit(b, i, shape, n);
                if (!processor.CanCollideWithHit(ref context, ref baseContext, in hit)) continue;
                if (!processor.IsGroundedOnHit(ref context, ref baseContext, in hit, 1)) continue;
                if (gap < best) { best = gap; bestHit = hit; bestDot = dn; }
            }
            if (best == float.MaxValue) return;
            characterBody.IsGrounded = true;
            characterBody.GroundHit = bestHit;
            if (best > 0f && props.SnapToGround) characterPosition -= up * (best / bestDot);
        }

        // Moves by the velocity in sub-steps no longer than half the character's radius, pushing out of static/kinematic
        // collidable bodies and letting the processor project the velocity on each surface met.
        public void Update_MovementAndDecollisions<T, C>(in T processor, ref C context, ref KinematicCharacterUpdateContext baseContext, ref KinematicCharacterBody characterBody, ref float3 characterPosition)
            where T : struct, IKinematicCharacterProcessor<C> where C : struct
        {
            float dt = baseContext.Time.DeltaTime;
            float3 velocity = characterBody.RelativeVelocity;
            float3 originalDirection = math.normalizesafe(velocity);
            var props = CharacterProperties.ValueRO;
            var data = baseContext.PhysicsWorld.Data;

            if (characterBody.IsGrounded)
            {
                var g = characterBody.GroundHit;
                VelocityProjectionHits.Add(new KinematicVelocityProjectionHit(g, true));
                processor.ProjectVelocityOnHits(ref context, ref baseContext, ref velocity, ref characterBody.IsGrounded, ref characterBody.GroundHit, in VelocityProjectionHits, originalDirection);
            }

            float3 move = velocity * dt;
            bool collide = props.DetectMovementCollisions && data != null && TryGetShape(characterPosition, out _);
            // Movement advances in fixed sub-steps and then pushes out of overlaps. The package
            // instead uses collider casts that stop the character at the first hit along its path.
            float stepLen = collide ? math.max(0.05f, ProbeRadius(characterPosition) * 0.5f) : float.MaxValue;
            int steps = collide ? (int)math.clamp(math.ceil(math.length(move) / stepLen), 1f, 64f) : 1;
            for (int s = 0; s < steps; s++)
            {
                characterPosition += velocity * (dt / steps);
                if (!collide) continue;
                for (int iter = 0; iter < math.max(1, props.MaxOverlapDecollisionIterations + 1); iter++)
                {
                    if (!Decollide(in processor, ref context, ref baseContext, ref characterBody, ref characterPosition, ref velocity, originalDirection, data)) break;
                }
            }
            characterBody.RelativeVelocity = velocity;
        }

        bool Decollide<T, C>(in T processor, ref C context, ref KinematicCharacterUpdateContext baseContext, ref KinematicCharacterBody characterBody, ref float3 characterPosition, ref float3 velocity, float3 originalDirection, PhysicsWorldData data)
            where T : struct, IKinematicCharacterProcessor<C> where C : struct
        {
            if (!TryGetShape(characterPosition, out var shape)) return false;
            bool moved = false;
            var up = characterBody.GroundingUp;
            float maxDot = CharacterProperties.ValueRO.MaxGroundedSlopeDotProduct;
            for (int i = 0; i < data.Bodies.Count; i++)
            {
                var b = data.Bodies[i];
                if (!b.HasShape || b.IsDynamic || b.IsUnder(Entity)) continue;
                if (!b.Aabb.Overlaps(shape.Bounds())) continue;
                if (!WorldShape.Penetration(shape, b.Shape, out float3 n, out float depth) || depth <= 0f) continue;
                var hit = MakeHit(b, i, shape, n);
                if (!processor.CanCollideWithHit(ref context, ref baseContext, in hit)) continue;
                bool grounded = math.dot(n, up) >= maxDot && processor.IsGroundedOnHit(ref context, ref baseContext, in hit, 0);
                characterPosition += n * depth;
                shape = Shift(shape, n * depth);
                moved = true;
                VelocityProjectionHits.Add(new KinematicVelocityProjectionHit(hit, grounded));
                processor.ProjectVelocityOnHits(ref context, ref baseContext, ref velocity, ref characterBody.IsGrounded, ref characterBody.GroundHit, in VelocityProjectionHits, originalDirection);
                if (grounded && !characterBody.IsGrounded) { characterBody.IsGrounded = true; characterBody.GroundHit = hit; }
            }
            return moved;
        }

        public bool Default_IsGroundedOnHit<T, C>(in T processor, ref C context, ref KinematicCharacterUpdateContext baseContext, in BasicHit hit, in BasicStepAndSlopeHandlingParameters stepAndSlopeHandling, int groundingEvaluationType)
            where T : struct, IKinematicCharacterProcessor<C> where C : struct
        {
            // The processor, context, step-and-slope parameters and evaluation type are all
            // ignored, leaving only the slope test. The package also applies step handling from
            // stepAndSlopeHandling.
            float3 up = CharacterBody.ValueRO.GroundingUp;
            if (math.lengthsq(up) == 0f) up = MathUtilities.GetUpFromRotation(LocalTransform.ValueRO.Rotation);
            return math.dot(up, hit.Normal) > CharacterProperties.ValueRO.MaxGroundedSlopeDotProduct;
        }

        // Removes from the velocity what goes into each recorded surface; the crease of two surfaces keeps only its direction.
        public void Default_ProjectVelocityOnHits(ref float3 velocity, ref bool characterIsGrounded, ref BasicHit characterGroundHit, in DynamicBuffer<KinematicVelocityProjectionHit> velocityProjectionHits, float3 originalVelocityDirection, bool constrainToGroundPlane = true)
        {
            int count = velocityProjectionHits.Length;
            if (count == 0) return;
            for (int pass = 0; pass < 2; pass++)
            {
                for (int i = 0; i < count; i++)
                {
                    var h = velocityProjectionHits[i];
                    float into = math.dot(velocity, h.Normal);
                    if (into >= 0f) continue;
                    if (h.IsGroundedOnHit && !characterIsGrounded) { characterIsGrounded = true; characterGroundHit = new BasicHit(h); }
                    velocity -= h.Normal * into;
                    for (int j = 0; j < count; j++)
                    {
                        if (j == i) continue;
                        float3 nj = velocityProjectionHits[j].Normal;
                        if (math.dot(velocity, nj) < -1e-5f)
                        {
                            float3 crease = math.normalizesafe(math.cross(h.Normal, nj));
                            velocity = crease * math.dot(velocity, crease);
                        }
                    }
                }
            }
            if (constrainToGroundPlane && characterIsGrounded)
            {
                float3 gn = characterGroundHit.Normal;
                if (math.lengthsq(gn) > 0f && math.dot(velocity, gn) < 0f) velocity -= gn * math.dot(velocity, gn);
            }
        }

        bool TryGetShape(float3 position, out WorldShape shape)
        {
            shape = default;
            var pc = PhysicsCollider.ValueRO;
            if (!pc.Value.IsCreated) return false;
            var lt = LocalTransform.ValueRO;
            shape = WorldShape.From(pc.Value.Value, float4x4.TRS(position, lt.Rotation, new float3(lt.Scale)));
            return true;
        }

        float ProbeRadius(float3 position)
        {
            if (!TryGetShape(position, out var s)) return 0.5f;
            return s.K == WorldShape.Kind.Box ? math.cmin(s.Half) : s.R;
        }

        static WorldShape Shift(WorldShape s, float3 d) { s.P0 += d; s.P1 += d; return s; }

        static BasicHit MakeHit(in PhysicsWorldData.BodyData b, int index, in WorldShape character, float3 normal)
        {
            var hit = new BasicHit { Entity = b.Body.Entity, RigidBodyIndex = index, ColliderKey = ColliderKey.Empty, Normal = normal };
            float3 core = character.K == WorldShape.Kind.Box ? character.P0 : (math.dot(character.P0 - character.P1, normal) < 0f ? character.P0 : character.P1);
            hit.Position = core - normal * (character.K == WorldShape.Kind.Box ? 0f : character.R);
            hit.SetMaterial(b.Collider.Material);
            return hit;
        }
    }
}
