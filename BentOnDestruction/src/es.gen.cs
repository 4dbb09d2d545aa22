/*
 * Startup registration for the game's ECS code, split across three static classes whose entry
 * points Unity invokes through RuntimeInitializeOnLoadMethod after assemblies load, so nothing
 * else needs to call them. The first hands each unmanaged system's type, 64-bit Burst type hash,
 * lifecycle callbacks and display name to SystemBaseRegistry. The second prepares reflection data
 * for every listed job type and routes any failure to EarlyInitHelpers. The third initializes
 * Burst direct-call entry points on system types. The classes share no state, and a type left off
 * a list is simply not prepared here.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Jobs;
using Unity.Entities.Serialization;
using UnityEngine.Scripting;
[assembly:UnityEngine.Scripting.AlwaysLinkAssemblyAttribute]

/// <summary>
/// BurstCompile marks the class for Burst, and Preserve keeps it from being removed by managed code
/// stripping, since nothing references it except Unity's startup invocation.
/// </summary>
[BurstCompile]
[UnityEngine.Scripting.Preserve]
unsafe class __UnmanagedPostProcessorOutput__1221673671587648887
{
    /// <summary>
    /// Runs after assemblies load and before the first scene loads, registering nineteen system
    /// types; each call passes type, type hash, OnCreate, OnUpdate, OnDestroy, two more callback
    /// slots that are null in every call here, OnCreateForCompiler, display name and a trailing
    /// integer.
    /// </summary>
    [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.AfterAssembliesLoaded)]
    public static void EarlyInit()
    {
        // The OnCreate slot is null here, so the registry gets no create callback for this system;
        // InstantiateBulletSystem below is the only other one registered this way.
        Unity.Entities.SystemBaseRegistry.AddUnmanagedSystemType(typeof(global::PhysicsJointDebugSystem), global::Unity.Burst.BurstRuntime.GetHashCode64<global::PhysicsJointDebugSystem>(), null, global::PhysicsJointDebugSystem.__codegen__OnUpdate, null, null, null, global::PhysicsJointDebugSystem.__codegen__OnCreateForCompiler, "PhysicsJointDebugSystem", 0);
        // The hash comes from BurstRuntime.GetHashCode64 of the same type as the typeof argument,
        // so both must name the same system; editing a copied line and changing only one of them
        // would pair a system with another's hash.
        Unity.Entities.SystemBaseRegistry.AddUnmanagedSystemType(typeof(global::FixedTickSystem), global::Unity.Burst.BurstRuntime.GetHashCode64<global::FixedTickSystem>(), global::FixedTickSystem.__codegen__OnCreate, global::FixedTickSystem.__codegen__OnUpdate, null, null, null, global::FixedTickSystem.__codegen__OnCreateForCompiler, "FixedTickSystem", 2);
        Unity.Entities.SystemBaseRegistry.AddUnmanagedSystemType(typeof(global::FirstPersonCharacterPhysicsUpdateSystem), global::Unity.Burst.BurstRuntime.GetHashCode64<global::FirstPersonCharacterPhysicsUpdateSystem>(), global::FirstPersonCharacterPhysicsUpdateSystem.__codegen__OnCreate, global::FirstPersonCharacterPhysicsUpdateSystem.__codegen__OnUpdate, null, null, null, global::FirstPersonCharacterPhysicsUpdateSystem.__codegen__OnCreateForCompiler, "FirstPersonCharacterPhysicsUpdateSystem", 3);
        Unity.Entities.SystemBaseRegistry.AddUnmanagedSystemType(typeof(global::FirstPersonCharacterVariableUpdateSystem), global::Unity.Burst.BurstRuntime.GetHashCode64<global::FirstPersonCharacterVariableUpdateSystem>(), global::FirstPersonCharacterVariableUpdateSystem.__codegen__OnCreate, global::FirstPersonCharacterVariableUpdateSystem.__codegen__OnUpdate, null, null, null, global::FirstPersonCharacterVariableUpdateSystem.__codegen__OnCreateForCompiler, "FirstPersonCharacterVariableUpdateSystem", 3);
        Unity.Entities.SystemBaseRegistry.AddUnmanagedSystemType(typeof(global::FirstPersonPlayerVariableStepControlSystem), global::Unity.Burst.BurstRuntime.GetHashCode64<global::FirstPersonPlayerVariableStepControlSystem>(), global::FirstPersonPlayerVariableStepControlSystem.__codegen__OnCreate, global::FirstPersonPlayerVariableStepControlSystem.__codegen__OnUpdate, null, null, null, global::FirstPersonPlayerVariableStepControlSystem.__codegen__OnCreateForCompiler, "FirstPersonPlayerVariableStepControlSystem", 3);
        // The trailing integer differs between registrations (0, 1, 2 or 3 here) and is passed
        // through as given, so keep each value with its own system when moving lines.
        Unity.Entities.SystemBaseRegistry.AddUnmanagedSystemType(typeof(global::FirstPersonPlayerFixedStepControlSystem), global::Unity.Burst.BurstRuntime.GetHashCode64<global::FirstPersonPlayerFixedStepControlSystem>(), global::FirstPersonPlayerFixedStepControlSystem.__codegen__OnCreate, global::FirstPersonPlayerFixedStepControlSystem.__codegen__OnUpdate, null, null, null, global::FirstPersonPlayerFixedStepControlSystem.__codegen__OnCreateForCompiler, "FirstPersonPlayerFixedStepControlSystem", 1);
        Unity.Entities.SystemBaseRegistry.AddUnmanagedSystemType(typeof(global::OrbitCameraSimulationSystem), global::Unity.Burst.BurstRuntime.GetHashCode64<global::OrbitCameraSimulationSystem>(), global::OrbitCameraSimulationSystem.__codegen__OnCreate, global::OrbitCameraSimulationSystem.__codegen__OnUpdate, null, null, null, global::OrbitCameraSimulationSystem.__codegen__OnCreateForCompiler, "OrbitCameraSimulationSystem", 3);
        Unity.Entities.SystemBaseRegistry.AddUnmanagedSystemType(typeof(global::OrbitCameraLateUpdateSystem), global::Unity.Burst.BurstRuntime.GetHashCode64<global::OrbitCameraLateUpdateSystem>(), global::OrbitCameraLateUpdateSystem.__codegen__OnCreate, global::OrbitCameraLateUpdateSystem.__codegen__OnUpdate, null, null, null, global::OrbitCameraLateUpdateSystem.__codegen__OnCreateForCompiler, "OrbitCameraLateUpdateSystem", 3);
        Unity.Entities.SystemBaseRegistry.AddUnmanagedSystemType(typeof(global::ThirdPersonCharacterPhysicsUpdateSystem), global::Unity.Burst.BurstRuntime.GetHashCode64<global::ThirdPersonCharacterPhysicsUpdateSystem>(), global::ThirdPersonCharacterPhysicsUpdateSystem.__codegen__OnCreate, global::ThirdPersonCharacterPhysicsUpdateSystem.__codegen__OnUpdate, null, null, null, global::ThirdPersonCharacterPhysicsUpdateSystem.__codegen__OnCreateForCompiler, "ThirdPersonCharacterPhysicsUpdateSystem", 3);
        Unity.Entities.SystemBaseRegistry.AddUnmanagedSystemType(typeof(global::ThirdPersonCharacterVariableUpdateSystem), global::Unity.Burst.BurstRuntime.GetHashCode64<global::ThirdPersonCharacterVariableUpdateSystem>(), global::ThirdPersonCharacterVariableUpdateSystem.__codegen__OnCreate, global::ThirdPersonCharacterVariableUpdateSystem.__codegen__OnUpdate, null, null, null, global::ThirdPersonCharacterVariableUpdateSystem.__codegen__OnCreateForCompiler, "ThirdPersonCharacterVariableUpdateSystem", 3);
        Unity.Entities.SystemBaseRegistry.AddUnmanagedSystemType(typeof(global::ThirdPersonPlayerVariableStepControlSystem), global::Unity.Burst.BurstRuntime.GetHashCode64<global::ThirdPersonPlayerVariableStepControlSystem>(), global::ThirdPersonPlayerVariableStepControlSystem.__codegen__OnCreate, global::ThirdPersonPlayerVariableStepControlSystem.__codegen__OnUpdate, null, null, null, global::ThirdPersonPlayerVariableStepControlSystem.__codegen__OnCreateForCompiler, "ThirdPersonPlayerVariableStepControlSystem", 3);
        Unity.Entities.SystemBaseRegistry.AddUnmanagedSystemType(typeof(global::ThirdPersonPlayerFixedStepControlSystem), global::Unity.Burst.BurstRuntime.GetHashCode64<global::ThirdPersonPlayerFixedStepControlSystem>(), global::ThirdPersonPlayerFixedStepControlSystem.__codegen__OnCreate, global::ThirdPersonPlayerFixedStepControlSystem.__codegen__OnUpdate, null, null, null, global::ThirdPersonPlayerFixedStepControlSystem.__codegen__OnCreateForCompiler, "ThirdPersonPlayerFixedStepControlSystem", 3);
        // The only registration here that supplies an OnDestroy callback; every other call passes
        // null in that slot.
        Unity.Entities.SystemBaseRegistry.AddUnmanagedSystemType(typeof(global::JumpingSpherePSSystem), global::Unity.Burst.BurstRuntime.GetHashCode64<global::JumpingSpherePSSystem>(), global::JumpingSpherePSSystem.__codegen__OnCreate, global::JumpingSpherePSSystem.__codegen__OnUpdate, global::JumpingSpherePSSystem.__codegen__OnDestroy, null, null, global::JumpingSpherePSSystem.__codegen__OnCreateForCompiler, "JumpingSpherePSSystem", 0);
        // Like PhysicsJointDebugSystem, registered with only OnUpdate and OnCreateForCompiler
        // callbacks and no OnCreate.
        Unity.Entities.SystemBaseRegistry.AddUnmanagedSystemType(typeof(global::InstantiateBulletSystem), global::Unity.Burst.BurstRuntime.GetHashCode64<global::InstantiateBulletSystem>(), null, global::InstantiateBulletSystem.__codegen__OnUpdate, null, null, null, global::InstantiateBulletSystem.__codegen__OnCreateForCompiler, "InstantiateBulletSystem", 2);
        Unity.Entities.SystemBaseRegistry.AddUnmanagedSystemType(typeof(global::FacePlayerSystem), global::Unity.Burst.BurstRuntime.GetHashCode64<global::FacePlayerSystem>(), global::FacePlayerSystem.__codegen__OnCreate, global::FacePlayerSystem.__codegen__OnUpdate, null, null, null, global::FacePlayerSystem.__codegen__OnCreateForCompiler, "FacePlayerSystem", 0);
        Unity.Entities.SystemBaseRegistry.AddUnmanagedSystemType(typeof(global::AnimationSystem), global::Unity.Burst.BurstRuntime.GetHashCode64<global::AnimationSystem>(), global::AnimationSystem.__codegen__OnCreate, global::AnimationSystem.__codegen__OnUpdate, null, null, null, global::AnimationSystem.__codegen__OnCreateForCompiler, "AnimationSystem", 0);
        Unity.Entities.SystemBaseRegistry.AddUnmanagedSystemType(typeof(global::EnemyShootSystem), global::Unity.Burst.BurstRuntime.GetHashCode64<global::EnemyShootSystem>(), global::EnemyShootSystem.__codegen__OnCreate, global::EnemyShootSystem.__codegen__OnUpdate, null, null, null, global::EnemyShootSystem.__codegen__OnCreateForCompiler, "EnemyShootSystem", 3);
        Unity.Entities.SystemBaseRegistry.AddUnmanagedSystemType(typeof(global::MeanieSystem), global::Unity.Burst.BurstRuntime.GetHashCode64<global::MeanieSystem>(), global::MeanieSystem.__codegen__OnCreate, global::MeanieSystem.__codegen__OnUpdate, null, null, null, global::MeanieSystem.__codegen__OnCreateForCompiler, "MeanieSystem", 0);
        // Last of the nineteen registrations; a new unmanaged system needs its own line in this
        // method to be registered here.
        Unity.Entities.SystemBaseRegistry.AddUnmanagedSystemType(typeof(global::SyncTransformSystem), global::Unity.Burst.BurstRuntime.GetHashCode64<global::SyncTransformSystem>(), global::SyncTransformSystem.__codegen__OnCreate, global::SyncTransformSystem.__codegen__OnUpdate, null, null, null, global::SyncTransformSystem.__codegen__OnCreateForCompiler, "SyncTransformSystem", 0);
    }
}

/// <summary>
/// Prepares job reflection data at startup so each listed job type is set up before it is first
/// scheduled.
/// </summary>
[DOTSCompilerGenerated]
class __JobReflectionRegistrationOutput__1221673671587648887
{
    /// <summary>
    /// Each job goes through the extension class matching its interface: JobChunkExtensions for
    /// chunk jobs, IJobParallelForTransformExtensions, IJobParallelForExtensions or IJobExtensions
    /// for the others, and the physics event-job extensions for body-pair and collision jobs.
    /// </summary>
    public static void CreateJobReflectionData()
    {
        // One try wraps every call, so the first exception skips all job types listed after it,
        // and the exception goes to EarlyInitHelpers.JobReflectionDataCreationFailed instead of
        // escaping the startup hook.
        try {
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::SmoothlyTrackCameraTarget.InitializeCameraOldPositionsJob_Job>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::SmoothlyTrackCameraTarget.SmoothlyTrackCameraTargetsJob_Job>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::BufferInterpolatedCharacterControllerMotion.UpdateCCInterpolationBuffers_Job>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::CharacterControllerSystem.CharacterControllerJob>();
            // The only transform-access job in the list, prepared through
            // IJobParallelForTransformExtensions rather than the chunk-job path.
            global::UnityEngine.Jobs.IJobParallelForTransformExtensions.EarlyJobInit<global::SynchronizeGameObjectTransformsWithEntities.SyncTransforms>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::ShootJob>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::LifeTimeSystem.DestroyExpiredLifeTime_Job>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::RandomMotionSystem.ApplyRandomMotion_Job>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::FirstPersonCharacterPhysicsUpdateSystem.FirstPersonCharacterPhysicsUpdateJob>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::FirstPersonCharacterVariableUpdateSystem.FirstPersonCharacterVariableUpdateJob>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::FirstPersonCharacterVariableUpdateSystem.FirstPersonCharacterViewJob>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::OrbitCameraSimulationSystem.OrbitCameraSimulationJob>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::OrbitCameraLateUpdateSystem.OrbitCameraLateUpdateJob>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::ThirdPersonCharacterPhysicsUpdateSystem.ThirdPersonCharacterPhysicsUpdateJob>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::ThirdPersonCharacterVariableUpdateSystem.ThirdPersonCharacterVariableUpdateJob>();
            global::Unity.Jobs.IJobParallelForExtensions.EarlyJobInit<global::TestEntityCreationAPI.SpawnJob>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::MaterialChangerSystem.MaterialChangerSystem_19760AAF_LambdaJob_0_Job>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::MaterialChangerSystem.MaterialChangerSystem_DD1FA45_LambdaJob_1_Job>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::MeshChangerSystem.MeshChangerSystem_4B6698EF_LambdaJob_0_Job>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::MeshChangerSystem.MeshChangerSystem_361EC21D_LambdaJob_1_Job>();
            global::Unity.Jobs.IJobParallelForExtensions.EarlyJobInit<global::AddComponentsExample.SpawnJob>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::CalculateSkinMatrixSystemBase.GatherBoneTransforms_Job>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::CalculateSkinMatrixSystemBase.GatherRootTransforms_Job>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::CalculateSkinMatrixSystemBase.CalculateSkinMatrices_Job>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::AnimateBlendShapeWeightSystem.AnimateBlendShapeWeightSystem_742BDA9B_LambdaJob_0_Job>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::AnimatePositionSystem.AnimatePositionSystem_1732605C_LambdaJob_0_Job>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::AnimateRotationSystem.AnimateRotationSystem_3675FB05_LambdaJob_0_Job>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::AnimateScaleSystem.AnimateScaleSystem_16EF7359_LambdaJob_0_Job>();
            // This job type is listed twice, once with the Havok body-pairs extension and once
            // with the Unity Physics one, so it is prepared for either physics backend; the same
            // pairing repeats for the three other physics event jobs below.
            global::Unity.Physics.IHavokBodyPairsJobExtensions.EarlyJobInit<global::PlayerHealthSystem.CollisionEventHealthJob>();
            global::Unity.Physics.IBodyPairsJobExtensions.EarlyJobInit<global::PlayerHealthSystem.CollisionEventHealthJob>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::FacePlayerSystem.FacePlayerJob>();
            global::Unity.Physics.IHavokBodyPairsJobExtensions.EarlyJobInit<global::EntityTargetHealthSystem.CollisionEventHealthJob>();
            global::Unity.Physics.IBodyPairsJobExtensions.EarlyJobInit<global::EntityTargetHealthSystem.CollisionEventHealthJob>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::MeanieBulletSystem.MeanieBulletDamage_Job>();
            // Collision-event jobs use the collision-event extensions instead of the body-pairs
            // ones above, again once per physics backend.
            global::Unity.Physics.IHavokCollisionEventsJobExtensions.EarlyJobInit<global::BulletEnemyCollisionJob>();
            global::Unity.Physics.ICollisionEventJobExtensions.EarlyJobInit<global::BulletEnemyCollisionJob>();
            global::Unity.Physics.IHavokCollisionEventsJobExtensions.EarlyJobInit<global::EnemyBulletPlayerCollisionJob>();
            global::Unity.Physics.ICollisionEventJobExtensions.EarlyJobInit<global::EnemyBulletPlayerCollisionJob>();
            global::Unity.Jobs.IJobParallelForExtensions.EarlyJobInit<global::EnemyShootSystem.EnemyShootJob>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::ManageEntitiesSystem.ManageEntitiesSystem_459D95C6_LambdaJob_0_Job>();
            global::Unity.Entities.JobChunkExtensions.EarlyJobInit<global::ELNERO.PhysicsAddForces.AddForceSystem.AddForceSystem_3F1BC042_LambdaJob_0_Job>();
            // The only job prepared through IJobExtensions, as a single non-parallel job.
            global::Unity.Jobs.IJobExtensions.EarlyJobInit<global::Unity.Physics.Extensions.MousePickSystem.Pick>();
            // Last entry; a new job type needs a line inside the try to be prepared at startup.
            global::Unity.Jobs.IJobParallelForExtensions.EarlyJobInit<global::Unity.Physics.Extensions.RayTracerSystem.RaycastJob>();
        }
        catch (Exception e)
        {
            EarlyInitHelpers.JobReflectionDataCreationFailed(e);
        }
    }
    /// <summary>
    /// Startup entry point for this class; it only forwards to CreateJobReflectionData, which is
    /// public and can also be called directly.
    /// </summary>
    [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.AfterAssembliesLoaded)]
    public static void EarlyInit()
    {
        CreateJobReflectionData();
    }
}

static class BurstDirectCallInitializer
{
    /// <summary>
    /// Systems expose their entry points in two shapes: some through a static
    /// InitializeBurstDirectCalls, others through Initialize on nested DirectCall, FirstDirectCall
    /// or SecondDirectCall types, and systems with both First and Second types initialize both.
    /// </summary>
    [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.AfterAssembliesLoaded)]
    private static void Initialize()
    {
        // Not every system registered with SystemBaseRegistry appears here:
        // PhysicsJointDebugSystem, JumpingSpherePSSystem, FacePlayerSystem, AnimationSystem,
        // MeanieSystem and SyncTransformSystem have no line in this list.
        global::SmoothlyTrackCameraTarget.InitializeBurstDirectCalls();
        global::LifeTimeSystem.InitializeBurstDirectCalls();
        // FixedTickSystem, FirstPersonPlayerFixedStepControlSystem and InstantiateBulletSystem
        // each expose a single nested DirectCall type instead of a First and Second pair.
        global::FixedTickSystem.DirectCall.Initialize();
        global::FirstPersonCharacterPhysicsUpdateSystem.FirstDirectCall.Initialize();
        global::FirstPersonCharacterPhysicsUpdateSystem.SecondDirectCall.Initialize();
        global::FirstPersonCharacterVariableUpdateSystem.FirstDirectCall.Initialize();
        global::FirstPersonCharacterVariableUpdateSystem.SecondDirectCall.Initialize();
        global::FirstPersonPlayerVariableStepControlSystem.FirstDirectCall.Initialize();
        global::FirstPersonPlayerVariableStepControlSystem.SecondDirectCall.Initialize();
        global::FirstPersonPlayerFixedStepControlSystem.DirectCall.Initialize();
        global::OrbitCameraSimulationSystem.FirstDirectCall.Initialize();
        global::OrbitCameraSimulationSystem.SecondDirectCall.Initialize();
        global::OrbitCameraLateUpdateSystem.FirstDirectCall.Initialize();
        global::OrbitCameraLateUpdateSystem.SecondDirectCall.Initialize();
        global::ThirdPersonCharacterPhysicsUpdateSystem.FirstDirectCall.Initialize();
        global::ThirdPersonCharacterPhysicsUpdateSystem.SecondDirectCall.Initialize();
        global::ThirdPersonCharacterVariableUpdateSystem.FirstDirectCall.Initialize();
        global::ThirdPersonCharacterVariableUpdateSystem.SecondDirectCall.Initialize();
        global::ThirdPersonPlayerVariableStepControlSystem.FirstDirectCall.Initialize();
        global::ThirdPersonPlayerVariableStepControlSystem.SecondDirectCall.Initialize();
        global::ThirdPersonPlayerFixedStepControlSystem.FirstDirectCall.Initialize();
        global::ThirdPersonPlayerFixedStepControlSystem.SecondDirectCall.Initialize();
        global::InstantiateBulletSystem.DirectCall.Initialize();
        global::MeanieBulletSystem.InitializeBurstDirectCalls();
        global::EnemyShootSystem.FirstDirectCall.Initialize();
        global::EnemyShootSystem.SecondDirectCall.Initialize();
        global::ManageEntitiesSystem.InitializeBurstDirectCalls();
        // Last entry, the one type here referenced through its ELNERO.PhysicsAddForces namespace;
        // a further system with direct calls needs its own line here.
        global::ELNERO.PhysicsAddForces.AddForceSystem.InitializeBurstDirectCalls();
    }
}
