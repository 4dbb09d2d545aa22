/*
 * ECS component holding a bullet prefab entity, bullet speed, fire rate and float damage.
 */
using Unity.Entities;

public struct EnemyComponent : IComponentData
{
    public Entity BulletPrefab;
    public float BulletSpeed;
    public float FireRate;
    public float Damage;
}
