/*
 * Inspector setup for an enemy "meanie". Its baker turns the settings into one dynamic entity
 * carrying firing parameters, health, a managed link to a GameObject prefab, and a MeanieTag that
 * marks it.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Transforms;


public class MeanieAuthoringController : MonoBehaviour
{   
        
        [Header("Meanie Prefab")]
        public GameObject meaniePrefab;
        
        public GameObject enemyBulletPrefab;

        [Header("Meanie Health")]
        public int meanieHealth = 100;
        public bool syncTransform = true;
        
        public float fireRate = 0.2f;
        public float bulletSpeed = 100f; // Speed of the bullets
        public float bulletDamage = 1f; // Damage dealt by each bullet
        
        public class MeanieBaker : Baker<MeanieAuthoringController>
        {
            public override void Bake(MeanieAuthoringController authoring)
            {
                Debug.Log("MEANIE BAKER CALLED");
                
                Entity entity = GetEntity(TransformUsageFlags.Dynamic);
                // The enemy bullet GameObject prefab is turned into an entity here, so
                // EnemyComponent can reference it as an Entity. Firing values come straight from
                // the inspector.
                AddComponent(entity, new EnemyComponent
                {
                    Damage = authoring.bulletDamage,
                    BulletPrefab = GetEntity(authoring.enemyBulletPrefab, TransformUsageFlags.Dynamic),
                    BulletSpeed = authoring.bulletSpeed,
                    FireRate = authoring.fireRate,
                });
                
                // The entity starts alive with the health set in the inspector.
                AddComponent(entity, new HealthComponent
                {
                    Health = authoring.meanieHealth,
                    isDead = false
                });
                
                
                // This is added as a managed component object because it holds a GameObject
                // reference, which unmanaged components cannot store.
                AddComponentObject(entity, new GameobjectPrefabComponent
                {
                    prefab = authoring.meaniePrefab,
                    syncTransform = authoring.syncTransform
                });
                
                // This marks the entity as a meanie so queries can find it.
                AddComponent<MeanieTag>(entity);
                Debug.Log("ALL MEANIE COMPOENENTS ADDED");
            }
        }
}
