using Unity.Collections;
using Unity.Entities;
using Unity.Physics.Systems;

/// <summary>
/// Counts LifeTime down once per fixed step and destroys the entity when it reaches zero, before
/// the physics world of that step is built.
/// </summary>
[UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
[UpdateBefore(typeof(BuildPhysicsWorld))]
public partial class LifeTimeSystem : SystemBase
{
    protected override void OnUpdate()
    {
        var ecb = new EntityCommandBuffer(Allocator.Temp);

        foreach (var (lifeTime, entity) in SystemAPI.Query<RefRW<LifeTime>>().WithEntityAccess())
        {
            lifeTime.ValueRW.Value--;
            if (lifeTime.ValueRO.Value <= 0)
            {
                ecb.DestroyEntity(entity);
            }
        }

        ecb.Playback(EntityManager);
        ecb.Dispose();
    }
}
