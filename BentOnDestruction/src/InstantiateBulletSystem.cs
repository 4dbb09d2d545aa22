/*
 * Burst-compiled system that runs in the fixed-step group after physics. Its helpers derive a
 * bullet spawn position, rotation and launch velocity from the first PlayerTag entity's transform,
 * and fall back to the origin and identity when no player exists.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;
using UnityEngine;
using Debug = UnityEngine.Debug;

[UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
[UpdateAfter(typeof(PhysicsSystemGroup))]
[BurstCompile]
public partial struct InstantiateBulletSystem : ISystem
{
    private bool bulletInstantiated;

    [BurstCompile]
    public void OnUpdate(ref SystemState state)
    {
    }

    private float3 GetSpawnPosition(ref SystemState state)
    {
        // Only the first matching player is used, because the loop returns on its first pass.
        foreach (var (playerTransform, playerWorldTransform) in SystemAPI
                     .Query<RefRO<LocalTransform>, RefRO<LocalToWorld>>().WithAll<PlayerTag>())
        {
            float3 offsetVector = new float3(0f, 1.5f, 0f);
            float3 forwardDirection = new float3(0, 0, 1);
            // Rotating (0,1.5,0) and (0,0,1) by the world rotation places the spawn point 1.5
            // units up and 1 unit ahead. For a player at the origin with identity rotation, the
            // result is (0,1.5,1).
            return playerTransform.ValueRO.Position + math.mul(playerWorldTransform.ValueRO.Rotation, offsetVector) +
                   math.mul(playerWorldTransform.ValueRO.Rotation, forwardDirection);
        }

        Debug.LogWarning("Player entity not found. Using default spawn position.");
        return new float3(0f, 0f, 0f);
    }

    private quaternion GetSpawnRotation(ref SystemState state)
    {
        foreach (var playerTransform in SystemAPI.Query<RefRO<LocalTransform>>().WithAll<PlayerTag>())
        {
            return playerTransform.ValueRO.Rotation;
        }

        Debug.LogWarning("Player entity not found. Using default rotation.");
        return quaternion.identity;
    }

    private float3 GetInitialVelocity(quaternion rotation, float strength)
    {
        // Strength points along local +Z, so identity rotation with strength 20 gives (0,0,20).
        return math.mul(rotation, new float3(0f, 0f, strength));
    }
}
