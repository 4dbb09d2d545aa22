/*
 * Player control is checked in the loaded Air level: keys are held for a number of frames, and
 * mouse axes, gamepad sticks and gamepad buttons are set through EngineHost. The results are read
 * from the body's LocalTransform and the view entity's LocalToWorld. Hold and Look set an input,
 * run frames, release it, and run one more frame, so every step starts with no input held.
 * Distances are checked loosely, but directions are checked tightly.
 */
using System.Linq;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using Xunit;

/// <summary>
/// The player in the level as the start loads it: keys, mouse and gamepad go through
/// FirstPersonPlayerInputsSystem into the baked character and its view.
/// </summary>
public class PlayerTests : GameHost
{
    static EntityManager EM => World.DefaultGameObjectInjectionWorld.EntityManager;
    /// <summary>
    /// Single throws unless exactly one entity matches.
    /// </summary>
    static Entity One<T>() => EM.CreateEntityQuery(typeof(T)).ToEntityArray(Allocator.Temp).ToArray().Single();
    static LocalTransform Body => EM.GetComponentData<LocalTransform>(One<PlayerTag>());
    /// <summary>
    /// The body's +Z axis after its rotation, i.e. the direction it faces.
    /// </summary>
    static float3 Facing => math.mul(Body.Rotation, new float3(0f, 0f, 1f));
    /// <summary>
    /// Read from LocalToWorld, so it includes the view's pitch as well as the body's turn.
    /// </summary>
    static float3 ViewForward => math.mul(EM.GetComponentData<LocalToWorld>(One<FirstPersonCharacterView>()).Rotation, new float3(0f, 0f, 1f));

    static void LoadLevel()
    {
        Click("Btn_LoadAirLevel");
        EngineHost.RunFrames(3);
    }

    /// <summary>
    /// Returns the displacement over the held frames plus the one release frame.
    /// </summary>
    static float3 Hold(KeyCode key, int frames)
    {
        var from = Body.Position;
        EngineHost.SetKey(key, true);
        EngineHost.RunFrames(frames);
        EngineHost.SetKey(key, false);
        EngineHost.Frame();
        return Body.Position - from;
    }

    static void Look(float dx, float dy, int frames)
    {
        EngineHost.SetAxis("Mouse X", dx);
        EngineHost.SetAxis("Mouse Y", dy);
        EngineHost.RunFrames(frames);
        EngineHost.SetAxis("Mouse X", 0f);
        EngineHost.SetAxis("Mouse Y", 0f);
        EngineHost.Frame();
    }

    static void Near(float3 expected, float3 actual, float tolerance = 1e-3f) =>
        Assert.True(math.length(expected - actual) < tolerance, $"expected {expected}, got {actual}");

    // Half a second of a key at GroundMaxSpeed 10: 5 m along the facing, on the ground.
    static void MovedAlong(float3 direction, float3 moved)
    {
        // Accepts 4 to 6 of travel along direction and then requires nearly all of the move to lie
        // along it; 5.02 along +Z with 0.0005 sideways passes.
        Assert.InRange(math.dot(moved, direction), 4f, 6f);
        Near(direction * math.dot(moved, direction), moved);
    }

    [Fact]
    public void G12_KeysMoveAlongTheFacingMouseTurnsAndPitchesSpaceJumpsAndLands()
    {
        LoadLevel();
        MovedAlong(new float3(0f, 0f, 1f), Hold(KeyCode.W, 30));
        MovedAlong(new float3(1f, 0f, 0f), Hold(KeyCode.D, 30));

        // Holding 9 for 10 frames turns 90 degrees right, so the body faces +X; then W moves it
        // along +X and D along -Z.
        Look(9f, 0f, 10);
        Near(new float3(1f, 0f, 0f), Facing);
        Near(new float3(1f, 0f, 0f), ViewForward);
        MovedAlong(new float3(1f, 0f, 0f), Hold(KeyCode.W, 30));
        MovedAlong(new float3(0f, 0f, -1f), Hold(KeyCode.D, 30));

        // Holding 3 for 10 frames pitches the view 30 degrees up, giving (cos 30°, 0.5, 0), while
        // the body stays level.
        Look(0f, 3f, 10);
        Near(new float3(math.cos(math.radians(30f)), 0.5f, 0f), ViewForward);
        Near(new float3(1f, 0f, 0f), Facing);
        // A one-frame pitch of -200 is clamped to -89 degrees.
        Look(0f, -200f, 1);
        Assert.Equal(-89f, EM.GetComponentData<FirstPersonCharacterComponent>(One<PlayerTag>()).ViewPitchDegrees, 3);

        var start = Body.Position;
        Hold(KeyCode.Space, 1);
        float peak = 0f;
        // Tracks the highest y until the body sinks back to its start height, for at most 150
        // frames; the jump must peak 2.5 to 3.5 above the start and land where it began.
        for (int i = 0; i < 150 && (peak == 0f || Body.Position.y > start.y); i++, EngineHost.Frame()) peak = math.max(peak, Body.Position.y);
        EngineHost.RunFrames(5);
        Assert.InRange(peak - start.y, 2.5f, 3.5f);
        Near(start, Body.Position);
        MovedAlong(new float3(1f, 0f, 0f), Hold(KeyCode.W, 30));
    }

