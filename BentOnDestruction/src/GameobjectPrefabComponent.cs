/*
 * Declares a managed component that references a GameObject prefab, plus an empty authoring
 * MonoBehaviour whose baker adds DefKitCollision to a dynamic-transform entity during baking.
 */
using Unity.Entities;
using UnityEngine;

public class GameobjectPrefabComponent : IComponentData
{
    public GameObject prefab;
    public bool syncTransform;
}

public class DefKitCollisionAuthoring : MonoBehaviour
{

}

public class DefKitCollisionBaker : Baker<DefKitCollisionAuthoring>
{
    public override void Bake(DefKitCollisionAuthoring authoring)
    {
        var entity = GetEntity(TransformUsageFlags.Dynamic);
        AddComponent(entity, new DefKitCollision());
    }
}
