/*
 * ECS component holding a float range, a frequency and a phase shift.
 */
using Unity.Entities;

internal struct AnimateBlendShape : IComponentData
{
    public float From;
    public float To;
    public float Frequency;
    public float PhaseShift;
}
