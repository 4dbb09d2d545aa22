using Unity.Entities;
using Unity.Mathematics;

/// <summary>
/// MoveInput is x right / y forward; LookInput is the look delta in degrees for this frame.
/// </summary>
public struct FirstPersonPlayerInputs : IComponentData
{
    public float2 MoveInput;
    public float2 LookInput;
    public FixedInputEvent JumpPressed;
}
