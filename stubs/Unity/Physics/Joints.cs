// Stand-in for Unity Physics joints: PhysicsJoint data, body frames, constraints, joint authoring and JointBaker (stored, not solved).
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace Unity.Physics
{
    /// <summary>
    /// Only LimitedHinge is declared, while Unity Physics has a value for each joint kind, such as
    /// BallAndSocket, Hinge and Fixed.
    /// </summary>
    public enum JointType : byte
    {
        LimitedHinge
    }

    public enum ConstraintType : byte { Linear, Angular }

    /// <summary>
    /// Has no spring frequency or spring damping fields, unlike the Constraint of Unity Physics.
    /// </summary>
    public struct Constraint
    {
        public bool3 ConstrainedAxes;
        public ConstraintType Type;
        public float Min;
        public float Max;
        public float3 MaxImpulse;

        public static readonly float3 DefaultMaxImpulse = new float3(float.PositiveInfinity);

        static Constraint Make(ConstraintType type, bool3 axes, float min, float max) => new Constraint
        {
            Type = type, ConstrainedAxes = axes, Min = min, Max = max, MaxImpulse = DefaultMaxImpulse
        };

        public static Constraint BallAndSocket() => Make(ConstraintType.Linear, new bool3(true, true, true), 0f, 0f);
        public static Constraint Hinge(int freeAxis) =>
            Make(ConstraintType.Angular, new bool3(freeAxis != 0, freeAxis != 1, freeAxis != 2), 0f, 0f);
        public static Constraint Twist(int limitedAxis, Math.FloatRange angularRange) =>
            Make(ConstraintType.Angular, new bool3(limitedAxis == 0, limitedAxis == 1, limitedAxis == 2), angularRange.Min, angularRange.Max);
    }

    // Up to three constraints held inline, as the joint stores them.
    public struct ConstraintList
    {
        Constraint m0, m1, m2;
        public int Length { get; private set; }
        public const int Capacity = 3;

        public Constraint this[int i]
        {
            get { Check(i); return i == 0 ? m0 : i == 1 ? m1 : m2; }
            set { Check(i); if (i == 0) m0 = value; else if (i == 1) m1 = value; else m2 = value; }
        }

        void Check(int i) { if (i < 0 || i >= Length) throw new IndexOutOfRangeException($"Constraint index {i} out of range (Length {Length})"); }

        public void Add(in Constraint c)
        {
            if (Length >= Capacity) throw new InvalidOperationException("A joint holds at most 3 constraints.");
            Length++;
            this[Length - 1] = c;
        }
    }

    public struct BodyFrame
    {
        public float3 Axis;
        public float3 PerpendicularAxis;
        public float3 Position;
    }

    public struct PhysicsJoint : IComponentData
    {
        public BodyFrame BodyAFromJoint;
        public BodyFrame BodyBFromJoint;
        public JointType JointType { get; private set; }
        ConstraintList m_Constraints;

        public ConstraintList GetConstraints() => m_Constraints;
        public void SetConstraints(ConstraintList constraints) { m_Constraints = constraints; }

        public void SetImpulseEventThresholdAllConstraints(float3 impulseEventThreshold)
        {
            for (int i = 0; i < m_Constraints.Length; i++)
            {
                var c = m_Constraints[i];
                c.MaxImpulse = impulseEventThreshold;
                m_Constraints[i] = c;
            }
        }

        static PhysicsJoint Make(JointType type, BodyFrame a, BodyFrame b, params Constraint[] constraints)
        {
            var list = new ConstraintList();
            foreach (var c in constraints) list.Add(c);
            return new PhysicsJoint { BodyAFromJoint = a, BodyBFromJoint = b, JointType = type, m_Constraints = list };
        }

        public static PhysicsJoint CreateLimitedHinge(BodyFrame bodyAFromJoint, BodyFrame bodyBFromJoint, Math.FloatRange angularRange) =>
            Make(JointType.LimitedHinge, bodyAFromJoint, bodyBFromJoint, Constraint.Twist(0, angularRange.Sorted()), Constraint.Hinge(0), Constraint.BallAndSocket());
    }

    public struct PhysicsConstrainedBodyPair : IComponentData
    {
        public Entity EntityA;
        public Entity EntityB;
        public int EnableCollision;

        public PhysicsConstrainedBodyPair(Entity entityA, Entity entityB, bool enableCollision)
        {
            EntityA = entityA; EntityB = entityB; EnableCollision = enableCollision ? 1 : 0;
        }
    }

}

namespace Unity.Physics.Authoring
{
    public abstract class BaseBodyPairConnector : MonoBehaviour
    {
        public PhysicsBodyAuthoring ConnectedBody;

        public RigidTransform worldFromA => Rigid(transform);
        public RigidTransform worldFromB => ConnectedBody == null ? RigidTransform.identity : Rigid(ConnectedBody.transform);

