/*
 * ECS component holding two float3 values, a frequency and a phase shift.
 */
using Unity.Entities;
using Unity.Mathematics;

internal struct AnimateScale : IComponentData
{
    public float3 From;
    public float3 To;
    public float Frequency;
    public float PhaseShift;
}
