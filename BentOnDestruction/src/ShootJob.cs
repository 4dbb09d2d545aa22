/*
 * Spawns one bullet per matching gun entity whose cooldown has passed. The bullet is offset from
 * the entity's LocalToWorld, then aimed and pushed along the camera direction.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;

[BurstCompile]
public partial struct ShootJob : IJobEntity
{
    [ReadOnly]
    public float ElapsedTime;
    [ReadOnly]
    public float3 CameraDirection;

    public EntityCommandBuffer.ParallelWriter ECB;

    [BurstCompile]
    void Execute([EntityIndexInQuery] int index, ref Gun gun, in LocalTransform gunTransform, in Parent parent, in LocalToWorld playerTransform)
    {
        // FireRate acts as seconds between shots. For example, with LastFireTime 2.0 and FireRate
        // 0.25, the next shot comes at 2.25 or later.
        if (ElapsedTime < gun.LastFireTime + gun.FireRate)
            return;

        // The entity query index serves as the sort key, so parallel commands play back in a fixed
        // order.
        var instance = ECB.Instantiate(index, gun.BulletPrefab);

        float3 barrelOffset = new float3(0f, 1.5f, 0f);  // height above player
        float3 forwardOffset = new float3(0f, 0f, 1f);   // forward/front

        // Apply rotation to the forward part
        var localForwardWorld = math.mul(playerTransform.Rotation, forwardOffset);

        // Apply rotation to the height part
        var barrelWorldOffset = math.mul(playerTransform.Rotation, barrelOffset);

        // Final gun position = player + (height + forward offset)
        var gunPosition = playerTransform.Position + barrelWorldOffset + localForwardWorld;

        // With the player at the origin and unrotated, the bullet lands at (0, 1.5, 1).
        ECB.SetComponent(index, instance, new LocalTransform
        {
            Position = gunPosition,
            Rotation = quaternion.LookRotation(CameraDirection, math.up()),
            Scale = 0.35f
        });

        ECB.SetComponent(index, instance, new PhysicsVelocity
        {
            Linear = CameraDirection * gun.BulletSpeed,
            Angular = float3.zero
        });

        // Gun is passed by ref, so these writes persist and restart the cooldown.
        gun.LastFireTime = ElapsedTime;
        gun.ShotCounter++;
    }
}
