/*
 * Per-character tuning and view state. It holds the speed, jump and gravity values read by the
 * fixed-step update, and the view limits plus the pitch and view rotation that the per-frame
 * update keeps. GetDefault supplies the starting values.
 */
using System;
using Unity.CharacterController;
using Unity.Entities;
using Unity.Mathematics;

/// <summary>
/// View angles are in degrees; positive pitch looks up. ViewPitchDegrees and ViewLocalRotation are
/// written at run time.
/// </summary>
[Serializable]
public struct FirstPersonCharacterComponent : IComponentData
{
    public float GroundMaxSpeed;
    public float JumpSpeed;
    public float3 Gravity;
    public BasicStepAndSlopeHandlingParameters StepAndSlopeHandling;
    public float MinViewAngle;
    public float MaxViewAngle;

    /// <summary>
    /// GetDefault leaves this out, so the view starts level at 0 degrees.
    /// </summary>
    public float ViewPitchDegrees;
    public quaternion ViewLocalRotation;

    public static FirstPersonCharacterComponent GetDefault()
    {
        return new FirstPersonCharacterComponent
        {
            GroundMaxSpeed = 10f,
            JumpSpeed = 8f,
            Gravity = new float3(0f, -9.81f, 0f),
            StepAndSlopeHandling = BasicStepAndSlopeHandlingParameters.GetDefault(),
            MinViewAngle = -89f,
            MaxViewAngle = 89f,
            ViewLocalRotation = quaternion.identity,
        };
    }
}
