/*
 * Bakes a scene object into an entity whose EntityTargetHealth holds its health, bullet prefab
 * entity, shot strength and firing-interval bounds, and attaches its Animator through a managed
 * AnimatorProxy component.
 */
using Unity.Entities;
using UnityEngine;

public class EntityTargetHealthAuthoring : MonoBehaviour
{
    [Header("Health")]
    public int Health = 4;

    [Header("Bullet")]
    public GameObject Bullet;

    public float Strength;

    public float RateMin;
    public float RateMax;

    public Animator animator;
}

public class EntityTargetHealthBaker : Baker<EntityTargetHealthAuthoring>
{
    public override void Bake(EntityTargetHealthAuthoring authoring)
    {
        var entity = GetEntity(TransformUsageFlags.Dynamic);
        // The first interval is RateMax; the random seed adds one so entity index 0 still gives
        // the nonzero seed Unity.Mathematics.Random needs.
        AddComponent(entity, new EntityTargetHealth
        {
            Health = authoring.Health,
            Bullet = GetEntity(authoring.Bullet, TransformUsageFlags.Dynamic),
            Strength = authoring.Strength,
            Rate = authoring.RateMax,
            RateMin = authoring.RateMin,
            RateMax = authoring.RateMax,
            WasFiring = 0,
            IsFiring = 0,
            RandomValue = new Unity.Mathematics.Random((uint)entity.Index + 1)
        });

        AddComponentObject(entity, new AnimatorProxy()
        {
            Value = authoring.animator
        });
    }
}
