/*
 * Editor tools, run from the component's context menu, that walk this object's Transform hierarchy
 * depth-first and edit it in place. One pass appends a suffix to each object's name for each hinge
 * or DOF joint component it carries. The other pass writes the serialized maxImpulse vector into
 * every BaseJoint in the hierarchy. Both passes start at this object's own transform, so the root
 * is included.
 */
using System;
using System.Text;
using BentOnDestruction.Scripts.DataStructures;
using Unity.Collections;
using Unity.Entities;
using Unity.Entities.Hybrid.Baking;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Authoring;
using Unity.Transforms;
using UnityEngine;
using Random = UnityEngine.Random;

public class OccurrenceUpdater : MonoBehaviour
{
    [SerializeField]
    private GroupType activeEditingGroup;
    [SerializeField]
    private int physicsSolverIterations = 24;
    [SerializeField, Range(0f, 1f)]
    private float rigidity = 0.421f;
    [SerializeField, Range(0f, 1f)] 
    private float friction = 0.972f;
    [SerializeField] 
    private bool autoCalculateMassByVolume = true;
    [SerializeField]
    private float genericKgMass = 0.1f;
    [SerializeField]
    private float unitMassKgPerMeterCubed = 0.9f;
    [SerializeField]
    private float nodesKgMass = 0.1f;
    /// <summary>
    /// Per-axis limit that UpdateMaxImpulses writes to every BaseJoint in the hierarchy.
    /// </summary>
    [SerializeField]
    private Vector3 maxImpulse = new Vector3(6.7f, 6.7f, 6.7f);
    [SerializeField]
    private float linearDamping = 0.03f;
    [SerializeField]
    private float angularDamping = 0.03f;
    [SerializeField]
    private float minAngle = -0.01f;
    [SerializeField]
    private float maxAngle = 0.01f;

    [ContextMenu("Update Names")]
    public void UpdateNames()
    {
        UpdateNames(transform);
    }

    /// <summary>
    /// Renames the node before recursing into its children, so the whole subtree including this
    /// root is covered.
    /// </summary>
    private void UpdateNames(Transform root)
    {
        UpdateName(root);
        var count =  root.childCount;
        for (var i = 0; i < count; i++)
        {
            var child = root.GetChild(i);
            UpdateNames(child);
        }
    }
    
    private void UpdateName(Transform root)
    {
        // The checks test the original name, so an object with both joint types named "Arm"
        // becomes "Arm_Hinge_DOF".
        var name = root.name;
        var stringBuilder = new StringBuilder(root.name);
        const string LimitedHingeJointKey = "_Hinge";
        // The Contains check makes repeated runs leave names unchanged, but it matches anywhere in
        // the name, not only at the end.
        if (root.GetComponent<LimitedHingeJoint>() != null && !name.Contains(LimitedHingeJointKey))
        {
            stringBuilder.Append(LimitedHingeJointKey);
        }
        const string LimitDofJointKey = "_DOF";
        if (root.GetComponent<LimitDOFJoint>() != null && !name.Contains(LimitDofJointKey))
        {
            stringBuilder.Append(LimitDofJointKey);
        }
        root.name = stringBuilder.ToString();
    }

    [ContextMenu("Update Max Impulses")]
    public void UpdateMaxImpulses()
    {
        UpdateMaxImpulses(transform);
    }

    private void UpdateMaxImpulses(Transform root)
    {
        // Returns every BaseJoint on the object, so an object with several joints has each one set
        // to the same vector.
        var baseJoints = root.GetComponents<BaseJoint>();
        foreach (var baseJoint in baseJoints)
        {
            baseJoint.MaxImpulse = maxImpulse;
        }
        
        var count =  root.childCount;
        for (var i = 0; i < count; i++)
        {
            var child = root.GetChild(i);
            UpdateMaxImpulses(child);
        }
    }
}
