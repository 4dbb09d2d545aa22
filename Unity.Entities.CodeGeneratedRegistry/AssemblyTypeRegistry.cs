/*
 * Provides two static lookups. The first turns an integer type index and a raw memory pointer into
 * a boxed copy of the struct at that address. The second turns a system `Type` into a new array of
 * the attributes that place it in an update group and order it against other systems. The two
 * methods share no state, and neither reads the static `TypeRegistry` field. Each lookup is a
 * fixed table written directly in code: one is a switch on the index, the other is a chain of
 * reference comparisons on `Type`.
 */
using Unity.Entities.LowLevel.Unsafe;
using UnityEngine.Scripting;
using System;
using System.Runtime.CompilerServices;

namespace Unity.Entities.CodeGeneratedRegistry
{
    /// <summary>
    /// `Preserve` marks the class so that Unity's managed code stripping keeps it, even when
    /// nothing references it directly.
    /// </summary>
    [Preserve]
    public class AssemblyTypeRegistry
    {
        /// <summary>
        /// Created once, when the class is first initialized. `readonly` fixes only the reference,
        /// not the contents of the instance it points to.
        /// </summary>
        public static readonly TypeRegistry TypeRegistry = new TypeRegistry();

        /// <summary>
        /// The caller must pass an index from 0 to 38, and a buffer that holds a valid instance of
        /// the matching type with at least that type's size in bytes. The pointer is reinterpreted
        /// as the chosen struct type and dereferenced, and the value is boxed. The result is
        /// therefore an independent copy: later writes to the buffer do not change it. For example,
        /// index 7 reads `sizeof(PhysicsVelocity)` bytes and returns them as a boxed
        /// `PhysicsVelocity`.
        /// </summary>
        public static unsafe object ConstructComponentFromBuffer(void* buffer, int typeIndexNoFlags)
        {
            // Each index maps to exactly one type through these case labels alone. Renumbering or
            // reordering the labels changes which type a given index reads, and reading with the
            // wrong type misinterprets the bytes.
            switch (typeIndexNoFlags)
            {
                case 0: return *(Unity.Physics.ColliderBlobCleanupData*)buffer;
                case 1: return *(Unity.Physics.EnsureUniqueColliderBlobTag*)buffer;
                case 2: return *(Unity.Physics.PhysicsWorldIndex*)buffer;
                case 3: return *(Unity.Physics.PhysicsCollider*)buffer;
                case 4: return *(Unity.Physics.PhysicsColliderKeyEntityPair*)buffer;
                case 5: return *(Unity.Physics.PhysicsMass*)buffer;
                case 6: return *(Unity.Physics.PhysicsMassOverride*)buffer;
                case 7: return *(Unity.Physics.PhysicsVelocity*)buffer;
                case 8: return *(Unity.Physics.PhysicsDamping*)buffer;
                case 9: return *(Unity.Physics.PhysicsGravityFactor*)buffer;
                case 10: return *(Unity.Physics.PhysicsCustomTags*)buffer;
                // Indexes 29 through 38 are separate closed instantiations of one generic struct.
                // Each type argument counts as a distinct type with its own index, so the ten
                // cases are not interchangeable.
                case 11: return *(Unity.Physics.PhysicsTemporalCoherenceInfo*)buffer;
                case 12: return *(Unity.Physics.PhysicsTemporalCoherenceTag*)buffer;
                case 13: return *(Unity.Physics.PhysicsStep*)buffer;
                case 14: return *(Unity.Physics.SimulationSingleton*)buffer;
                case 15: return *(Unity.Physics.PhysicsWorldSingleton*)buffer;
                case 16: return *(Unity.Physics.StepInputSingleton*)buffer;
                case 17: return *(Unity.Physics.CustomPhysicsProxyDriver*)buffer;
                case 18: return *(Unity.Physics.PhysicsConstrainedBodyPair*)buffer;
                case 19: return *(Unity.Physics.PhysicsJointCompanion*)buffer;
                case 20: return *(Unity.Physics.PhysicsJoint*)buffer;
                case 21: return *(Unity.Physics.GraphicsIntegration.PhysicsGraphicalSmoothing*)buffer;
                case 22: return *(Unity.Physics.GraphicsIntegration.PhysicsGraphicalInterpolationBuffer*)buffer;
                case 23: return *(Unity.Physics.GraphicsIntegration.PhysicsRenderEntity*)buffer;
                case 24: return *(Unity.Physics.GraphicsIntegration.MostRecentFixedTime*)buffer;
                case 25: return *(Unity.Physics.GraphicsIntegration.SmoothRigidBodiesGraphicalMotion.RigidBodySmoothingWorldIndex*)buffer;
                case 26: return *(Unity.Physics.Systems.BuildPhysicsWorldData*)buffer;
                case 27: return *(Unity.Physics.Systems.DummySimulationData*)buffer;
                case 28: return *(Unity.Physics.Systems.BroadphaseData*)buffer;
                case 29: return *(Unity.Physics.DummyColliderFakesComponent<Unity.Physics.Collider>*)buffer;
                case 30: return *(Unity.Physics.DummyColliderFakesComponent<Unity.Physics.BoxCollider>*)buffer;
                case 31: return *(Unity.Physics.DummyColliderFakesComponent<Unity.Physics.CapsuleCollider>*)buffer;
                case 32: return *(Unity.Physics.DummyColliderFakesComponent<Unity.Physics.CylinderCollider>*)buffer;
                case 33: return *(Unity.Physics.DummyColliderFakesComponent<Unity.Physics.SphereCollider>*)buffer;
                case 34: return *(Unity.Physics.DummyColliderFakesComponent<Unity.Physics.PolygonCollider>*)buffer;
                case 35: return *(Unity.Physics.DummyColliderFakesComponent<Unity.Physics.ConvexCollider>*)buffer;
                case 36: return *(Unity.Physics.DummyColliderFakesComponent<Unity.Physics.MeshCollider>*)buffer;
                case 37: return *(Unity.Physics.DummyColliderFakesComponent<Unity.Physics.CompoundCollider>*)buffer;
                case 38: return *(Unity.Physics.DummyColliderFakesComponent<Unity.Physics.TerrainCollider>*)buffer;
                // Any index outside 0–38, including a negative one, throws here before memory is
                // touched, so unknown indexes never reach a pointer cast.
                default:
                    throw new System.NotSupportedException("FATAL: Tried to construct a type that is unknown to the StaticTypeRegistry");
            }
        }

