/*
 * Applies enemy bullet damage from physics collision events and respawns the player once its
 * health runs out. The job follows the same pattern as the player-bullet job but reads
 * EnemyBulletDamage, so it damages any entity with a HealthComponent, not only the player. After
 * waiting for the job, the main thread checks the single PlayerTag entity. If that entity is dead,
 * its health is restored to full and it is moved to a fixed position, and then the queued bullet
 * destructions are played back.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;

[UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
[UpdateBefore(typeof(ExportPhysicsWorld))]
public partial class EnemyBulletCollisionSystem : SystemBase
{
    protected override void OnCreate()
    {
        // Updates only while a PlayerTag entity exists; GetSingletonEntity below also requires
        // exactly one such entity.
        RequireForUpdate<PlayerTag>();
    }

    protected override void OnUpdate()
    {
        var physicsWorldSingleton = SystemAPI.GetSingleton<SimulationSingleton>();

        var ecb = new EntityCommandBuffer(Unity.Collections.Allocator.TempJob);

        var job = new EnemyBulletPlayerCollisionJob
        {
            HealthComponentLookup = SystemAPI.GetComponentLookup<HealthComponent>(false),
            EnemyBulletDamageLookup = SystemAPI.GetComponentLookup<EnemyBulletDamage>(true),
            ecb = ecb
        };

        Dependency = job.Schedule(physicsWorldSingleton, Dependency);
        // Completed before player health is read, so damage from this step counts toward the death
        // check.
        Dependency.Complete();


        var playerEntity = SystemAPI.GetSingletonEntity<PlayerTag>();
        var playerHealth = SystemAPI.GetComponent<HealthComponent>(playerEntity);
        if (playerHealth.isDead)
        {
            // The reset is written directly through SystemAPI rather than the command buffer, so
            // the player is alive again before playback.
            playerHealth.Health = 100f;
            playerHealth.isDead = false;
            SystemAPI.SetComponent(playerEntity, playerHealth);
            var playerTransform = SystemAPI.GetComponent<LocalTransform>(playerEntity);
            playerTransform.Position = new float3(16.31f, 1.36f, -11.58f);
            SystemAPI.SetComponent(playerEntity, playerTransform);
        }

        ecb.Playback(World.DefaultGameObjectInjectionWorld.EntityManager);
        ecb.Dispose();

    }
}

[BurstCompile]
struct EnemyBulletPlayerCollisionJob : ICollisionEventsJob
{
    public ComponentLookup<HealthComponent> HealthComponentLookup;
    [ReadOnly]
    public ComponentLookup<EnemyBulletDamage> EnemyBulletDamageLookup;
    public EntityCommandBuffer ecb;

    public void Execute(CollisionEvent collisionEvent)
    {
        Entity entityA = collisionEvent.EntityA;
        Entity entityB = collisionEvent.EntityB;

        bool entityAHasHealth = HealthComponentLookup.HasComponent(entityA);
        bool entityBHasHealth = HealthComponentLookup.HasComponent(entityB);

        bool isEntityABullet = EnemyBulletDamageLookup.HasComponent(entityA);
        bool isEntityBBullet = EnemyBulletDamageLookup.HasComponent(entityB);

        // One side must have health and the other must carry EnemyBulletDamage; if both orderings
        // match, the A-side branch takes precedence.
        if (entityAHasHealth && isEntityBBullet)
        {
            ApplyDamage(entityA, EnemyBulletDamageLookup[entityB].Damage);

            ecb.DestroyEntity(entityB);
        }
        else if (entityBHasHealth && isEntityABullet)
        {
            ApplyDamage(entityB, EnemyBulletDamageLookup[entityA].Damage);

            ecb.DestroyEntity(entityA);
        }
    }

    void ApplyDamage(Entity entity, float damage)
    {
        var healthComponent = HealthComponentLookup[entity];
        // E.g. 100 health minus 25 damage leaves 75; reaching 0 or below marks the entity dead,
        // which the respawn check reads.
        healthComponent.Health -= damage;
        if (healthComponent.Health <= 0)
        {
            healthComponent.isDead = true;
        }
        HealthComponentLookup[entity] = healthComponent;
    }
}
