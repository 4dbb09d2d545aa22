/*
 * Each frame in the initialization group, this reads the keyboard, mouse and any current gamepad,
 * and writes the results into every player entity's FirstPersonPlayerInputs. It runs only once a
 * FixedTickSystem.Singleton exists and some entity has both player components. Jump presses are
 * stamped with that singleton's tick.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.CharacterController;
using UnityEngine;
using UnityEngine.InputSystem;

[UpdateInGroup(typeof(InitializationSystemGroup))]
public partial class FirstPersonPlayerInputsSystem : SystemBase
{
    [UnityEngine.Scripting.Preserve]
    protected override void OnCreate()
    {
        RequireForUpdate<FixedTickSystem.Singleton>();
        RequireForUpdate(SystemAPI.QueryBuilder().WithAll<FirstPersonPlayer, FirstPersonPlayerInputs>().Build());
    }

    [UnityEngine.Scripting.Preserve]
    protected override void OnUpdate()
    {
        // The tick is read once per update, so every jump set in this pass gets the same value.
        uint tick= SystemAPI.GetSingleton<FixedTickSystem.Singleton>().Tick;

        foreach (var (input, player) in SystemAPI.Query<RefRW<FirstPersonPlayerInputs>, FirstPersonPlayer>().WithAll<FirstPersonPlayer>())
        {
            // Opposite keys cancel out: holding both A and D gives x = 1 + -1 = 0.
            input.ValueRW.MoveInput = new float2(
                (UnityEngine.Input.GetKey(KeyCode.D) ? 1f : 0f) + (UnityEngine.Input.GetKey(KeyCode.A) ? -1f : 0f),
                (UnityEngine.Input.GetKey(KeyCode.W) ? 1f : 0f) + (UnityEngine.Input.GetKey(KeyCode.S) ? -1f : 0f));

            // While paused, move and look are zeroed and no jump is stamped.
            if (GamepadPauseMenu.IsGamePaused)
            {
                input.ValueRW.LookInput = new float2(0, 0);
                input.ValueRW.MoveInput = new float2(0, 0);
            }
            else
            {
                if(!GamepadPauseMenu.IsGamePaused)
                {
                    // Look is assigned here rather than added, so the gamepad's look below adds
                    // onto this frame's mouse value.
                    input.ValueRW.LookInput = new float2(
                    UnityEngine.Input.GetAxis("Mouse X") * PlayerSensitivitySettings.LookSensitivity,
                    UnityEngine.Input.GetAxis("Mouse Y") * PlayerSensitivitySettings.LookSensitivity);
                    if (UnityEngine.Input.GetKeyDown(KeyCode.Space))
                    {
                        input.ValueRW.JumpPressed.Set(tick);//keyboard
                    }
                }
                // gamepad
                if (Gamepad.current != null)
                {
                    var gamepadLook = Gamepad.current.rightStick.ReadValue();
                    // Stick movement is added to key movement, so W plus a full forward stick
                    // gives y = 2.
                    input.ValueRW.MoveInput += (float2)Gamepad.current.leftStick.ReadValue();
                    if (Gamepad.current.buttonSouth.wasPressedThisFrame)
                    {
                        input.ValueRW.JumpPressed.Set(tick);
                    }
                    // A vertical value under 0.05 in magnitude becomes zero. The rest is capped to
                    // ±0.5, so a full 1.0 tilt gives 0.5 × sensitivity. Horizontal look gets
                    // neither step.
                    if (math.abs(gamepadLook.y) < 0.05f)
                    {
                        gamepadLook.y = 0;
                    }
                    gamepadLook.y = math.clamp(gamepadLook.y, -0.5f, 0.5f);

                    input.ValueRW.LookInput += new float2(
                        gamepadLook.x * PlayerSensitivitySettings.LookSensitivity,
                        gamepadLook.y * PlayerSensitivitySettings.LookSensitivity);
                }
            }
        }
    }
}
