/*
 * ECS component holding two float3 positions, a frequency and a phase shift.
 */
using Unity.Entities;
using Unity.Mathematics;

internal struct AnimatePosition : IComponentData
{
    public float3 From;
    public float3 To;
    public float Frequency;
    public float PhaseShift;
}
