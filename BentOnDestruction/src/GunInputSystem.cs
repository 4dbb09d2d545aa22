/*
 * Publishes the left mouse button state each frame through a singleton entity for other systems to
 * read. OnCreate makes one entity holding GunInputSingleton and GunInput. OnUpdate, running in the
 * initialization group ahead of simulation, overwrites GunInput with Look zeroed.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

[UpdateInGroup(typeof(InitializationSystemGroup))]
[BurstCompile]
public partial class GunInputSystem : SystemBase
{
    [BurstCompile]
    [UnityEngine.Scripting.Preserve]
    protected override void OnCreate()
    {
        // Skipping creation keeps the singleton unique, so SetSingleton cannot fail on duplicates.
        if (SystemAPI.TryGetSingletonEntity<GunInputSingleton>(out var singleton)) return;

        var entity = EntityManager.CreateEntity();
        EntityManager.AddComponent<GunInputSingleton>(entity);
        EntityManager.AddComponent<GunInput>(entity);
        EntityManager.SetComponentData(entity, new GunInput
        {
            Look = float2.zero,
            IsFiring = 0f
        });
    }

    [BurstCompile]
    [UnityEngine.Scripting.Preserve]
    protected override void OnUpdate()
    {
        SystemAPI.SetSingleton(new GunInput
        {
            Look = float2.zero,
            IsFiring = Input.GetMouseButton(0) ? 1 : 0
        });
    }
}
