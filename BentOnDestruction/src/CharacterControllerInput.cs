/*
 * ECS component holding 2D movement and look values plus an integer jump field.
 */
using Unity.Entities;
using Unity.Mathematics;

public struct CharacterControllerInput : IComponentData
{
    public float2 Movement;
    public float2 Looking;
    public int Jumped;
}