        static RigidTransform Rigid(Transform t) => new RigidTransform((quaternion)t.rotation, (float3)t.position);
    }

    public abstract class BaseJoint : BaseBodyPairConnector
    {
        public bool EnableCollision;
        public float3 MaxImpulse = float.PositiveInfinity;
    }

    public class BallAndSocketJoint : BaseJoint
    {
        public bool AutoSetConnected = true;
        public float3 PositionLocal;
        public float3 PositionInConnectedEntity;

        // With AutoSetConnected, the connected anchor is the local anchor seen from the connected body.
        public virtual void UpdateAuto()
        {
            if (!AutoSetConnected) return;
            RigidTransform bFromA = math.mul(math.inverse(worldFromB), worldFromA);
            PositionInConnectedEntity = math.transform(bFromA, PositionLocal);
        }
    }

    public class FreeHingeJoint : BallAndSocketJoint
    {
        public float3 HingeAxisLocal;
        public float3 HingeAxisInConnectedEntity;

        public override void UpdateAuto()
        {
            base.UpdateAuto();
            if (!AutoSetConnected) return;
            RigidTransform bFromA = math.mul(math.inverse(worldFromB), worldFromA);
            HingeAxisInConnectedEntity = math.mul(bFromA.rot, HingeAxisLocal);
        }
    }

    public class LimitedHingeJoint : FreeHingeJoint
    {
        public float3 PerpendicularAxisLocal;
        public float3 PerpendicularAxisInConnectedEntity;
        public float MinAngle;
        public float MaxAngle;

        public override void UpdateAuto()
        {
            base.UpdateAuto();
            if (!AutoSetConnected) return;
            RigidTransform bFromA = math.mul(math.inverse(worldFromB), worldFromA);
            PerpendicularAxisInConnectedEntity = math.mul(bFromA.rot, PerpendicularAxisLocal);
        }
    }

    /// <summary>
    /// Has no members in this stub, unlike Unity Physics, where it carries the locked linear and
    /// angular axes.
    /// </summary>
    public class LimitDOFJoint : BaseJoint { }

    public abstract class JointBaker<T> : Baker<T> where T : BaseJoint
    {
        protected PhysicsConstrainedBodyPair GetConstrainedBodyPair(BaseJoint authoring) =>
            new PhysicsConstrainedBodyPair(
                GetEntity(authoring.gameObject, TransformUsageFlags.Dynamic),
                authoring.ConnectedBody == null ? Entity.Null : GetEntity(authoring.ConnectedBody.gameObject, TransformUsageFlags.Dynamic),
                authoring.EnableCollision);

        protected uint GetWorldIndex(Component c)
        {
            var body = c == null ? null : c.GetComponent<PhysicsBodyAuthoring>();
            return body != null ? body.WorldIndex : 0u;
        }

        protected uint GetWorldIndexFromBaseJoint(BaseJoint authoring)
        {
            uint a = GetWorldIndex(authoring);
            uint b = authoring.ConnectedBody == null ? a : GetWorldIndex(authoring.ConnectedBody);
            if (a != b) UnityEngine.Debug.LogError($"Joint {authoring.name} connects bodies in different physics worlds; world index {a} is used.");
            return a;
        }

        protected Entity CreateJointEntity(uint worldIndex, PhysicsConstrainedBodyPair constrainedBodyPair, PhysicsJoint joint)
        {
            var entity = CreateAdditionalEntity(TransformUsageFlags.Dynamic);
            AddSharedComponent(entity, new PhysicsWorldIndex(worldIndex));
            AddComponent(entity, constrainedBodyPair);
            AddComponent(entity, joint);
            return entity;
        }
    }

    public class LimitedHingeJointBaker : JointBaker<LimitedHingeJoint>
    {
        public override void Bake(LimitedHingeJoint authoring)
        {
            if (authoring.GetType() != typeof(LimitedHingeJoint)) return; // derived joints bring their own baker
            authoring.UpdateAuto();
            var joint = PhysicsJoint.CreateLimitedHinge(
                new BodyFrame { Axis = math.normalizesafe(authoring.HingeAxisLocal), PerpendicularAxis = math.normalizesafe(authoring.PerpendicularAxisLocal), Position = authoring.PositionLocal },
                new BodyFrame { Axis = math.normalizesafe(authoring.HingeAxisInConnectedEntity), PerpendicularAxis = math.normalizesafe(authoring.PerpendicularAxisInConnectedEntity), Position = authoring.PositionInConnectedEntity },
                math.radians(new float2(authoring.MinAngle, authoring.MaxAngle)));
            joint.SetImpulseEventThresholdAllConstraints(authoring.MaxImpulse);
            CreateJointEntity(GetWorldIndexFromBaseJoint(authoring), GetConstrainedBodyPair(authoring), joint);
        }
    }
}
