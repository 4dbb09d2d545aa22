/*
 * ECS component wrapping a single Entity value.
 */
using Unity.Entities;

public struct EntityPrefabComponent : IComponentData
{
    public Entity Value;
}
