using BentOnDestruction.Scripts.Physics;
using Unity.Physics.Authoring;
using UnityEngine;

namespace BentOnDestruction.Scripts.Generator
{
    public partial class NodeParser
    {
        /// <summary>
        /// Adds a CustomLimitedHingeJoint on memberA, connected to memberB's body, with each anchor
        /// taken as given in its own object's local space. isStartNode tells whether the anchor is
        /// at memberA's start node; the joint's perpendicular axis then runs along the member from
        /// its start to its end, and the hinge axis lies across it.
        /// </summary>
        private void AddCustomLimitedHingeJoint(GameObject memberA, GameObject memberB, Vector3 anchorA, Vector3 anchorB, bool isStartNode)
        {
            Transform a = memberA.transform;
            Transform b = memberB.transform;

            // The member's origin sits between its ends: a start anchor lies behind it, an end
            // anchor ahead of it.
            Vector3 alongLocal = isStartNode ? -anchorA : anchorA;
            if (alongLocal.sqrMagnitude < 1e-8f)
                alongLocal = Vector3.right;

            Vector3 along = a.TransformDirection(alongLocal).normalized;
            Vector3 hinge = Vector3.Cross(along, Vector3.up);
            // A vertical member has no horizontal cross with up; use the world forward instead.
            if (hinge.sqrMagnitude < 1e-8f)
                hinge = Vector3.Cross(along, Vector3.forward);
            hinge.Normalize();

            var joint = memberA.AddComponent<CustomLimitedHingeJoint>();
            joint.ConnectedBody = memberB.GetComponent<PhysicsBodyAuthoring>();
            // The anchors are set here, so baking must not recompute the connected side.
            joint.AutoSetConnected = false;
            joint.PositionLocal = anchorA;
            joint.PositionInConnectedEntity = anchorB;
            joint.HingeAxisLocal = a.InverseTransformDirection(hinge);
            joint.PerpendicularAxisLocal = a.InverseTransformDirection(along);
            joint.HingeAxisInConnectedEntity = b.InverseTransformDirection(hinge);
            joint.PerpendicularAxisInConnectedEntity = b.InverseTransformDirection(along);
            joint.Initialize();
        }
    }
}
