/*
 * ECS component holding two quaternions, a frequency and a phase shift.
 */
using Unity.Entities;
using Unity.Mathematics;

internal struct AnimateRotation : IComponentData
{
    public quaternion From;
    public quaternion To;
    public float Frequency;
    public float PhaseShift;
}
