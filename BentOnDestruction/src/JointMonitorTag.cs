using Unity.Entities;

/// <summary>
/// Put on a joint entity to name the two bodies it links.
/// </summary>
public struct JointMonitorTag : IComponentData
{
    public Entity EntityA;
    public Entity EntityB;
}
