/*
 * Moves each entity with an AnimatePosition component back and forth between From and To over
 * time, writing LocalTransform before TransformSystemGroup so the new position counts in the same
 * frame.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using static Unity.Mathematics.math;
using RaycastHit = Unity.Physics.RaycastHit;

[UpdateBefore(typeof(TransformSystemGroup))]
[RequireMatchingQueriesForUpdate]
partial class AnimatePositionSystem : SystemBase
{
    private const float k_Two_Pi = 2.0f * math.PI;

    protected override void OnUpdate()
    {
        var t = (float)SystemAPI.Time.ElapsedTime;

        Entities
            .WithAll<LocalTransform>()
            .ForEach((ref LocalTransform localTransform, in AnimatePosition data) =>
            {
                // Adding 1 to the sine and halving maps it from -1..1 to 0..1, so t + PhaseShift =
                // 0 gives 0.5, the midpoint.
                var lerpFactor = 0.5f * (math.sin(k_Two_Pi * data.Frequency * (t + data.PhaseShift)) + 1.0f);
                localTransform.Position = math.lerp(data.From, data.To, lerpFactor);
            })
            .ScheduleParallel();
    }
}
