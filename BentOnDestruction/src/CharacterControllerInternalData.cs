/*
 * ECS component of per-character runtime state: rotation angle, support state, velocities, an
 * entity, a jump flag and an embedded input struct.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;

public struct CharacterControllerInternalData : IComponentData
{
    public float CurrentRotationAngle;
    public CharacterSupportState SupportedState;
    public float3 UnsupportedVelocity;
    public PhysicsVelocity Velocity;
    public Entity Entity;
    public bool IsJumping;
    public CharacterControllerInput Input;
}
