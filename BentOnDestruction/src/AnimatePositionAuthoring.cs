/*
 * Bakes the authoring values unchanged into an AnimatePosition component on this object's entity,
 * marked Dynamic so its transform can change at run time.
 */
using UnityEngine;
using Unity.Entities;

public class AnimatePositionAuthoring : MonoBehaviour
{
    [Tooltip("Local position at the troughs of the wave.")]
    public Vector3 From;
    [Tooltip("Local position at the crests of the wave.")]
    public Vector3 To = Vector3.up;
    [Tooltip("Oscillations per second.")]
    public float Frequency = 1f;
    [Tooltip("Seconds added to the time, to put entities out of step.")]
    public float PhaseShift;

    public class Baker : Baker<AnimatePositionAuthoring>
    {
        public override void Bake(AnimatePositionAuthoring authoring)
        {
            var entity = GetEntity(TransformUsageFlags.Dynamic);
            AddComponent(entity, new AnimatePosition
            {
                From = authoring.From,
                To = authoring.To,
                Frequency = authoring.Frequency,
                PhaseShift = authoring.PhaseShift
            });
        }
    }
}
