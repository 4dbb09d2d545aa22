/*
 * Turns a numeric component type index plus a raw memory pointer into a boxed copy of that
 * component, and turns a system Type into the scheduling attributes the Entities framework reads
 * for it. The two static methods share no state and can be called in any order. Each is one long
 * chain of explicit cases that returns on the first match and throws when nothing matches. The
 * numbers in the first switch and the types in the second chain are the only link between a
 * caller's index or Type and what gets read or returned, so both must stay in step with the types
 * they name.
 */
namespace Unity.Entities.CodeGeneratedRegistry
{
    /// <summary>
    /// Preserve stops the Unity managed code stripper from removing the class in builds, since
    /// nothing may reference these members directly and they would otherwise look unused.
    /// </summary>
    [UnityEngine.Scripting.Preserve]
    public class AssemblyTypeRegistry
    {
        public static readonly TypeRegistry TypeRegistry;

        /// <summary>
        /// Reads one component value of the type selected by typeIndexNoFlags out of unmanaged
        /// memory and returns it boxed as object. The caller must pass a pointer to at least as
        /// many readable bytes as the selected type occupies, holding a valid value of that exact
        /// type; nothing here checks size, alignment or null. Because a pointer dereference copies
        /// the value and boxing copies it again, the returned object is detached: writing to the
        /// buffer afterwards does not change it, and changing the box does not touch the buffer.
        /// </summary>
        public static unsafe object ConstructComponentFromBuffer(void* buffer, int typeIndexNoFlags)
        {
            // Dispatch is a plain integer switch over the contiguous range 0 to 207; each case
            // casts the void pointer to a pointer of one concrete type, dereferences it and lets
            // the return boxes the result. An index that still carries any extra high bits, or any
            // negative value, lands in default rather than in a nearby case.
            switch (typeIndexNoFlags)
            {
                // Example: index 0 reads the buffer as OrderUpdater-sized bytes of
                // OccurrenceUpdater and returns it boxed; index 13 reads a Gun the same way. If
                // the caller's index says 13 but the bytes were written as a LifeTime, the bytes
                // are still read as a Gun, because the index alone decides the type.
                case 0: return *(global::OccurrenceUpdater*)buffer;
                case 1: return *(global::DontDestroyScript*)buffer;
                case 2: return *(global::CameraControl*)buffer;
                case 3: return *(global::CameraSmoothTrack*)buffer;
                case 4: return *(global::CameraSmoothTrackSettings*)buffer;
                // Nested types are read the same way as top-level ones; the containing type is
                // only part of the name and plays no part in the read.
                case 5: return *(global::SmoothlyTrackCameraTarget.Initialized*)buffer;
                case 6: return *(global::CharacterControllerComponentData*)buffer;
                case 7: return *(global::CharacterControllerInput*)buffer;
                case 8: return *(global::CharacterControllerInternalData*)buffer;
                case 9: return *(global::CharacterControllerAuthoring*)buffer;
                case 10: return *(global::SentEntity*)buffer;
                case 11: return *(global::EntitySender*)buffer;
                case 12: return *(global::EntityTracker*)buffer;
                case 13: return *(global::Gun*)buffer;
                case 14: return *(global::GunInputSingleton*)buffer;
                case 15: return *(global::GunInput*)buffer;
                case 16: return *(global::GunAuthoring*)buffer;
                case 17: return *(global::MainGunTag*)buffer;
                case 18: return *(global::LifeTime*)buffer;
                case 19: return *(global::LifeTimeAuthoring*)buffer;
                case 20: return *(global::Pauser*)buffer;
                case 21: return *(global::RandomMotion*)buffer;
                case 22: return *(global::RandomMotionAuthoring*)buffer;
                case 23: return *(global::SceneCreationSettings*)buffer;
                case 24: return *(global::SceneCreatedTag*)buffer;
                case 25: return *(global::SpawnRandomObjectsAuthoring*)buffer;
                case 26: return *(global::SpawnSettings*)buffer;
                case 27: return *(global::ExtendedFlycam*)buffer;
                case 28: return *(global::PingPongMove*)buffer;
                case 29: return *(global::RaycastDragger*)buffer;
                case 30: return *(global::PlateFracture*)buffer;
                case 31: return *(global::Reset_From_Menu*)buffer;
                case 32: return *(global::Reset_Scene*)buffer;
                case 33: return *(global::ECSPlayerFollower*)buffer;
                case 34: return *(global::SpawnEffect*)buffer;
                case 35: return *(global::fpsUnlimited*)buffer;
                case 36: return *(global::GamepadMenuNavigator*)buffer;
                case 37: return *(global::CameraSelector*)buffer;
                case 38: return *(global::CompassAltimeterUpdater*)buffer;
                case 39: return *(global::SateliteHudUpdater*)buffer;
                case 40: return *(global::SetMeshSortingOrder*)buffer;
                case 41: return *(global::hybridSelfDestruct*)buffer;
                case 42: return *(global::InstructionsToggle*)buffer;
                case 43: return *(global::MeshInstancer*)buffer;
                case 44: return *(global::MainEntityCamera*)buffer;
                case 45: return *(global::MainEntityCameraAuthoring*)buffer;
                case 46: return *(global::MainGameObjectCamera*)buffer;
                // Another nested type; as with every case, only the size and layout of this exact
                // struct matter, so changing its fields changes how many bytes this case reads
                // from buffer.
                case 47: return *(global::FixedTickSystem.Singleton*)buffer;
                case 48: return *(global::PlayerTag*)buffer;
                case 49: return *(global::FirstPersonCharacterAuthoring*)buffer;
                case 50: return *(global::FirstPersonCharacterComponent*)buffer;
                case 51: return *(global::FirstPersonCharacterControl*)buffer;
                case 52: return *(global::FirstPersonCharacterView*)buffer;
                case 53: return *(global::FirstPersonCharacterViewAuthoring*)buffer;
                case 54: return *(global::FirstPersonPlayer*)buffer;
                case 55: return *(global::FirstPersonPlayerInputs*)buffer;
                case 56: return *(global::FirstPersonPlayerAuthoring*)buffer;
                case 57: return *(global::CameraTarget*)buffer;
                case 58: return *(global::CameraTargetAuthoring*)buffer;
                case 59: return *(global::OrbitCamera*)buffer;
                case 60: return *(global::OrbitCameraControl*)buffer;
                // Despite the name, this case returns a single boxed element read from the start
                // of buffer, not a collection; reading further elements is left to the caller.
                case 61: return *(global::OrbitCameraIgnoredEntityBufferElement*)buffer;
                case 62: return *(global::OrbitCameraAuthoring*)buffer;
                case 63: return *(global::ThirdPersonCharacterAuthoring*)buffer;
                case 64: return *(global::ThirdPersonCharacterComponent*)buffer;
                case 65: return *(global::ThirdPersonCharacterControl*)buffer;
                case 66: return *(global::ThirdPersonPlayer*)buffer;
                case 67: return *(global::ThirdPersonPlayerInputs*)buffer;
                case 68: return *(global::ThirdPersonPlayerAuthoring*)buffer;
                case 69: return *(global::SkyboxCamera*)buffer;
                case 70: return *(global::ScreenSpacePlacement*)buffer;
                case 71: return *(global::KeepFrameFeature*)buffer;
                case 72: return *(global::AutoLoadPipelineAsset*)buffer;
                case 73: return *(global::FirstPersonController*)buffer;
                case 74: return *(global::SimpleSceneSwitch*)buffer;
                case 75: return *(global::JumpingSpherePSTag*)buffer;
                case 76: return *(global::JumpingSpherePSTagAuthoring*)buffer;
                case 77: return *(global::JumpingSphereTag*)buffer;
                case 78: return *(global::JumpingSphereTagAuthoring*)buffer;
                case 79: return *(global::TestEntityCreationAPI*)buffer;
                case 80: return *(global::MaterialChanger*)buffer;
                case 81: return *(global::MaterialChangerAuthoring*)buffer;
                case 82: return *(global::MeshChanger*)buffer;
                case 83: return *(global::MeshChangerAuthoring*)buffer;
                case 84: return *(global::AddComponentsExample*)buffer;
                case 85: return *(global::AnimateBlendShapeAuthoring*)buffer;
                case 86: return *(global::AnimatePositionAuthoring*)buffer;
                case 87: return *(global::AnimateRotationAuthoring*)buffer;
                case 88: return *(global::AnimateScaleAuthoring*)buffer;
                case 89: return *(global::DeformationsSampleAuthoring*)buffer;
                case 90: return *(global::DeformationSampleColor*)buffer;
                case 91: return *(global::BoneTag*)buffer;
                case 92: return *(global::RootTag*)buffer;
                case 93: return *(global::BoneEntity*)buffer;
                case 94: return *(global::RootEntity*)buffer;
                case 95: return *(global::BindPose*)buffer;
                case 96: return *(global::AnimateBlendShape*)buffer;
                case 97: return *(global::AnimateRotation*)buffer;
                case 98: return *(global::AnimateScale*)buffer;
                case 99: return *(global::AnimatePosition*)buffer;
                case 100: return *(global::CameraMovement*)buffer;
                case 101: return *(global::ProceduralGrass*)buffer;
                case 102: return *(global::EnemyBulletAuthoring*)buffer;
                case 103: return *(global::MeanieAuthoringController*)buffer;
                case 104: return *(global::EntityPrefabComponent*)buffer;
                case 105: return *(global::BulletDamage*)buffer;
                case 106: return *(global::BulletAuthoring*)buffer;
                case 107: return *(global::ClickTrigger*)buffer;
                case 108: return *(global::AnimatorControllerLink*)buffer;
                case 109: return *(global::EnemyBulletDamage*)buffer;
                case 110: return *(global::EnemyComponent*)buffer;
                case 111: return *(global::EnemyShootTimer*)buffer;
                case 112: return *(global::GameobjectPrefabComponent*)buffer;
                case 113: return *(global::HealthComponent*)buffer;
                case 114: return *(global::MeanieTag*)buffer;
                case 115: return *(global::DefKitCollision*)buffer;
                case 116: return *(global::DefKitCollisionAuthoring*)buffer;
                case 117: return *(global::DisplayShotCounterUI*)buffer;
                case 118: return *(global::Enemy*)buffer;
                case 119: return *(global::EntityTargetCounter*)buffer;
                case 120: return *(global::EntityTargetHealth*)buffer;
                case 121: return *(global::EntityTargetHealthAuthoring*)buffer;
                case 122: return *(global::AnimatorProxy*)buffer;
                case 123: return *(global::ExitGame*)buffer;
                case 124: return *(global::ExplosionTrigger*)buffer;
                case 125: return *(global::GameObjectTargetCounter*)buffer;
                case 126: return *(global::GlobalLevelSystem*)buffer;
                case 127: return *(global::GlobalPointSystem*)buffer;
                case 128: return *(global::LevelSystem*)buffer;
                case 129: return *(global::MapController*)buffer;
                case 130: return *(global::MapLoader*)buffer;
                case 131: return *(global::MeanieBulletDamage*)buffer;
                case 132: return *(global::MeanieBulletAuthoring*)buffer;
                case 133: return *(global::MusicClass*)buffer;
                case 134: return *(global::ClearUIOnStart*)buffer;
                case 135: return *(global::DetectOpened*)buffer;
                case 136: return *(global::GamepadPauseMenu*)buffer;
                case 137: return *(global::UIManager*)buffer;
                case 138: return *(global::Objective*)buffer;
                case 139: return *(global::PointSystem*)buffer;
                case 140: return *(global::resetter*)buffer;
                case 141: return *(global::SceneLoader*)buffer;
                case 142: return *(global::TargetCounter*)buffer;
                case 143: return *(global::ThrowPlaceholder*)buffer;
                case 144: return *(global::TypeAssignment*)buffer;
                case 145: return *(global::UpdgradeQuestion*)buffer;
                case 146: return *(global::UpgradeSystem*)buffer;
                case 147: return *(global::RampAsset*)buffer;
                case 148: return *(global::AdjustTimeScale*)buffer;
                case 149: return *(global::ProximityActivate*)buffer;
                case 150: return *(global::SimpleCharacterMotor*)buffer;
                case 151: return *(global::Spawner*)buffer;
                case 152: return *(global::AddEntityTagAuthoring*)buffer;
                case 153: return *(global::BreakJoint*)buffer;
                case 154: return *(global::DisableRendering*)buffer;
                case 155: return *(global::DisableEntityRenderAuthoring*)buffer;
                case 156: return *(global::DisableEntityRender*)buffer;
                case 157: return *(global::SpherePrefabAuthoring*)buffer;
                case 158: return *(global::SpherePrefabComponent*)buffer;
                case 159: return *(global::SpawnController*)buffer;
                case 160: return *(global::StartButtonGamepadActivator*)buffer;
                case 161: return *(global::LoaderScene*)buffer;
                case 162: return *(global::ToggleSubsceneLoading*)buffer;
                case 163: return *(global::Readme*)buffer;
                case 164: return *(global::VRRigFollower*)buffer;
                case 165: return *(global::Water_Settings*)buffer;
                case 166: return *(global::Water_Volume*)buffer;
                case 167: return *(global::PlayScript*)buffer;
                // From here the cases name types by their own namespaces instead of global::, but
                // the cast, dereference and boxing are identical to the cases above.
                case 168: return *(TobyFredson.TobyGlobalShadersController*)buffer;
                case 169: return *(TobyFredson.ExtendedFlycam*)buffer;
                case 170: return *(TobyFredson.FPSController*)buffer;
                case 171: return *(TMG.PhysicsAddForces.RigidbodyAddForce*)buffer;
                case 172: return *(TMG.PhysicsAddForces.MoveForceDataAuthoring*)buffer;
                case 173: return *(TMG.PhysicsAddForces.MoveForceData*)buffer;
                case 174: return *(UnityEngine.Experimental.Rendering.SRPBatcherProfiler*)buffer;
                case 175: return *(UnityTemplateProjects.SimpleCameraController*)buffer;
                case 176: return *(Google.Maps.Scripts.DeviceCountryProvider*)buffer;
                case 177: return *(Google.Maps.Demos.Utilities.JoystickButton*)buffer;
                case 178: return *(Google.Maps.Demos.Utilities.JoystickController*)buffer;
                case 179: return *(Google.Maps.Examples.URPExample*)buffer;
                case 180: return *(Google.Maps.Examples.Shared.ApiKeyChecker*)buffer;
                case 181: return *(Google.Maps.Examples.Shared.BuildingTexturer*)buffer;
                case 182: return *(Google.Maps.Examples.Shared.CameraController*)buffer;
                case 183: return *(Google.Maps.Examples.Shared.DynamicMapsService*)buffer;
                case 184: return *(Google.Maps.Examples.Shared.ErrorHandling*)buffer;
                case 185: return *(Google.Maps.Examples.Shared.FloatingOriginUpdater*)buffer;
                case 186: return *(Google.Maps.Examples.Shared.GyroController*)buffer;
                case 187: return *(Google.Maps.Examples.Shared.InstructionsButton*)buffer;
                case 188: return *(Google.Maps.Examples.Shared.InstructionsHandler*)buffer;
                case 189: return *(Google.Maps.Examples.Shared.Label*)buffer;
                case 190: return *(Google.Maps.Examples.Shared.MeshCleaner*)buffer;
                case 191: return *(Google.Maps.Examples.Shared.PanelAnimationController*)buffer;
                case 192: return *(Google.Maps.Examples.Shared.ZoomPinch*)buffer;
                case 193: return *(Google.Maps.Examples.Shared.SimpleViewController*)buffer;
                case 194: return *(DefKit.PhysXMassSpringModel*)buffer;
                case 195: return *(DefKit.PhysXMeshUpdater*)buffer;
                case 196: return *(DefKit.TetMesh*)buffer;
                case 197: return *(Unity.Rendering.URPMyColorVector4Override*)buffer;
                case 198: return *(Unity.Rendering.URPMyMetallicFloatOverride*)buffer;
                case 199: return *(Unity.Rendering.URPMySmoothnessFloatOverride*)buffer;
                case 200: return *(Unity.Rendering.URPUnlitMyColorVector4Override*)buffer;
                case 201: return *(Unity.Physics.Extensions.MousePick*)buffer;
                case 202: return *(Unity.Physics.Extensions.MousePickAuthoring*)buffer;
                case 203: return *(Unity.Physics.Extensions.RayTracer*)buffer;
                case 204: return *(Unity.Physics.Authoring.BaseBodyPairConnector*)buffer;
                case 205: return *(Unity.Physics.Authoring.DestroyedJointData*)buffer;
                case 206: return *(BentOnDestruction.Scripts.BulletProjectile*)buffer;
                // 207 is the highest index accepted; adding a type means adding a case with the
                // next number and keeping every earlier number unchanged, or existing indices
                // would start reading bytes as the wrong type.
                case 207: return *(BentOnDestruction.Scripts.Physics.CustomLimitedHingeJoint*)buffer;
                default:
                    // Any index outside 0 to 207 ends here, for example 208 or -1; no partial read
                    // happens before the throw, because the pointer is only touched inside a
                    // matching case.
                    throw new System.NotSupportedException("FATAL: Tried to construct a type that is unknown to the StaticTypeRegistry");
            }
        }

