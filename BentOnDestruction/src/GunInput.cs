using Unity.Entities;
using Unity.Mathematics;

/// <summary>
/// IsFiring is 1 while the fire button is held, else 0.
/// </summary>
public struct GunInput : IComponentData
{
    public float2 Look;
    public float IsFiring;
}
