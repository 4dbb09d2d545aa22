using System;
using BentOnDestruction.Scripts.DataStructures;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Authoring;
using UnityEngine;
using Math = Unity.Physics.Math;
using BodyFrame = Unity.Physics.BodyFrame;

namespace BentOnDestruction.Scripts.Physics
{
    public class CustomLimitedHingeJoint : LimitedHingeJoint
    {
        [SerializeField] private GroupType groupType;
        [SerializeField] private BeamType beamType;
        [SerializeField] private JointLinkageType linkageType;

        public GroupType GroupType => groupType;

        /// <summary>
        /// Copies the name-based classification into the serialized fields. The transform needs a
        /// parent.
        /// </summary>
        public void Initialize()
        {
            var (g, b, l) = JointLinkageClassifier.ClassifyLinkage(transform);
            groupType = g;
            beamType = b;
            linkageType = l;
        }

        [Header("Custom Properties")] [Space]
        [Range(0, 1)]
        [Tooltip("Controls joint rigidity (0 = flexible, 1 = rigid)")]
        public float rigidity = 0.5f;
    }

    internal class CustomLimitedHingeJointBaker : JointBaker<CustomLimitedHingeJoint>
    {
        public override void Bake(CustomLimitedHingeJoint authoring)
        {
            // Refreshes the auto-computed connected-entity values before the frames below read
            // them.
            authoring.UpdateAuto();

            // Axes are normalized because the body frames expect unit vectors.
            var localFrame = new BodyFrame
            {
                Axis = math.normalize(authoring.HingeAxisLocal),
                PerpendicularAxis = math.normalize(authoring.PerpendicularAxisLocal),
                Position = authoring.PositionLocal
            };

            var connectedFrame = new BodyFrame
            {
                Axis = math.normalize(authoring.HingeAxisInConnectedEntity),
                PerpendicularAxis = math.normalize(authoring.PerpendicularAxisInConnectedEntity),
                Position = authoring.PositionInConnectedEntity
            };

            // The authoring angles are in degrees; the joint limits take radians.
            var minMaxAngle = math.radians(new float2(authoring.MinAngle, authoring.MaxAngle));
            var jointData = PhysicsJoint.CreateLimitedHinge(localFrame, connectedFrame, (Math.FloatRange)minMaxAngle);

            // Process each constraint
            // Calculate final rigidity with safety checks
            var rigidity = math.lerp(5.0f, 15.0f, authoring.rigidity);
            var constraints = jointData.GetConstraints();
            for (var i = 0; i < constraints.Length; i++)
            {
                var constraint = constraints[i];
                // Rigidity 0.9 gives 14 × 1.5 = 21. Rigidity 0.6 gives 11. Rigidity 0.2 gives 7 ×
                // 0.3 = 2.1.
                if (authoring.rigidity > 0.8f)
                    constraint.MaxImpulse = rigidity * 1.5f;
                else if (authoring.rigidity > 0.4f)
                    constraint.MaxImpulse = rigidity;
                else
                    constraint.MaxImpulse = rigidity * 0.3f;
                // The constraint is a copy, so the change has to be written back here and then
                // stored with SetConstraints.
                constraints[i] = constraint;
                UnityEngine.Debug.Log($"Joint MaxImpulse: {rigidity}");
            }

            jointData.SetConstraints(constraints);

            // Set breaking force thresholds with minimum values
            var breakThreshold = math.lerp(
                authoring.MaxImpulse * 0.1f, // Min break at 10%
                authoring.MaxImpulse * 8.0f, // Max break at 800%
                authoring.rigidity);
            UnityEngine.Debug.Log($"Break Threshold: {breakThreshold}");
            jointData.SetImpulseEventThresholdAllConstraints(breakThreshold);

            // Create the joint entity
            var bodyFrames = GetConstrainedBodyPair(authoring);
            var worldIndex = GetWorldIndexFromBaseJoint(authoring);
            var jointEntity = CreateJointEntity(worldIndex, bodyFrames, jointData);
            // Records both bodies on the joint entity so monitoring systems can tell which pair it
            // links.
            var tag = new JointMonitorTag
            {
                EntityA = bodyFrames.EntityA,
                EntityB = bodyFrames.EntityB
            };
            AddComponent(jointEntity, tag);
        }
    }
}
