/*
 * Dynamic buffer element wrapping one Entity, giving an entity a list of entity references.
 */
using Unity.Entities;

internal struct BoneEntity : IBufferElementData
{
    public Entity Value;
}
