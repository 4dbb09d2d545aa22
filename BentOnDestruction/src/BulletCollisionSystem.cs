/*
 * Applies bullet damage from physics collision events to entities with health, and drives the
 * health slider and death animation of MeanieTag entities. Each fixed step, a collision job writes
 * health through a lookup and queues bullet destruction in a command buffer. The system waits for
 * the job, then walks those entities on the main thread and queues health removal for dead ones. A
 * single playback at the end applies every queued change.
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
public partial class BulletCollisionSystem : SystemBase
{
    protected override void OnCreate()
    {
        RequireForUpdate<SimulationSingleton>();
    }

    protected override void OnUpdate()
    {
        var physicsWorldSingleton = SystemAPI.GetSingleton<SimulationSingleton>();

        // The buffer is shared by the job and the main-thread loop, so it is played back and
        // disposed within this same update.
        var ecb = new EntityCommandBuffer(Unity.Collections.Allocator.TempJob);

        var job = new BulletEnemyCollisionJob
        {
            BulletDamageLookup = SystemAPI.GetComponentLookup<BulletDamage>(true),
            HealthComponentLookup = SystemAPI.GetComponentLookup<HealthComponent>(false),
            ecb = ecb
        };

        Dependency = job.Schedule(physicsWorldSingleton, Dependency);
        // Completing here makes the health values written by the job visible to the query below.
        Dependency.Complete();

        foreach (var (health, meanieEntity) in SystemAPI.Query<HealthComponent>().WithEntityAccess().WithAll<MeanieTag>())
        {
            var entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            if (entityManager.HasComponent<AnimatorControllerLink>(meanieEntity))
            {
                // Scales health for the slider, e.g. a health of 75 gives 0.75.
                entityManager.GetComponentObject<AnimatorControllerLink>(meanieEntity).slider.value = health.Health / 100;

                if (health.isDead)
                {
                    var animator = entityManager.GetComponentObject<AnimatorControllerLink>(meanieEntity).Value;
                    animator.SetTrigger("Die");
                    // Removal is deferred so the query is not changed while it is being iterated.
                    // Once removed, the entity no longer matches this query and the job ignores
                    // it, so Die is triggered only once.
                    ecb.RemoveComponent<HealthComponent>(meanieEntity);
                }
            }
        }

        ecb.Playback(World.DefaultGameObjectInjectionWorld.EntityManager);
        ecb.Dispose();

    }
}

[BurstCompile]
struct BulletEnemyCollisionJob : ICollisionEventsJob
{
    [ReadOnly]
    public ComponentLookup<BulletDamage> BulletDamageLookup;
    public ComponentLookup<HealthComponent> HealthComponentLookup;
    public EntityCommandBuffer ecb;

    public void Execute(CollisionEvent collisionEvent)
    {
        Entity entityA = collisionEvent.EntityA;
        Entity entityB = collisionEvent.EntityB;

        bool entityAHasHealth = HealthComponentLookup.HasComponent(entityA);
        bool entityBHasHealth = HealthComponentLookup.HasComponent(entityB);

        bool isEntityABullet = BulletDamageLookup.HasComponent(entityA);
        bool isEntityBBullet = BulletDamageLookup.HasComponent(entityB);

        // Only a pair with health on one side and a bullet on the other counts; if both orderings
        // match, the A-side branch wins. A bullet hitting something without health is left in
        // place.
        if (entityAHasHealth && isEntityBBullet)
        {
            ApplyDamage(entityA, BulletDamageLookup[entityB].Damage);

            ecb.DestroyEntity(entityB);
        }
        else if (entityBHasHealth && isEntityABullet)
        {
            ApplyDamage(entityB, BulletDamageLookup[entityA].Damage);

            ecb.DestroyEntity(entityA);
        }
    }

    void ApplyDamage(Entity entity, float damage)
    {
        var healthComponent = HealthComponentLookup[entity];
        healthComponent.Health -= damage;
        // isDead is only ever set here, never cleared; e.g. 10 health minus 30 damage leaves -20
        // and marks the entity dead.
        if(healthComponent.Health <= 0)
        {
            healthComponent.isDead = true;
        }
        HealthComponentLookup[entity] = healthComponent;
    }
}
