/*
 * Authoring component and baker that turn a scene object into an entity carrying
 * MeanieBulletDamage.
 */
using UnityEngine;
using Unity.Entities;

public class MeanieBulletAuthoring : MonoBehaviour
{
    public int Damage = 1;
}

public class MeanieBulletBaker : Baker<MeanieBulletAuthoring>
{
    public override void Bake(MeanieBulletAuthoring authoring)
    {
        // Dynamic usage gives the entity a transform it can move at runtime.
        var entity = GetEntity(TransformUsageFlags.Dynamic);
        AddComponent( entity,  new MeanieBulletDamage
        {
            Damage = authoring.Damage,
            didHitPlayer = false
        });
    }
}
