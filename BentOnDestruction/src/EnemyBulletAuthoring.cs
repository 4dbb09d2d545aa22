/*
 * Holds an enemy bullet's damage, radius and mass. The nested baker copies them into an
 * EnemyBulletDamage component on a dynamic entity.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Transforms;


    public class EnemyBulletAuthoring : MonoBehaviour
    {
        public int Damage = 1;
        public float Radius = 0.5f;
        public float Mass = 1f;

        public class EnemyBulletBaker : Baker<EnemyBulletAuthoring>
        {
            public override void Bake(EnemyBulletAuthoring authoring)
            {
                Entity entity = GetEntity(TransformUsageFlags.Dynamic);
                // SpeedMultiplier is fixed at 1 here, so it does not come from the inspector.
                AddComponent(entity, new EnemyBulletDamage
                {
                    Damage = authoring.Damage,
                    Radius = authoring.Radius,
                    Mass = authoring.Mass,
                    SpeedMultiplier = 1f,
                });
            }
        }
    }
