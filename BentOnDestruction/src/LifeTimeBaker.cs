/*
 * Bakes the authoring value into a LifeTime component on a dynamic entity.
 */
using Unity.Entities;

public class LifeTimeBaker : Baker<LifeTimeAuthoring>
{
    public override void Bake(LifeTimeAuthoring authoring)
    {
        var entity = GetEntity(TransformUsageFlags.Dynamic);
        AddComponent(entity, new LifeTime { Value = authoring.Value });
    }
}
