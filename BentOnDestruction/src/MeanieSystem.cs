/*
 * Gives each MeanieTag entity a visible GameObject. An instance of the entity's managed prefab is
 * created, and an AnimatorControllerLink holding the instance's Animator and Slider is attached.
 * The WithNone filter makes this happen once per entity, because the link added on playback
 * removes the entity from the query.
 */
using Unity.Physics.Systems;
using Unity.Physics;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.UI;  // 引入UI命名空间

[UpdateInGroup(typeof(PresentationSystemGroup), OrderFirst = true)]
public partial struct MeanieSystem : ISystem
{
    public void OnCreate(ref SystemState state)
    {
        state.RequireForUpdate<GameobjectPrefabComponent>();
    }

    public void OnUpdate(ref SystemState state)
    {
        // Adding components while iterating the query would change structure, so the additions are
        // buffered and applied after the loop.
        var ecb = new EntityCommandBuffer(Allocator.Temp);

        foreach (var (gameObjectPrefabComponent, entity) in SystemAPI.Query<GameobjectPrefabComponent>()
                     .WithAll<MeanieTag>()
                     .WithNone<AnimatorControllerLink>()
                     .WithEntityAccess())
        {
            var prefab = gameObjectPrefabComponent.prefab;
            var instance = Object.Instantiate(prefab);

            // GetComponentInChildren searches the instance itself and then its children, storing
            // the first match found.
            ecb.AddComponent(entity, new AnimatorControllerLink
            {
                Value = instance.GetComponentInChildren<Animator>(),
                slider = instance.GetComponentInChildren<Slider>(),
                syncTransform = gameObjectPrefabComponent.syncTransform,
                destoryAfter = 1.5f
            });
        }

        ecb.Playback(state.EntityManager);
        ecb.Dispose();
    }
}
