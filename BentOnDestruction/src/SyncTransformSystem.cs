/*
 * Each frame, the GameObject of every linked entity whose syncTransform flag is set follows that
 * entity. It takes the entity's LocalTransform position and is turned to face the player's world
 * position. Entities whose flag is off are left untouched.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Physics.Systems;
using Unity.Physics;
using UnityEngine;

[BurstCompile]
[UpdateAfter(typeof(MeanieSystem))]
public partial struct SyncTransformSystem : ISystem
{
    public void OnCreate(ref SystemState state)
    {
        state.RequireForUpdate<PlayerTag>();
    }

    public void OnUpdate(ref SystemState state)
    {
        var entityManager = state.EntityManager;

        // Without a player there is no target to face, so the update stops here.
        var playerEntity = SystemAPI.TryGetSingletonEntity<PlayerTag>(out var playerEntityData) ? playerEntityData : Entity.Null;
        if (playerEntity == Entity.Null)
        {
            Debug.LogError("Player entity not found.");
            return;
        }

        var playerTransform = entityManager.GetComponentData<LocalToWorld>(playerEntity);
        var playerPosition = playerTransform.Position;

        foreach (var (animatorLink, entity) in SystemAPI.Query<AnimatorControllerLink>().WithEntityAccess())
        {
            if (animatorLink.syncTransform)
            {
                var localTransform = SystemAPI.GetComponent<LocalTransform>(entity);
                // The LocalTransform position is used as the GameObject's world position; the two
                // match only when the entity has no parent.
                animatorLink.Value.gameObject.transform.position = localTransform.Position;

                // This is a full look rotation, so the object also pitches up or down when the
                // player is above or below it.
                var rotation = quaternion.LookRotationSafe(math.normalize(playerPosition - localTransform.Position), math.up());
                animatorLink.Value.gameObject.transform.rotation = rotation;
            }
        }
    }
}
