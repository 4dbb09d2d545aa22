/*
 * Bakes a BulletAuthoring into a dynamic entity that holds its bullet prefab entity and its damage
 * settings.
 */
using Unity.Entities;
using UnityEngine;

public class BulletBaker : Baker<BulletAuthoring>
{
    public override void Bake(BulletAuthoring authoring)
    {
        Entity bulletEntity = GetEntity(TransformUsageFlags.Dynamic);
        Entity prefabEntity = GetEntity(authoring.BulletPrefab, TransformUsageFlags.Dynamic);

        // If no prefab entity comes back, the error is logged and the bake stops. The entity then
        // gets neither component.
        if (prefabEntity == Entity.Null)
        {
            Debug.LogError("Failed to convert prefab to entity. Ensure the prefab is correctly set.");
            return;
        }

        AddComponent(bulletEntity, new EntityPrefabComponent
        {
            Value = prefabEntity
        });

        // The speed multiplier starts at 1, whatever the authoring says.
        AddComponent(bulletEntity, new BulletDamage
        {
            Damage = authoring.Damage,
            Radius = authoring.Radius,
            Mass = authoring.Mass,
            SpeedMultiplier = 1
        });
    }
}
