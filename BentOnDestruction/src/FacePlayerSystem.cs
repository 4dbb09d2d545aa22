/*
 * Each fixed step reads the first player's position, then, in a parallel job, turns every living
 * EntityTargetHealth entity horizontally toward it and advances its firing timer. When the timer
 * passes the current interval, the job queues a bullet spawn with position, aim and velocity into
 * a command buffer that the end-of-fixed-step buffer system plays back, then draws a new random
 * interval.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;

[UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
public partial struct FacePlayerSystem : ISystem
{
    public void OnCreate(ref SystemState state)
    {
        state.RequireForUpdate<PlayerTag>();
        state.RequireForUpdate<EndFixedStepSimulationEntityCommandBufferSystem>();
    }

    public void OnUpdate(ref SystemState state)
    {
        float3 PlayerPosition = GetPlayerPosition(ref state);

        // Structural changes from the parallel job go through this buffer; registering the job
        // handle below makes the buffer system wait for the job before playback.
        var ecbSystem = state.World.GetOrCreateSystemManaged<EndFixedStepSimulationEntityCommandBufferSystem>();
        var ecb = ecbSystem.CreateCommandBuffer();
        var ecbParallel = ecb.AsParallelWriter();

        var facePlayerJob = new FacePlayerJob
        {
            CommandBuffer = ecbParallel,
            DeltaTime = state.WorldUnmanaged.Time.DeltaTime,
            PlayerPosition = PlayerPosition,
        };
        state.Dependency = facePlayerJob.ScheduleParallel(state.Dependency);

        ecbSystem.AddJobHandleForProducer(state.Dependency);

    }

    public float3 GetPlayerPosition(ref SystemState state)
    {
        float3 pos = float3.zero;

        // OnCreate requires a PlayerTag, so a match exists whenever this runs; with several
        // players only the first found is used.
        foreach (var (transform, playerTag) in SystemAPI.Query<RefRO<LocalTransform>, RefRO<PlayerTag>>())
        {
            pos = transform.ValueRO.Position;
            break;
        }

        return pos;
    }

    [BurstCompile]
    partial struct FacePlayerJob : IJobEntity
    {
        public EntityCommandBuffer.ParallelWriter CommandBuffer;
        public float DeltaTime;
        public float3 PlayerPosition;

        void Execute([EntityIndexInQuery] int entityIndexInQuery, Entity entity, ref EntityTargetHealth entityHealth, ref LocalTransform transform)
        {
            if (entityHealth.isDead)
            {
                return;
            }

            var targetPos = PlayerPosition;
            var lookDir = targetPos - transform.Position;
            // Dropping the height difference limits the rotation to a turn about the vertical
            // axis.
            lookDir.y = 0;

            var targetRot = quaternion.LookRotationSafe(lookDir, math.up());
            transform.Rotation = targetRot;

            entityHealth.Duration += DeltaTime;
            if (entityHealth.Duration > entityHealth.Rate)
            {
                if (entityHealth.Bullet != Entity.Null)
                {
                    // The query index is the sort key that fixes the playback order of commands
                    // written from parallel threads.
                    var bullet = CommandBuffer.Instantiate(entityIndexInQuery, entityHealth.Bullet);

                    var offset = new float3(-1f, 2.8f, -1f);
                    var pos = transform.Position + offset;

                    // For a unit at the origin and the player at (0,0,10), the spawn is
                    // (-1,2.8,-1) and dir is (1,-2.8,11).
                    var dir = PlayerPosition - pos;
                    var aimRot = quaternion.LookRotationSafe(math.normalize(dir), math.up());

                    // Forward rotated by aimRot is the unit direction to the player, so the
                    // bullet's speed equals Strength.
                    var travelDir = math.mul(aimRot, math.forward());
                    var velocity = new PhysicsVelocity
                    {
                        Linear = travelDir * entityHealth.Strength,
                        Angular = float3.zero
                    };
                    CommandBuffer.SetComponent(entityIndexInQuery, bullet, new LocalTransform()
                    {
                        Position = pos,
                        Rotation = aimRot,
                        Scale = 1f
                    });
                    CommandBuffer.SetComponent(entityIndexInQuery, bullet, velocity);
                }

                entityHealth.Duration = 0;
                // The timer restarts at zero rather than keeping the overshoot; RateMin 1 and
                // RateMax 2 give a next interval between 1.62 and 2.62 seconds.
                entityHealth.Rate = entityHealth.RandomValue.NextFloat(entityHealth.RateMin, entityHealth.RateMax) +
                                    .2f + .2f + .1f + .1f + .02f;
            }
        }
    }
}
