/*
 * Float4 colour component that TemporaryBakingType limits to baking, so it is stripped from the
 * runtime world.
 */
using Unity.Entities;
using Unity.Mathematics;

[TemporaryBakingType]
internal struct DeformationSampleColor : IComponentData
{
    public float4 Value;
}
