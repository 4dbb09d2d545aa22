using Unity.Collections;
using Unity.Entities;
using Unity.Physics.Systems;

/// <summary>
/// Removes the meanie bullets PlayerHealthSystem flagged, so a bullet counts as one hit only.
/// </summary>
[UpdateAfter(typeof(PhysicsSystemGroup))]
[UpdateAfter(typeof(PlayerHealthSystem))]
public partial class MeanieBulletSystem : SystemBase
{
    protected override void OnUpdate()
    {
        var ecb = new EntityCommandBuffer(Allocator.Temp);

        foreach (var (bullet, entity) in SystemAPI.Query<RefRO<MeanieBulletDamage>>().WithEntityAccess())
        {
            if (bullet.ValueRO.didHitPlayer)
            {
                ecb.DestroyEntity(entity);
            }
        }

        ecb.Playback(EntityManager);
        ecb.Dispose();
    }
}
