using Unity.Entities;

/// <summary>
/// Fixed steps left before the entity is destroyed.
/// </summary>
public struct LifeTime : IComponentData
{
    public int Value;
}
