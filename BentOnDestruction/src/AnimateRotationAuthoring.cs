/*
 * Bakes an AnimateRotation component from the authoring values. Each Euler angle set in degrees
 * becomes a quaternion, and frequency and phase are copied as they are, on an entity marked
 * Dynamic.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

public class AnimateRotationAuthoring : MonoBehaviour
{
    [Tooltip("Local Euler angles in degrees at the troughs of the wave.")]
    public Vector3 From;
    [Tooltip("Local Euler angles in degrees at the crests of the wave.")]
    public Vector3 To = new Vector3(0f, 90f, 0f);
    [Tooltip("Oscillations per second.")]
    public float Frequency = 1f;
    [Tooltip("Seconds added to the time, to put entities out of step.")]
    public float PhaseShift;

    public class Baker : Baker<AnimateRotationAuthoring>
    {
        public override void Bake(AnimateRotationAuthoring authoring)
        {
            var entity = GetEntity(TransformUsageFlags.Dynamic);
            AddComponent(entity, new AnimateRotation
            {
                From = quaternion.Euler(math.radians((float3)authoring.From)),
                To = quaternion.Euler(math.radians((float3)authoring.To)),
                Frequency = authoring.Frequency,
                PhaseShift = authoring.PhaseShift
            });
        }
    }
}
