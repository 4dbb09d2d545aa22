/*
 * Dynamic buffer element wrapping one float4x4, so an entity can carry a list of matrices.
 */
using Unity.Entities;
using Unity.Mathematics;

internal struct BindPose : IBufferElementData
{
    public float4x4 Value;
}
