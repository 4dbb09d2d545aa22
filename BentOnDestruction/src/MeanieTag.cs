/*
 * Field-less marker; entities are picked out by having it.
 */
using Unity.Entities;

public struct MeanieTag : IComponentData
{
}
