using Unity.Burst;
using Unity.Entities;

/// <summary>
/// Counts fixed steps. It runs last in each step, so systems in a step see that step's tick and
/// inputs gathered between steps are stamped with the tick of the step that reads them.
/// </summary>
[UpdateInGroup(typeof(FixedStepSimulationSystemGroup), OrderLast = true)]
[BurstCompile]
public partial struct FixedTickSystem : ISystem
{
    public struct Singleton : IComponentData
    {
        public uint Tick;
    }

    public void OnCreate(ref SystemState state)
    {
        if (!SystemAPI.HasSingleton<Singleton>())
        {
            var entity = state.EntityManager.CreateEntity();
            state.EntityManager.AddComponentData(entity, new Singleton());
        }
    }

    [BurstCompile]
    public void OnUpdate(ref SystemState state)
    {
        SystemAPI.GetSingletonRW<Singleton>().ValueRW.Tick++;
    }
}
