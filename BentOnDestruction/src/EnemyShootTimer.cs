/*
 * ECS component wrapping a single float timer value.
 */
using Unity.Entities;

public struct EnemyShootTimer : IComponentData
{
    public float Value;
}
