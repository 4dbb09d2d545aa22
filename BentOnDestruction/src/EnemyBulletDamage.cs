/*
 * ECS component with the same four fields as BulletDamage: damage, radius, mass, speed multiplier.
 */
using Unity.Entities;

public struct EnemyBulletDamage : IComponentData
{
    public int Damage;
    public float Radius;
    public float Mass;
    public float SpeedMultiplier;
}
