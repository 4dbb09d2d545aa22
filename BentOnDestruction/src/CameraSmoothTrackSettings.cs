/*
 * ECS component holding three entity references, two interpolation factors and one stored float3
 * position.
 */
using Unity.Entities;
using Unity.Mathematics;

internal struct CameraSmoothTrackSettings : IComponentData
{
    public Entity Target;
    public Entity LookTo;
    public float LookToInteroplateFactor;
    public Entity LookFrom;
    public float LookFromInterpolateFactor;
    public float3 OldPositionTo;
}
