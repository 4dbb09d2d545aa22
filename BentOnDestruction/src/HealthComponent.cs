/*
 * Hit points and a death flag; the player is baked with 100.
 */
using Unity.Entities;

public struct HealthComponent : IComponentData
{
    public float Health;
    public bool isDead;
}
