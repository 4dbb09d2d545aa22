using UnityEngine;
using Unity.Entities;

/// <summary>
/// Hands the entity baked from this object to every IReceiveEntity on the receivers, once, at run
/// time.
/// </summary>
public class EntitySender : MonoBehaviour
{
    public GameObject[] EntityReceivers;

    public class Baker : Baker<EntitySender>
    {
        public override void Bake(EntitySender authoring)
        {
            var entity = GetEntity(TransformUsageFlags.None);
            AddComponentObject(entity, new SentEntity
            {
                EntityReceivers = authoring.EntityReceivers
            });
        }
    }
}
