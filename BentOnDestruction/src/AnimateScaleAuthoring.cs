/*
 * Bakes the per-axis scale range, frequency and phase into an AnimateScale component, on an entity
 * that gets both a dynamic transform and non-uniform scale.
 */
using UnityEngine;
using Unity.Entities;

public class AnimateScaleAuthoring : MonoBehaviour
{
    [Tooltip("Per-axis scale at the troughs of the wave.")]
    public Vector3 From = Vector3.one;
    [Tooltip("Per-axis scale at the crests of the wave.")]
    public Vector3 To = new Vector3(2f, 2f, 2f);
    [Tooltip("Oscillations per second.")]
    public float Frequency = 1f;
    [Tooltip("Seconds added to the time, to put entities out of step.")]
    public float PhaseShift;

    public class Baker : Baker<AnimateScaleAuthoring>
    {
        public override void Bake(AnimateScaleAuthoring authoring)
        {
            // NonUniformScale gives the entity the PostTransformMatrix that AnimateScaleSystem writes.
            var entity = GetEntity(TransformUsageFlags.Dynamic | TransformUsageFlags.NonUniformScale);
            AddComponent(entity, new AnimateScale
            {
                From = authoring.From,
                To = authoring.To,
                Frequency = authoring.Frequency,
                PhaseShift = authoring.PhaseShift
            });
        }
    }
}
