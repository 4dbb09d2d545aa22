/*
 * Pulses the scale of each entity with an AnimateScale component between From and To. It writes
 * PostTransformMatrix before TransformSystemGroup so the new scale goes into that frame's world
 * matrix.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using static Unity.Mathematics.math;
using RaycastHit = Unity.Physics.RaycastHit;

[UpdateBefore(typeof(TransformSystemGroup))]
[RequireMatchingQueriesForUpdate]
partial class AnimateScaleSystem : SystemBase
{
    private const float k_Two_Pi = 2.0f * math.PI;

    protected override void OnUpdate()
    {
        var t = (float)SystemAPI.Time.ElapsedTime;

        Entities
            .WithAll<PostTransformMatrix>()
            .ForEach((ref PostTransformMatrix matrix, in AnimateScale data) =>
            {
                // Maps the sine to 0..1. With Frequency 1, t + PhaseShift = 0.25 gives 1, so the
                // scale is fully at To.
                var lerpFactor = 0.5f * (math.sin(k_Two_Pi * data.Frequency * (t + data.PhaseShift)) + 1.0f);
                // The whole matrix is replaced, so any other transform already held in
                // PostTransformMatrix is lost.
                matrix = new PostTransformMatrix
                {
                    Value = float4x4.Scale(math.lerp(data.From, data.To, lerpFactor)),
                };
            })
            .ScheduleParallel();
    }
}