        /// <summary>
        /// Tests `systemType` against each known system by `Type` equality, in order, and returns
        /// at the first match. Each call allocates a new array, so a caller that modifies the
        /// result does not affect later calls. A null argument equals none of the `typeof` values,
        /// falls through every check and reaches the `ArgumentException` at the end.
        /// </summary>
        public static Attribute[] GetSystemAttributes(Type systemType)
        {
            if(systemType == typeof(Unity.Physics.GraphicsIntegration.BufferInterpolatedRigidBodiesMotion))
            {
                // Runs inside `PhysicsSystemGroup`, between `PhysicsInitializeGroup` and
                // `ExportPhysicsWorld`. The attribute order here has this system bracketed on both
                // sides.
                return new Attribute[]{new RequireMatchingQueriesForUpdateAttribute(),new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)),new UpdateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup)),new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.ExportPhysicsWorld)),new Unity.Burst.BurstCompileAttribute(),new System.Runtime.CompilerServices.CompilerGeneratedAttribute()};
            }

            if(systemType == typeof(Unity.Physics.GraphicsIntegration.CopyPhysicsVelocityToSmoothing))
            {
                // `OrderLast = true` places this system at the end of `PhysicsSystemGroup`, after
                // the members that have no first or last flag.
                return new Attribute[]{new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)){OrderLast=true},new System.Runtime.CompilerServices.CompilerGeneratedAttribute()};
            }

            if(systemType == typeof(Unity.Physics.GraphicsIntegration.RecordMostRecentFixedTime))
            {
                return new Attribute[]{new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)),new UpdateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup)),new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.ExportPhysicsWorld)),new Unity.Burst.BurstCompileAttribute(),new System.Runtime.CompilerServices.CompilerGeneratedAttribute()};
            }

            if(systemType == typeof(Unity.Physics.GraphicsIntegration.SmoothRigidBodiesGraphicalMotion))
            {
                return new Attribute[]{new UpdateInGroupAttribute(typeof(Unity.Transforms.TransformSystemGroup)),new UpdateBeforeAttribute(typeof(Unity.Transforms.LocalToWorldSystem)),new Unity.Burst.BurstCompileAttribute(),new System.Runtime.CompilerServices.CompilerGeneratedAttribute()};
            }

            if(systemType == typeof(Unity.Physics.Systems.PhysicsInitializeGroupInternal))
            {
                // This inner group runs last inside `PhysicsInitializeGroup`, and the two entries
                // below run within it.
                return new Attribute[]{new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup)){OrderLast=true}};
            }

            if(systemType == typeof(Unity.Physics.Systems.BuildPhysicsWorldDependencyResolver))
            {
                // `OrderFirst` puts this system at the start of `PhysicsInitializeGroupInternal`.
                // `CreateAfter` controls creation order, not update order: it is created after
                // `BuildPhysicsWorld` even though it updates earlier in the frame.
                return new Attribute[]{new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroupInternal)){OrderFirst=true},new CreateAfterAttribute(typeof(Unity.Physics.Systems.BuildPhysicsWorld)),new Unity.Burst.BurstCompileAttribute(),new System.Runtime.CompilerServices.CompilerGeneratedAttribute()};
            }

            if(systemType == typeof(Unity.Physics.Systems.PhysicsBuildWorldGroup))
            {
                // With `OrderLast` and an explicit `UpdateAfter` on the resolver, this group
                // always follows the resolver inside `PhysicsInitializeGroupInternal`.
                return new Attribute[]{new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroupInternal)){OrderLast=true},new UpdateAfterAttribute(typeof(Unity.Physics.Systems.BuildPhysicsWorldDependencyResolver))};
            }

            if(systemType == typeof(Unity.Physics.Systems.BuildPhysicsWorld))
            {
                // Contains the same attribute kinds as the neighbouring entries, listed in a
                // different order.
                return new Attribute[]{new Unity.Burst.BurstCompileAttribute(),new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsBuildWorldGroup)),new System.Runtime.CompilerServices.CompilerGeneratedAttribute()};
            }

            if(systemType == typeof(Unity.Physics.Systems.InjectTemporalCoherenceDataSystem))
            {
                // This is the only entry placed directly in `FixedStepSimulationSystemGroup` apart
                // from `PhysicsSystemGroup`. With `OrderFirst` and `UpdateBefore`, it runs at the
                // start of that group, ahead of
                // `BeginFixedStepSimulationEntityCommandBufferSystem`.
                return new Attribute[]{new RequireMatchingQueriesForUpdateAttribute(),new UpdateInGroupAttribute(typeof(FixedStepSimulationSystemGroup)){OrderFirst=true},new UpdateBeforeAttribute(typeof(BeginFixedStepSimulationEntityCommandBufferSystem)),new System.Runtime.CompilerServices.CompilerGeneratedAttribute()};
            }

            if(systemType == typeof(Unity.Physics.Systems.InjectTemporalCoherenceDataLastResortSystem))
            {
                // Runs inside `PhysicsBuildWorldGroup` and explicitly before `BuildPhysicsWorld`,
                // which sits in the same group.
                return new Attribute[]{new RequireMatchingQueriesForUpdateAttribute(),new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsBuildWorldGroup)),new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.BuildPhysicsWorld)),new System.Runtime.CompilerServices.CompilerGeneratedAttribute()};
            }

            if(systemType == typeof(Unity.Physics.Systems.InvalidatedTemporalCoherenceCleanupSystem))
            {
                // Has a group but no `UpdateBefore` or `UpdateAfter`, so its position relative to
                // the other members of `PhysicsBuildWorldGroup` is not fixed by this entry.
                return new Attribute[]{new RequireMatchingQueriesForUpdateAttribute(),new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsBuildWorldGroup)),new System.Runtime.CompilerServices.CompilerGeneratedAttribute()};
            }

            if(systemType == typeof(Unity.Physics.Systems.DummySimulationSystem))
            {
                // Only two attributes are listed here, with no `CompilerGenerated` attribute,
                // unlike most of the Burst-compiled entries.
                return new Attribute[]{new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSimulationGroup)),new Unity.Burst.BurstCompileAttribute()};
            }

            if(systemType == typeof(Unity.Physics.Systems.ColliderBlobCleanupSystem))
            {
                return new Attribute[]{new RequireMatchingQueriesForUpdateAttribute(),new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)),new System.Runtime.CompilerServices.CompilerGeneratedAttribute()};
            }

            if(systemType == typeof(Unity.Physics.Systems.EnsureUniqueColliderSystem))
            {
                // Runs first in `BeforePhysicsSystemGroup`, so it precedes the group's other
                // members in each physics step.
                return new Attribute[]{new RequireMatchingQueriesForUpdateAttribute(),new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.BeforePhysicsSystemGroup)){OrderFirst=true},new System.Runtime.CompilerServices.CompilerGeneratedAttribute()};
            }

            if(systemType == typeof(Unity.Physics.Systems.ExportPhysicsWorld))
            {
                // Updates after the whole simulation group. Like the dependency resolver, it is
                // created after `BuildPhysicsWorld`.
                return new Attribute[]{new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)),new UpdateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsSimulationGroup)),new CreateAfterAttribute(typeof(Unity.Physics.Systems.BuildPhysicsWorld)),new Unity.Burst.BurstCompileAttribute(),new System.Runtime.CompilerServices.CompilerGeneratedAttribute()};
            }

            if(systemType == typeof(Unity.Physics.Systems.PhysicsSystemGroup))
            {
                // Root of the physics groups in this table. The entries below nest inside it in
                // this order: `BeforePhysicsSystemGroup`, `PhysicsInitializeGroup`,
                // `PhysicsSimulationGroup`, `ExportPhysicsWorld`, then `AfterPhysicsSystemGroup`.
                // Each step is fixed by an `UpdateBefore` or `UpdateAfter` pair.
                return new Attribute[]{new UpdateInGroupAttribute(typeof(FixedStepSimulationSystemGroup))};
            }

            if(systemType == typeof(Unity.Physics.Systems.PhysicsInitializeGroup))
            {
                // Before precedes Initialize, Initialize precedes Simulation, and Simulation
                // precedes Export. `BeforePhysicsSystemGroup` states the first link from its own
                // side.
                return new Attribute[]{new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)),new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.PhysicsSimulationGroup))};
            }

            if(systemType == typeof(Unity.Physics.Systems.PhysicsSimulationGroup))
            {
                // States both neighbours, which agrees with the initialize group's `UpdateBefore`
                // and the export system's `UpdateAfter`.
                return new Attribute[]{new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)),new UpdateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup)),new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.ExportPhysicsWorld))};
            }

            if(systemType == typeof(Unity.Physics.Systems.PhysicsCreateBodyPairsGroup))
            {
                // Start of the four-stage chain inside the simulation group: body pairs, then
                // contacts, then Jacobians, then solve and integrate. The two middle stages
                // declare both neighbours; the two ends declare one each.
                return new Attribute[]{new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSimulationGroup)),new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.PhysicsCreateContactsGroup))};
            }

            if(systemType == typeof(Unity.Physics.Systems.PhysicsCreateContactsGroup))
            {
                return new Attribute[]{new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSimulationGroup)),new UpdateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsCreateBodyPairsGroup)),new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.PhysicsCreateJacobiansGroup))};
            }

            // Removing either side of a link in this chain still leaves it ordered by the other
            // side, except where a link is declared only once.
            if(systemType == typeof(Unity.Physics.Systems.PhysicsCreateJacobiansGroup))
            {
                return new Attribute[]{new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSimulationGroup)),new UpdateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsCreateContactsGroup)),new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.PhysicsSolveAndIntegrateGroup))};
            }

            if(systemType == typeof(Unity.Physics.Systems.PhysicsSolveAndIntegrateGroup))
            {
                return new Attribute[]{new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSimulationGroup)),new UpdateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsCreateJacobiansGroup))};
            }

            if(systemType == typeof(Unity.Physics.Systems.BeforePhysicsSystemGroup))
            {
                // Placed before `PhysicsInitializeGroup`. `SyncCustomPhysicsProxySystem` has the
                // same constraint, and nothing here orders those two against each other.
                return new Attribute[]{new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)),new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup))};
            }

            if(systemType == typeof(Unity.Physics.Systems.AfterPhysicsSystemGroup))
            {
                // Runs after `ExportPhysicsWorld`, which makes it the last stage in the chain
                // described for `PhysicsSystemGroup`.
                return new Attribute[]{new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)),new UpdateAfterAttribute(typeof(Unity.Physics.Systems.ExportPhysicsWorld))};
            }

            if(systemType == typeof(Unity.Physics.Systems.SyncCustomPhysicsProxySystem))
            {
                // A system placed directly in `PhysicsSystemGroup`, alongside the groups, and
                // constrained only to precede initialization.
                return new Attribute[]{new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)),new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup)),new Unity.Burst.BurstCompileAttribute(),new System.Runtime.CompilerServices.CompilerGeneratedAttribute()};
            }

            if(systemType == typeof(Unity.Physics.Systems.BroadphaseSystem))
            {
                // Each of the four Burst-compiled simulation systems, from here down, sits alone
                // in one stage group. Each is created after `PhysicsInitializeGroup`, so stage
                // order comes from the groups, not from the systems.
                return new Attribute[]{new Unity.Burst.BurstCompileAttribute(),new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsCreateBodyPairsGroup)),new CreateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup)),new System.Runtime.CompilerServices.CompilerGeneratedAttribute()};
            }

            if(systemType == typeof(Unity.Physics.Systems.NarrowphaseSystem))
            {
                return new Attribute[]{new Unity.Burst.BurstCompileAttribute(),new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsCreateContactsGroup)),new CreateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup)),new System.Runtime.CompilerServices.CompilerGeneratedAttribute()};
            }

            if(systemType == typeof(Unity.Physics.Systems.CreateJacobiansSystem))
            {
                return new Attribute[]{new Unity.Burst.BurstCompileAttribute(),new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsCreateJacobiansGroup)),new CreateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup)),new System.Runtime.CompilerServices.CompilerGeneratedAttribute()};
            }

            if(systemType == typeof(Unity.Physics.Systems.SolveAndIntegrateSystem))
            {
                return new Attribute[]{new Unity.Burst.BurstCompileAttribute(),new UpdateInGroupAttribute(typeof(Unity.Physics.Systems.PhysicsSolveAndIntegrateGroup)),new CreateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsInitializeGroup)),new System.Runtime.CompilerServices.CompilerGeneratedAttribute()};
            }

            // Reached for null and for any type not listed above. Adding a system requires a new
            // branch before this line.
            throw new ArgumentException("FATAL: GetSystemAttributes asked to create an unknown Type.");
        }
    }
}
