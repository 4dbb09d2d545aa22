/*
 * Links a player entity to the character its inputs drive.
 */
using Unity.Entities;

public struct FirstPersonPlayer : IComponentData
{
    public Entity ControlledCharacter;
}
