/*
 * Counts bullet hits on the player by inspecting broadphase body pairs during the physics
 * simulation. The job runs after body pairs exist and before contacts are built. Each bullet is
 * flagged on its first hit, so it can raise the player's HitCounter only once;
 * DisplayShotCounterUI later reads that counter on the main thread. The job is scheduled only
 * while some entity has CharacterControllerComponentData.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Physics;
using Unity.Physics.Systems;
using UnityEngine;

[UpdateInGroup(typeof(PhysicsSimulationGroup))]
[UpdateAfter(typeof(PhysicsCreateBodyPairsGroup))]
[UpdateBefore(typeof(PhysicsCreateContactsGroup))]
public partial class PlayerHealthSystem : SystemBase
{
    /// <summary>
    /// Matches every entity that has CharacterControllerComponentData and is used only to test
    /// whether a player exists.
    /// </summary>
    EntityQuery m_ImpulseGroup;

    protected override void OnCreate()
    {
        m_ImpulseGroup = GetEntityQuery(new EntityQueryDesc
        {
            All = new ComponentType[] { typeof(CharacterControllerComponentData) }
        });
    }

    protected override void OnUpdate()
    {
        // With no player entity there is nothing to damage, so the singleton lookups and the job
        // scheduling are skipped.
        if (m_ImpulseGroup.CalculateEntityCount() == 0)
        {
            return;
        }

        PhysicsWorld physicsWorld = SystemAPI.GetSingleton<PhysicsWorldSingleton>().PhysicsWorld;
        SimulationSingleton simulation = SystemAPI.GetSingleton<SimulationSingleton>();

        // Both lookups are writable (read-only false) because the job writes the player and bullet
        // components back. Scheduling with the simulation singleton hooks the job into the
        // body-pair stage.
        Dependency = new CollisionEventHealthJob
        {
            BulletDamageGroup = GetComponentLookup<MeanieBulletDamage>(false),
            PlayerHealthGroup = GetComponentLookup<CharacterControllerComponentData>(false),
        }.Schedule(simulation, ref physicsWorld, Dependency);
    }

    [BurstCompile]
    public struct CollisionEventHealthJob : IBodyPairsJob
    {
        public ComponentLookup<MeanieBulletDamage> BulletDamageGroup;
        public ComponentLookup<CharacterControllerComponentData> PlayerHealthGroup;

        public void Execute(ref ModifiableBodyPair pair)
        {
            Entity entityA = pair.EntityA;
            Entity entityB = pair.EntityB;

            bool isBulletA = BulletDamageGroup.HasComponent(entityA);
            bool isBulletB = BulletDamageGroup.HasComponent(entityB);
            bool isPlayerA = PlayerHealthGroup.HasComponent(entityA);
            bool isPlayerB = PlayerHealthGroup.HasComponent(entityB);

            // Pair order is not fixed, so both arrangements are checked. The early return keeps a
            // pair from counting twice; a flagged bullet has counted already, though its pair recurs
            // each step until MeanieBulletSystem removes it.
            if (isBulletA && isPlayerB && !BulletDamageGroup[entityA].didHitPlayer)
            {
                Debug.Log("We Hit The Player");
                CharacterControllerComponentData player = PlayerHealthGroup[entityB];
                MeanieBulletDamage bullet = BulletDamageGroup[entityA];
                // Added once per bullet.
                player.HitCounter++;
                bullet.didHitPlayer = true;
                // ComponentLookup indexing returns copies of these structs, so the changed values
                // take effect only once they are assigned back.
                PlayerHealthGroup[entityB] = player;
                BulletDamageGroup[entityA] = bullet;
                return;
            }

            // Mirror of the branch above with the bullet and player roles swapped.
            if (isBulletB && isPlayerA && !BulletDamageGroup[entityB].didHitPlayer)
            {
                Debug.Log("We Hit The Player");
                CharacterControllerComponentData player = PlayerHealthGroup[entityA];
                MeanieBulletDamage bullet = BulletDamageGroup[entityB];
                player.HitCounter++;
                bullet.didHitPlayer = true;
                PlayerHealthGroup[entityA] = player;
                BulletDamageGroup[entityB] = bullet;
            }
        }
    }
}