        /// <summary>
        /// Returns the attribute set that governs where and when a given system is created and
        /// updated, built as a new array on every call so callers may alter or keep it without
        /// affecting later calls. Matching uses exact Type equality, so a subclass or a generic
        /// instance of a listed system matches nothing and throws. A null systemType also matches
        /// no check, since typeof never yields null, and reaches the ArgumentException at the end.
        /// </summary>
        public static System.Attribute[] GetSystemAttributes(System.Type systemType)
        {
            // UpdateAfter with no UpdateInGroup leaves this system in the world's default group,
            // where it is sorted after the transform group if that group is its sibling there.
            if (systemType == typeof(SmoothlyTrackCameraTarget))
            {
                // The array is allocated fresh here and in every branch below, so two calls for
                // the same type return equal contents but different array instances.
                return new System.Attribute[]
                {
                    new UpdateAfterAttribute(typeof(Unity.Transforms.TransformSystemGroup)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Placed inside the fixed-step group between BuildPhysicsWorld and ExportPhysicsWorld,
            // so it runs after the physics world has been built for this step and before results
            // are exported back to entities. Moving either bound would let it see a physics world
            // from the wrong step.
            if (systemType == typeof(BufferInterpolatedCharacterControllerMotion))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(FixedStepSimulationSystemGroup)),
                    new UpdateAfterAttribute(typeof(Unity.Physics.Systems.BuildPhysicsWorld)),
                    new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.ExportPhysicsWorld)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Runs after ExportPhysicsWorld and before the end-of-fixed-step command buffer
            // system, so any commands it records in that buffer are played back within the same
            // fixed step.
            if (systemType == typeof(CharacterControllerSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(FixedStepSimulationSystemGroup)),
                    new UpdateAfterAttribute(typeof(Unity.Physics.Systems.ExportPhysicsWorld)),
                    new UpdateBeforeAttribute(typeof(EndFixedStepSimulationEntityCommandBufferSystem)),
                };
            }
            // AlwaysUpdateSystem makes the framework update this system every frame even when its
            // queries match no entities, and InitializationSystemGroup puts it at the start of the
            // frame, ahead of simulation.
            if (systemType == typeof(DemoInputGatheringSystem))
            {
                return new System.Attribute[]
                {
                    new AlwaysUpdateSystemAttribute(),
                    new UpdateInGroupAttribute(typeof(InitializationSystemGroup)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Only a group is given, so within TransformSystemGroup its position relative to the
            // built-in transform systems is left to the framework's default sorting.
            if (systemType == typeof(SynchronizeGameObjectTransformsWithEntities))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(Unity.Transforms.TransformSystemGroup)),
                };
            }
            // InitializationSystemGroup runs before SimulationSystemGroup in the default world
            // update, so whatever this system writes is available to simulation systems in the
            // same frame.
            if (systemType == typeof(GunInputSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(InitializationSystemGroup)),
                    new Unity.Burst.BurstCompileAttribute(),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Declares GunInputSystem as a predecessor; together with the group above, gun input
            // is gathered in the initialization phase and the gun logic runs later in simulation.
            // BurstCompileAttribute marks the system for Burst compilation.
            if (systemType == typeof(GunSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(SimulationSystemGroup)),
                    new UpdateAfterAttribute(typeof(global::GunInputSystem)),
                    new Unity.Burst.BurstCompileAttribute(),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // An empty array is a valid answer meaning the type is known but carries none of these
            // attributes; this is different from an unknown type, which throws below.
            if (systemType == typeof(InitializeSamplesSystem))
            {
                return new System.Attribute[]
                {
                };
            }
            // Sits in the fixed-step group ahead of BuildPhysicsWorld, so entities it changes or
            // removes are already reflected when the physics world for that step is built.
            if (systemType == typeof(LifeTimeSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(FixedStepSimulationSystemGroup)),
                    new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.BuildPhysicsWorld)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Same placement as the preceding entry; both run before BuildPhysicsWorld, and no
            // attribute here orders them against each other.
            if (systemType == typeof(RandomMotionSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(FixedStepSimulationSystemGroup)),
                    new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.BuildPhysicsWorld)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Runs before the whole PhysicsSystemGroup rather than one physics system, so objects
            // it spawns take part in the physics step of the same fixed update.
            if (systemType == typeof(SpawnRandomObjectsSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(FixedStepSimulationSystemGroup)),
                    new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)),
                };
            }
            // Only a group is given, placing it among the per-frame simulation systems with no
            // further ordering constraint.
            if (systemType == typeof(PhysicsJointDebugSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(SimulationSystemGroup)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // PresentationSystemGroup runs after simulation in the default world update, so the
            // camera sees entity transforms already updated for this frame.
            if (systemType == typeof(MainCameraSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(PresentationSystemGroup)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // OrderLast puts it at the end of the fixed-step group, after every system there that
            // is not also flagged last. Trace of this group: the fixed-step player control systems
            // run first, LifeTimeSystem, RandomMotionSystem and MouseSpringSystem before
            // BuildPhysicsWorld, the interpolated motion system between build and export,
            // CharacterControllerSystem after export, and this system last.
            if (systemType == typeof(FixedTickSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(FixedStepSimulationSystemGroup))
                    { OrderLast = true},
                    new Unity.Burst.BurstCompileAttribute(),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Its group is the character package's kinematic physics update group, so its timing
            // follows wherever that package schedules that group rather than anything set here.
            if (systemType == typeof(FirstPersonCharacterPhysicsUpdateSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(Unity.CharacterController.KinematicCharacterPhysicsUpdateGroup)),
                    new Unity.Burst.BurstCompileAttribute(),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Three constraints chain the first-person frame: after the fixed-step group, after
            // FirstPersonPlayerVariableStepControlSystem, and before TransformSystemGroup. Its
            // changes are therefore based on this frame's player control and are picked up by the
            // transform systems in the same frame.
            if (systemType == typeof(FirstPersonCharacterVariableUpdateSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(SimulationSystemGroup)),
                    new UpdateAfterAttribute(typeof(FixedStepSimulationSystemGroup)),
                    new UpdateAfterAttribute(typeof(global::FirstPersonPlayerVariableStepControlSystem)),
                    new UpdateBeforeAttribute(typeof(Unity.Transforms.TransformSystemGroup)),
                    new Unity.Burst.BurstCompileAttribute(),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Runs in initialization, ahead of both the fixed-step and variable-step first-person
            // control systems that come later in simulation.
            if (systemType == typeof(FirstPersonPlayerInputsSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(InitializationSystemGroup)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // After the fixed-step group inside simulation;
            // FirstPersonCharacterVariableUpdateSystem names this system as a predecessor, so
            // removing or renaming it breaks that chain.
            if (systemType == typeof(FirstPersonPlayerVariableStepControlSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(SimulationSystemGroup)),
                    new UpdateAfterAttribute(typeof(FixedStepSimulationSystemGroup)),
                    new Unity.Burst.BurstCompileAttribute(),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // OrderFirst makes it run at the start of the fixed-step group, ahead of all its
            // non-first systems, so every fixed step begins with this control step.
            if (systemType == typeof(FirstPersonPlayerFixedStepControlSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(FixedStepSimulationSystemGroup))
                    { OrderFirst = true},
                    new Unity.Burst.BurstCompileAttribute(),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // The longest chain in this method: after the fixed-step group, after the third-person
            // variable-step control system, after the third-person character variable update, and
            // before TransformSystemGroup. The camera thus reacts to the character state already
            // updated this frame.
            if (systemType == typeof(OrbitCameraSimulationSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(SimulationSystemGroup)),
                    new UpdateAfterAttribute(typeof(FixedStepSimulationSystemGroup)),
                    new UpdateAfterAttribute(typeof(global::ThirdPersonPlayerVariableStepControlSystem)),
                    new UpdateAfterAttribute(typeof(global::ThirdPersonCharacterVariableUpdateSystem)),
                    new UpdateBeforeAttribute(typeof(Unity.Transforms.TransformSystemGroup)),
                    new Unity.Burst.BurstCompileAttribute(),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Runs after TransformSystemGroup, unlike the simulation camera system, so it can work
            // from transforms already computed for this frame; swapping the bound would make it
            // read last frame's values.
            if (systemType == typeof(OrbitCameraLateUpdateSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(SimulationSystemGroup)),
                    new UpdateAfterAttribute(typeof(Unity.Transforms.TransformSystemGroup)),
                    new Unity.Burst.BurstCompileAttribute(),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Same group as the first-person physics update system, so both character physics
            // systems are scheduled by the character package's group.
            if (systemType == typeof(ThirdPersonCharacterPhysicsUpdateSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(Unity.CharacterController.KinematicCharacterPhysicsUpdateGroup)),
                    new Unity.Burst.BurstCompileAttribute(),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Mirrors the first-person variable update: after the fixed-step group and
            // third-person variable-step control, before transforms. OrbitCameraSimulationSystem
            // in turn runs after this system.
            if (systemType == typeof(ThirdPersonCharacterVariableUpdateSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(SimulationSystemGroup)),
                    new UpdateAfterAttribute(typeof(FixedStepSimulationSystemGroup)),
                    new UpdateAfterAttribute(typeof(global::ThirdPersonPlayerVariableStepControlSystem)),
                    new UpdateBeforeAttribute(typeof(Unity.Transforms.TransformSystemGroup)),
                    new Unity.Burst.BurstCompileAttribute(),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Initialization placement, so third-person inputs exist before both third-person
            // control systems run in simulation.
            if (systemType == typeof(ThirdPersonPlayerInputsSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(InitializationSystemGroup)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // After the fixed-step group within simulation; both
            // ThirdPersonCharacterVariableUpdateSystem and OrbitCameraSimulationSystem name it as
            // a predecessor.
            if (systemType == typeof(ThirdPersonPlayerVariableStepControlSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(SimulationSystemGroup)),
                    new UpdateAfterAttribute(typeof(FixedStepSimulationSystemGroup)),
                    new Unity.Burst.BurstCompileAttribute(),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // OrderFirst in the fixed-step group, like the first-person fixed-step control system;
            // both carry the flag, and nothing here sets their order relative to each other.
            if (systemType == typeof(ThirdPersonPlayerFixedStepControlSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(FixedStepSimulationSystemGroup))
                    { OrderFirst = true},
                    new Unity.Burst.BurstCompileAttribute(),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // RequireMatchingQueriesForUpdate makes the framework skip the system's update
            // whenever none of its queries match any entity. No group is given, so it lands in the
            // world's default group.
            if (systemType == typeof(JumpingSpherePSSystem))
            {
                return new System.Attribute[]
                {
                    new RequireMatchingQueriesForUpdateAttribute(),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Same gate as the preceding entry: no update unless its queries match entities.
            if (systemType == typeof(MaterialChangerSystem))
            {
                return new System.Attribute[]
                {
                    new RequireMatchingQueriesForUpdateAttribute(),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Same query gate and no explicit group or ordering.
            if (systemType == typeof(MeshChangerSystem))
            {
                return new System.Attribute[]
                {
                    new RequireMatchingQueriesForUpdateAttribute(),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // WorldSystemFilter lets this system be created in default and editor worlds, with
            // Default as the filter used for child systems. It runs in presentation before
            // DeformationsInPresentation, so skin matrices are ready before deformation uses them.
            // The query gate also skips it when no entities match.
            if (systemType == typeof(CalculateSkinMatrixSystemBase))
            {
                return new System.Attribute[]
                {
                    new RequireMatchingQueriesForUpdateAttribute(),
                    new WorldSystemFilterAttribute(WorldSystemFilterFlags.Default | WorldSystemFilterFlags.Editor, WorldSystemFilterFlags.Default),
                    new UpdateInGroupAttribute(typeof(PresentationSystemGroup)),
                    new UpdateBeforeAttribute(typeof(Unity.Rendering.DeformationsInPresentation)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // The BakingSystem filter makes it a baking-world system, so it runs during the bake
            // and not in the default runtime world.
            if (systemType == typeof(ComputeSkinMatricesBakingSystem))
            {
                return new System.Attribute[]
                {
                    new WorldSystemFilterAttribute(WorldSystemFilterFlags.BakingSystem, WorldSystemFilterFlags.Default),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // The four animate systems share this pattern: skipped when no entities match, and
            // ordered before TransformSystemGroup so their changes are included in the same
            // frame's transform pass.
            if (systemType == typeof(AnimateBlendShapeWeightSystem))
            {
                return new System.Attribute[]
                {
                    new RequireMatchingQueriesForUpdateAttribute(),
                    new UpdateBeforeAttribute(typeof(Unity.Transforms.TransformSystemGroup)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Same gate and ordering as the blend shape entry above.
            if (systemType == typeof(AnimatePositionSystem))
            {
                return new System.Attribute[]
                {
                    new RequireMatchingQueriesForUpdateAttribute(),
                    new UpdateBeforeAttribute(typeof(Unity.Transforms.TransformSystemGroup)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Same gate and ordering as the blend shape entry above.
            if (systemType == typeof(AnimateRotationSystem))
            {
                return new System.Attribute[]
                {
                    new RequireMatchingQueriesForUpdateAttribute(),
                    new UpdateBeforeAttribute(typeof(Unity.Transforms.TransformSystemGroup)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Same gate and ordering as the blend shape entry above.
            if (systemType == typeof(AnimateScaleSystem))
            {
                return new System.Attribute[]
                {
                    new RequireMatchingQueriesForUpdateAttribute(),
                    new UpdateBeforeAttribute(typeof(Unity.Transforms.TransformSystemGroup)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Runs in the fixed-step group after PhysicsSystemGroup, so it sees the results of the
            // physics step that just completed.
            if (systemType == typeof(InstantiateBulletSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(FixedStepSimulationSystemGroup)),
                    new UpdateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Only an UpdateAfter is given with no group, so the system's group falls to the
            // world's default and the ordering applies only if PhysicsSystemGroup is its sibling
            // there.
            if (systemType == typeof(PlayerHealthSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Only the fixed-step group is given, so it ticks at the fixed rate with no ordering
            // against physics.
            if (systemType == typeof(FacePlayerSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(FixedStepSimulationSystemGroup)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // After PhysicsSystemGroup within the fixed-step group, so health changes use the
            // collisions from the physics step just run.
            if (systemType == typeof(EntityTargetHealthSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(FixedStepSimulationSystemGroup)),
                    new UpdateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // No group, like PlayerHealthSystem; the UpdateAfter takes effect only among systems
            // in the same group.
            if (systemType == typeof(MeanieBulletSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateAfterAttribute(typeof(Unity.Physics.Systems.PhysicsSystemGroup)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // In presentation after MeanieSystem, which is flagged OrderFirst there, so this
            // animation step always follows it within the presentation phase.
            if (systemType == typeof(AnimationSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(PresentationSystemGroup)),
                    new UpdateAfterAttribute(typeof(global::MeanieSystem)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Before ExportPhysicsWorld in the fixed-step group, so it runs while the physics
            // world for the step is still available and before results are written back.
            if (systemType == typeof(BulletCollisionSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(FixedStepSimulationSystemGroup)),
                    new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.ExportPhysicsWorld)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Same placement as BulletCollisionSystem; no attribute here orders the two against
            // each other.
            if (systemType == typeof(EnemyBulletCollisionSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(FixedStepSimulationSystemGroup)),
                    new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.ExportPhysicsWorld)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Explicitly in simulation while MeanieSystem is in presentation, so its UpdateAfter
            // refers to a system outside its own group.
            if (systemType == typeof(EnemyShootSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(SimulationSystemGroup)),
                    new UpdateAfterAttribute(typeof(global::MeanieSystem)),
                    new Unity.Burst.BurstCompileAttribute(),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // OrderFirst puts it at the start of the presentation group; AnimationSystem,
            // EnemyShootSystem and SyncTransformSystem all name it as a predecessor.
            if (systemType == typeof(MeanieSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(PresentationSystemGroup))
                    { OrderFirst = true},
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // No group is given here; the system is Burst-marked and names MeanieSystem as a
            // predecessor.
            if (systemType == typeof(SyncTransformSystem))
            {
                return new System.Attribute[]
                {
                    new Unity.Burst.BurstCompileAttribute(),
                    new UpdateAfterAttribute(typeof(global::MeanieSystem)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // The array has one marker attribute and no scheduling attributes, so group and order
            // are entirely the framework defaults.
            if (systemType == typeof(ManageEntitiesSystem))
            {
                return new System.Attribute[]
                {
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // The add-force system from its own namespace ticks in the fixed-step group, with no
            // ordering against the physics systems.
            if (systemType == typeof(TMG.PhysicsAddForces.AddForceSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(FixedStepSimulationSystemGroup)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Per-frame simulation placement, while its spring counterpart below runs in the
            // fixed-step group.
            if (systemType == typeof(Unity.Physics.Extensions.MousePickSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(SimulationSystemGroup)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Before BuildPhysicsWorld in the fixed-step group, so forces it applies are in place
            // when the physics world for that step is built.
            if (systemType == typeof(Unity.Physics.Extensions.MouseSpringSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(FixedStepSimulationSystemGroup)),
                    new UpdateBeforeAttribute(typeof(Unity.Physics.Systems.BuildPhysicsWorld)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Only the simulation group is given, so it runs every frame with no ordering
            // constraint.
            if (systemType == typeof(Unity.Physics.Extensions.RayTracerSystem))
            {
                return new System.Attribute[]
                {
                    new UpdateInGroupAttribute(typeof(SimulationSystemGroup)),
                    new System.Runtime.CompilerServices.CompilerGeneratedAttribute(),
                };
            }
            // Reached for any type not listed above, including null and subclasses of listed
            // systems; callers get an exception rather than an empty array, which is reserved for
            // known types with no attributes.
            throw new System.ArgumentException("FATAL: GetSystemAttributes asked to create an unknown Type.");
        }
    }
}
