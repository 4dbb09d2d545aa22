/*
 * ECS component holding health, a dead flag, a bullet entity, firing rate and duration values, two
 * firing-state integers and its own random generator state.
 */
using Unity.Entities;

public struct EntityTargetHealth : IComponentData
{
    public int Health;
    public bool isDead;
    public Entity Bullet;
    public float Strength;
    public float Rate;
    public float RateMin;
    public float RateMax;
    public float Duration;
    public int WasFiring;
    public int IsFiring;
    public Unity.Mathematics.Random RandomValue;
}
