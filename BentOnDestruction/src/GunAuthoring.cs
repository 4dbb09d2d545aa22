/*
 * Bakes a gun entity: the bullet prefab becomes an entity reference, speed and cooldown are
 * copied, and MainGunTag marks it.
 */
using UnityEngine;
using Unity.Entities;

public class GunAuthoring : MonoBehaviour
{
    public GameObject BulletPrefab;
    public float BulletSpeed = 50f;
    /// <summary>
    /// With 0.25, the gun fires at most four shots a second.
    /// </summary>
    public float FireRate = 0.25f;

    public class Baker : Baker<GunAuthoring>
    {
        public override void Bake(GunAuthoring authoring)
        {
            var entity = GetEntity(TransformUsageFlags.Dynamic);
            AddComponent(entity, new Gun
            {
                BulletPrefab = GetEntity(authoring.BulletPrefab, TransformUsageFlags.Dynamic),
                BulletSpeed = authoring.BulletSpeed,
                FireRate = authoring.FireRate,
                // One cooldown in the past, so the first shot is not held back.
                LastFireTime = -authoring.FireRate,
                ShotCounter = 0
            });
            AddComponent<MainGunTag>(entity);
        }
    }
}
