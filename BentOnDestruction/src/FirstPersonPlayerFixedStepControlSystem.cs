/*
 * Builds each controlled character's fixed-step control from its player's inputs. The move vector
 * is taken from the character's current rotation. Jump is tested against the tick that
 * FixedTickSystem holds, which it raises only at the end of this step.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

/// <summary>
/// First in each fixed step: turns the player's move input by the character's rotation into a
/// world move vector, and passes a jump pressed for this tick.
/// </summary>
[UpdateInGroup(typeof(FixedStepSimulationSystemGroup), OrderFirst = true)]
[BurstCompile]
public partial struct FirstPersonPlayerFixedStepControlSystem : ISystem
{
    public void OnCreate(ref SystemState state)
    {
        state.RequireForUpdate<FixedTickSystem.Singleton>();
        // Without at least one player that has inputs, the system does not update at all.
        state.RequireForUpdate(SystemAPI.QueryBuilder().WithAll<FirstPersonPlayer, FirstPersonPlayerInputs>().Build());
    }

    [BurstCompile]
    public void OnUpdate(ref SystemState state)
    {
        uint tick = SystemAPI.GetSingleton<FixedTickSystem.Singleton>().Tick;

        foreach (var (inputs, player) in SystemAPI.Query<RefRO<FirstPersonPlayerInputs>, RefRO<FirstPersonPlayer>>())
        {
            Entity character = player.ValueRO.ControlledCharacter;
            if (!SystemAPI.HasComponent<FirstPersonCharacterControl>(character))
                continue;

            quaternion characterRotation = SystemAPI.GetComponent<LocalTransform>(character).Rotation;
            float2 moveInput = inputs.ValueRO.MoveInput;

            var control = SystemAPI.GetComponent<FirstPersonCharacterControl>(character);
            // Only yaw-free input is rotated, so the vector stays horizontal with its length kept;
            // e.g. input (1,0) with a 90° yaw gives (0,0,-1).
            control.MoveVector = math.rotate(characterRotation, new float3(moveInput.x, 0f, moveInput.y));
            // Jump is overwritten every step, so a press stamped with this tick is true for this
            // step only.
            control.Jump = inputs.ValueRO.JumpPressed.IsSet(tick);
            SystemAPI.SetComponent(character, control);
        }
    }
}