    [Fact]
    public void G12_WhilePausedNothingMovesAndResumeGivesControlBack()
    {
        LoadLevel();
        // Each press-and-release of Escape toggles the pause, first on and then off.
        Hold(KeyCode.Escape, 1);
        Assert.True(GamepadPauseMenu.IsGamePaused && Find("PauseMenu").activeSelf);
        Hold(KeyCode.Escape, 1);
        Assert.False(GamepadPauseMenu.IsGamePaused || Find("PauseMenu").activeSelf);

        // The rule itself, with time running: IsGamePaused alone stops keys, mouse and gamepad.
        var before = Body;
        var view = ViewForward;
        // With IsGamePaused set directly and every input held, neither the body nor the view may
        // change.
        GamepadPauseMenu.IsGamePaused = true;
        EngineHost.SetGamepadStick(true, new Vector2(1f, 1f));
        EngineHost.SetGamepadStick(false, new Vector2(1f, 1f));
        EngineHost.SetGamepadButton("buttonSouth", true);
        EngineHost.SetKey(KeyCode.Space, true);
        Look(5f, 5f, 30);
        Hold(KeyCode.W, 30);
        Assert.Equal(before, Body);
        Near(view, ViewForward);

        // After resuming, the left stick, still at (1, 1), and W both move the body, so x and z
        // each grow by more than 4.
        GamepadPauseMenu.ResumeGame();
        EngineHost.SetGamepadStick(false, Vector2.zero);
        Hold(KeyCode.W, 30);
        Assert.True(Body.Position.z > before.Position.z + 4f && Body.Position.x > before.Position.x + 4f);
    }

    [Fact]
    public void G12_GamepadLeftStickAddsToTheKeysRightStickTurnsSouthJumps()
    {
        LoadLevel();
        var from = Body.Position;
        // The left stick at x 1 plus W gives a diagonal move with equal x and z, each between 4
        // and 6.
        EngineHost.SetGamepadStick(true, new Vector2(1f, 0f));
        EngineHost.SetKey(KeyCode.W, true);
        EngineHost.RunFrames(30);
        EngineHost.SetGamepadStick(true, Vector2.zero);
        EngineHost.SetKey(KeyCode.W, false);
        EngineHost.Frame();
        var moved = Body.Position - from;
        Assert.InRange(moved.x, 4f, 6f);
        Assert.Equal(moved.x, moved.z, 3);

        // Right stick: 1 degree a frame; vertical deflection is capped at 0.5 and below 0.05 is none.
        EngineHost.SetGamepadStick(false, new Vector2(1f, 0.8f));
        EngineHost.RunFrames(30);
        EngineHost.SetGamepadStick(false, new Vector2(0f, 0.04f));
        EngineHost.RunFrames(10);
        // 30 frames at x 1 turn 30 degrees, giving facing (0.5, 0, 0.866); the vertical 0.8 is
        // capped to 0.5, which adds 15 degrees of pitch over those frames, and the 0.04 that
        // follows is below the threshold, so it adds nothing.
        Near(new float3(0.5f, 0f, math.cos(math.radians(30f))), Facing);
        Assert.Equal(15f, EM.GetComponentData<FirstPersonCharacterComponent>(One<PlayerTag>()).ViewPitchDegrees, 3);

        float y = Body.Position.y;
        // Holding south for 20 frames must lift the body more than 1 above where it stood.
        EngineHost.SetGamepadButton("buttonSouth", true);
        EngineHost.RunFrames(20);
        Assert.True(Body.Position.y > y + 1f);
    }
}
