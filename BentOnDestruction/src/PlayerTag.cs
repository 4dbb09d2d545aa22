/*
 * Marks the player's character entity, as CharacterControllerAuthoring bakes it.
 */
using Unity.Entities;

public struct PlayerTag : IComponentData
{
}
