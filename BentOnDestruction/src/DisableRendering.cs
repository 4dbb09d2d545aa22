/*
 * ECS component holding one entity reference, in a field named sphereEntity.
 */
using Unity.Entities;

public struct DisableRendering : IComponentData
{
    public Entity sphereEntity;
}
