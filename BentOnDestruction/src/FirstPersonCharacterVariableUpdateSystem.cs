using Unity.Burst;
using Unity.Entities;
using Unity.Transforms;

/// <summary>
/// Once a frame, after the fixed steps: hands each player's look input to its character, turns the
/// character and pitches its view entity.
/// </summary>
[UpdateInGroup(typeof(SimulationSystemGroup))]
[UpdateAfter(typeof(FixedStepSimulationSystemGroup))]
[UpdateBefore(typeof(TransformSystemGroup))]
[BurstCompile]
public partial struct FirstPersonCharacterVariableUpdateSystem : ISystem
{
    public void OnCreate(ref SystemState state)
    {
        state.RequireForUpdate<FirstPersonCharacterComponent>();
    }

    [BurstCompile]
    public void OnUpdate(ref SystemState state)
    {
        foreach (var (inputs, player) in SystemAPI.Query<RefRO<FirstPersonPlayerInputs>, RefRO<FirstPersonPlayer>>())
        {
            Entity character = player.ValueRO.ControlledCharacter;
            if (!SystemAPI.HasComponent<FirstPersonCharacterControl>(character))
                continue;

            var control = SystemAPI.GetComponent<FirstPersonCharacterControl>(character);
            control.LookDegreesDelta = inputs.ValueRO.LookInput;
            SystemAPI.SetComponent(character, control);
        }

        foreach (var characterAspect in SystemAPI.Query<FirstPersonCharacterAspect>())
        {
            characterAspect.VariableUpdate();
        }

        // The view is a child of the character, so its local rotation carries the pitch only.
        foreach (var (viewTransform, view) in SystemAPI.Query<RefRW<LocalTransform>, RefRO<FirstPersonCharacterView>>())
        {
            Entity character = view.ValueRO.CharacterEntity;
            if (SystemAPI.HasComponent<FirstPersonCharacterComponent>(character))
            {
                viewTransform.ValueRW.Rotation = SystemAPI.GetComponent<FirstPersonCharacterComponent>(character).ViewLocalRotation;
            }
        }
    }
}
