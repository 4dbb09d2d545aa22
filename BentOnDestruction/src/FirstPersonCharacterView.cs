/*
 * Links a view entity to the character whose pitch it copies.
 */
using Unity.Entities;

public struct FirstPersonCharacterView : IComponentData
{
    public Entity CharacterEntity;
}
