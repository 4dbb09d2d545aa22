/*
 * Applies bullet damage to health during the physics step, using the body pairs the broadphase
 * produces. OnCreate builds a query of health entities so OnUpdate can skip scheduling when there
 * are none. Otherwise OnUpdate schedules CollisionEventHealthJob against the simulation singleton,
 * chained on the system's Dependency. The job runs once per overlapping pair, updating
 * BulletDamage and EntityTargetHealth through lookups, and never disables the pair, so contacts
 * are still created for it.
 */
using Unity.Burst;
using Unity.Burst.Intrinsics;
using UnityEngine;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics.Systems;
using Unity.Physics;

[UpdateInGroup(typeof(PhysicsSimulationGroup))]
[UpdateAfter(typeof(PhysicsCreateBodyPairsGroup))]
[UpdateBefore(typeof(PhysicsCreateContactsGroup))]
public partial class EntityTargetHealthSystem : SystemBase
{
    EntityQuery m_ImpulseGroup;

    protected override void OnCreate()
    {
        base.OnCreate();
        // Used only for its count in OnUpdate; the job reaches the components through lookups
        // instead.
        m_ImpulseGroup = GetEntityQuery(ComponentType.ReadOnly<EntityTargetHealth>());
    }

    /// <summary>
    /// Runs between the body pairs and contacts stages, where the body pairs job sees this step's pairs.
    /// </summary>
    protected override void OnUpdate()
    {
        // Don't bother running the job if there's no targets
        if (m_ImpulseGroup.CalculateEntityCount() == 0)
            return;

        var simulationSingleton = SystemAPI.GetSingleton<SimulationSingleton>();
        var physicsWorldSingleton = SystemAPI.GetSingleton<PhysicsWorldSingleton>();
        
        // Schedule the body pairs job that applies bullet damage to targets
        Dependency = new CollisionEventHealthJob
        {
            BulletDamageGroup = GetComponentLookup<BulletDamage>(false),
            TargetHealthGroup = GetComponentLookup<EntityTargetHealth>(false)
        }.Schedule(simulationSingleton, ref physicsWorldSingleton.PhysicsWorld,Dependency);
    }
    
   /// <summary>
   /// The lookups are writable because each hit updates both the target's health and the bullet's
   /// damage; OnUpdate chains the job on Dependency so later stages wait for these writes.
   /// </summary>
   [BurstCompile]
    struct CollisionEventHealthJob : IBodyPairsJob
    {
        public ComponentLookup<BulletDamage> BulletDamageGroup;
        public ComponentLookup<EntityTargetHealth> TargetHealthGroup;

        public void Execute(ref ModifiableBodyPair pair)
        {
            Entity CollisionEntityA = pair.EntityA;
            Entity CollisionEntityB = pair.EntityB;
            
            // All four lookups are checked for every pair. If both entities are bullets and
            // targets at once, the first branch wins and only B is damaged.
            bool IsBulletA = BulletDamageGroup.HasComponent(CollisionEntityA);
            bool IsBulletB = BulletDamageGroup.HasComponent(CollisionEntityB);
            bool IsTargetA = TargetHealthGroup.HasComponent((CollisionEntityA));
            bool IsTargetB = TargetHealthGroup.HasComponent((CollisionEntityB));

            if (IsBulletA & IsTargetB)
            {
                BulletDamage bulletDamage = BulletDamageGroup[CollisionEntityA];
                EntityTargetHealth targetHealth = TargetHealthGroup[CollisionEntityB];
                
                // Example: Health 3 and Damage 1 give 2 with isDead false; a later hit at 1 gives
                // 0 with isDead true. Once Damage is 0, repeat pairs leave Health unchanged and
                // only recompute the same isDead.
                targetHealth.Health -= bulletDamage.Damage;
                targetHealth.isDead = targetHealth.Health <= 0;
                
                TargetHealthGroup[CollisionEntityB] = targetHealth;
                // The pair recurs each step the bullet stays in the target: its damage is spent on the
                // first.
                bulletDamage.Damage = 0;
                BulletDamageGroup[CollisionEntityA] = bulletDamage;
                
                Debug.Log($"Entity A is Bullet, {targetHealth.Health}");

            }
            else if (IsBulletB & IsTargetA)
            {
                BulletDamage bulletDamage = BulletDamageGroup[CollisionEntityB];
                EntityTargetHealth targetHealth = TargetHealthGroup[CollisionEntityA];
                
                targetHealth.Health -= bulletDamage.Damage;
                targetHealth.isDead = targetHealth.Health <= 0;

                TargetHealthGroup[CollisionEntityA] = targetHealth;
                // Same spend-once reset as the first branch, with the roles swapped.
                bulletDamage.Damage = 0;
                BulletDamageGroup[CollisionEntityB] = bulletDamage;
                Debug.Log($"Entity B is Bullet, {targetHealth.Health}");

            }
        }
    }    
}
