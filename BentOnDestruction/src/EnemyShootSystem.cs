/*
 * Every few seconds, each entity with MeanieTag, LocalToWorld, EnemyComponent and HealthComponent
 * fires a bullet at the player. OnUpdate counts down a shared timer and returns early until it
 * expires. It then copies the query's data into TempJob arrays and runs EnemyShootJob in parallel,
 * which records bullet spawns into a command buffer. The job is completed at once so the buffer
 * can be played back and every allocation disposed within the same update. The timer is then reset
 * from the first enemy's fire rate.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;
using UnityEngine;
using Physics = UnityEngine.Physics;

[BurstCompile]
[UpdateInGroup(typeof(SimulationSystemGroup))]
[UpdateAfter(typeof(MeanieSystem))]
public partial struct EnemyShootSystem : ISystem
{
    /// <summary>
    /// Seconds left until the next volley. It only counts down, and is only reset after a volley
    /// fires, so the first volley comes 3.9 seconds after creation.
    /// </summary>
    private float shootTimer;

    [BurstCompile]
    public void OnCreate(ref SystemState state)
    {
        // The system does not update at all until an entity with PlayerTag exists.
        state.RequireForUpdate<PlayerTag>();
        shootTimer = 3.9f;
    }

    [BurstCompile]
    public void OnUpdate(ref SystemState state)
    {
        float deltaTime = state.WorldUnmanaged.Time.DeltaTime;
        shootTimer -= deltaTime;

        if (shootTimer > 0f)
        {
            return;
        }

        Debug.Log("EnemyShootSystem: OnUpdate called");

        var entityManager = state.EntityManager;
        var playerEntity = SystemAPI.TryGetSingletonEntity<PlayerTag>(out var playerEntityData) ? playerEntityData : Entity.Null;

        if (playerEntity == Entity.Null)
        {
            Debug.LogError("Player entity not found.");
            return;
        }

        var playerTransform = entityManager.GetComponentData<LocalToWorld>(playerEntity);
        var playerPosition = playerTransform.Position;

        var query = SystemAPI.QueryBuilder()
            .WithAll<MeanieTag, LocalToWorld, EnemyComponent, HealthComponent>()
            .Build();
        // All four arrays come from the same query with no structural change between the calls, so
        // index i in each array refers to the same entity.
        var meanieEntities = query.ToEntityArray(Allocator.TempJob);
        var localToWorlds = query.ToComponentDataArray<LocalToWorld>(Allocator.TempJob);
        var enemyComponents = query.ToComponentDataArray<EnemyComponent>(Allocator.TempJob);
        var healthComponents = query.ToComponentDataArray<HealthComponent>(Allocator.TempJob);

        // TempJob allocation lets the buffer be handed to the job through its parallel writer.
        var ecb = new EntityCommandBuffer(Allocator.TempJob);

        var job = new EnemyShootJob
        {
            Ecb = ecb.AsParallelWriter(),
            PlayerPosition = playerPosition,
            MeanieEntities = meanieEntities,
            LocalToWorlds = localToWorlds,
            EnemyComponents = enemyComponents,
            healthComponents = healthComponents
        };

        // The job works in batches of 64 indices. It must complete here because playback and the
        // disposals below run on the main thread right after.
        state.Dependency = job.Schedule(meanieEntities.Length, 64, state.Dependency);
        state.Dependency.Complete();

        // Bullets exist only once this playback runs; the job itself only records commands.
        ecb.Playback(entityManager);

        // Reset shootTimer based on enemy's fire rate
        if (enemyComponents.Length > 0)
        {
            // One timer serves all enemies and takes the first enemy's FireRate; for example, 2
            // gives the next volley 2 seconds later. With no enemies the timer stays at or below
            // zero, so this work repeats every frame.
            shootTimer = enemyComponents[0].FireRate;
        }

        ecb.Dispose();
        meanieEntities.Dispose();
        localToWorlds.Dispose();
        enemyComponents.Dispose();
        healthComponents.Dispose();
    }

    [BurstCompile]
    public struct EnemyShootJob : IJobParallelFor
    {
        public EntityCommandBuffer.ParallelWriter Ecb;
        [ReadOnly] public NativeArray<Entity> MeanieEntities;
        [ReadOnly] public NativeArray<LocalToWorld> LocalToWorlds;
        [ReadOnly] public NativeArray<EnemyComponent> EnemyComponents;
        [ReadOnly] public NativeArray<HealthComponent> healthComponents;
        public float3 PlayerPosition;

        public void Execute(int index)
        {
            var meanieEntity = MeanieEntities[index];
            var localToWorld = LocalToWorlds[index];
            var enemyComponent = EnemyComponents[index];
            // Aimed from the enemy's origin, not from the raised spawn point computed below.
            float3 directionToPlayer = math.normalize(PlayerPosition - localToWorld.Position);

            float3 offset = new float3(0, 1.75f, 0); // Offset the shooting point to be at the mouth
            float3 forwardOffset = new float3(0, 0, 1); // Offset the bullet forward

            // The forward offset is world +Z and does not follow the aim direction. For example,
            // an enemy at (2,0,5) spawns a bullet at (2,1.75,6).
            float3 spawnPosition = localToWorld.Position + offset + forwardOffset;
            quaternion rotation = quaternion.LookRotationSafe(directionToPlayer, math.up());

            // Passing the job index as the sort key keeps playback order the same no matter which
            // worker thread records the command.
            Entity bullet = Ecb.Instantiate(index, enemyComponent.BulletPrefab);
            Ecb.SetComponent(index, bullet, new LocalTransform
            {
                Position = spawnPosition,
                Rotation = rotation,
                Scale = 1.0f
            });

            // The speed equals BulletSpeed because the direction is unit length. For example, a
            // BulletSpeed of 20 gives 20 units per second toward the player.
            Ecb.SetComponent(index, bullet, new PhysicsVelocity
            {
                Linear = directionToPlayer * enemyComponent.BulletSpeed,
                Angular = float3.zero
            });
        }
    }
}
