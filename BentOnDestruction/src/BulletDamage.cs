/*
 * ECS component holding an integer damage plus radius, mass and speed-multiplier floats.
 */
using Unity.Entities;

public struct BulletDamage : IComponentData
{
    public int Damage;
    public float Radius;
    public float Mass;
    public float SpeedMultiplier;
}
