/*
 * Serializable ECS component of character movement settings: gravity, speeds, slope limit,
 * iteration count, mass, skin width, contact tolerance, a hit counter and three byte-typed flags.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;

[Serializable]
public struct CharacterControllerComponentData : IComponentData
{
    public int HitCounter;
    public float3 Gravity;
    public float MovementSpeed;
    public float MaxMovementSpeed;
    public float RotationSpeed;
    public float JumpUpwardsSpeed;
    public float MaxSlope;
    public int MaxIterations;
    public float CharacterMass;
    public float SkinWidth;
    public float ContactTolerance;
    public byte AffectsPhysicsBodies;
    public byte RaiseCollisionEvents;
    public byte RaiseTriggerEvents;
}
