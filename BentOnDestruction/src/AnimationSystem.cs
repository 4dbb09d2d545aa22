/*
 * Removes MeanieTag entities that have an animator link but no HealthComponent, once their
 * destoryAfter delay, reduced by frame time, reaches zero. It destroys the linked GameObject at
 * once and queues the entity's destruction.
 */
using Unity.Entities;
using Unity.Burst;
using Unity.Transforms;
using Unity.Mathematics;
using UnityEngine;
using Unity.Collections;

[UpdateInGroup(typeof(PresentationSystemGroup))]
[UpdateAfter(typeof(MeanieSystem))]
public partial struct AnimationSystem : ISystem
{
    public void OnCreate(ref SystemState state)
    {
        // Skips updates while no entity has an AnimatorControllerLink.
        state.RequireForUpdate<AnimatorControllerLink>();
    }

    public void OnUpdate(ref SystemState state)
    {
        // Entity destruction is deferred to this buffer because structural changes are not allowed
        // inside the query loop.
        EntityCommandBuffer ecb = new EntityCommandBuffer(Allocator.TempJob);

        Debug.Log("Animation System Update");
        
        foreach (var (animatonLink, entity) in SystemAPI.Query<AnimatorControllerLink>().WithEntityAccess())
        {
            if (state.EntityManager.HasComponent<MeanieTag>(entity))
            {
                if (!state.EntityManager.HasComponent<HealthComponent>(entity))
                {
                    // Handle destruction after a delay
                    var animatorControllerLink = animatonLink;
                    animatorControllerLink.destoryAfter -= state.WorldUnmanaged.Time.DeltaTime;
                    if (animatorControllerLink.destoryAfter <= 0)
                    {
                        UnityEngine.Object.Destroy(animatorControllerLink.Value.gameObject);
                        ecb.DestroyEntity(entity);
                    }
                }
            }
        }

        // Applies the queued destructions, then frees the TempJob buffer.
        ecb.Playback(state.EntityManager);
        ecb.Dispose();
    }
}
