/*
 * Swings each entity with an AnimateRotation component between two rotations over time, updating
 * LocalTransform before TransformSystemGroup so the new rotation counts in the same frame.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using static Unity.Mathematics.math;
using RaycastHit = Unity.Physics.RaycastHit;

[UpdateBefore(typeof(TransformSystemGroup))]
[RequireMatchingQueriesForUpdate]
partial class AnimateRotationSystem : SystemBase
{
    private const float k_Two_Pi = 2.0f * math.PI;

    protected override void OnUpdate()
    {
        var t = (float)SystemAPI.Time.ElapsedTime;

        Entities
            .WithAll<LocalTransform>()
            .ForEach((ref LocalTransform localTransform, in AnimateRotation data) =>
            {
                // Maps the sine to 0..1. At Frequency 0.5, t + PhaseShift of 0.5 gives 0.5, which
                // is halfway between From and To.
                var lerpFactor = 0.5f * (math.sin(k_Two_Pi * data.Frequency * (t + data.PhaseShift)) + 1.0f);
                localTransform.Rotation = math.slerp(data.From, data.To, lerpFactor);
            })
            .ScheduleParallel();
    }
}
