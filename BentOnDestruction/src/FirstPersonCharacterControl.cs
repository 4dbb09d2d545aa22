using Unity.Entities;
using Unity.Mathematics;

/// <summary>
/// MoveVector is in world space; LookDegreesDelta is x yaw / y pitch for this frame.
/// </summary>
public struct FirstPersonCharacterControl : IComponentData
{
    public float3 MoveVector;
    public float2 LookDegreesDelta;
    public bool Jump;
}
