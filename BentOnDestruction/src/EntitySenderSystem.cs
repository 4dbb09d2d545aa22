/*
 * Each update, gives every entity that has a SentEntity record to all IReceiveEntity components on
 * that record's receiver objects. It then removes the record, so each entity is handed over only
 * once.
 */
using Unity.Collections;
using Unity.Entities;

public partial class EntitySenderSystem : SystemBase
{
    protected override void OnUpdate()
    {
        // The removals are queued, because structural changes are not allowed while the query is
        // iterating.
        var ecb = new EntityCommandBuffer(Allocator.Temp);

        foreach (var (sent, entity) in SystemAPI.Query<SentEntity>().WithEntityAccess())
        {
            if (sent.EntityReceivers != null)
            {
                foreach (var receiver in sent.EntityReceivers)
                {
                    if (receiver == null) continue;
                    foreach (var target in receiver.GetComponents<IReceiveEntity>())
                    {
                        target.SetReceivedEntity(entity);
                    }
                }
            }

            // Removing the record makes this a one-time hand-over.
            ecb.RemoveComponent<SentEntity>(entity);
        }

        ecb.Playback(EntityManager);
        ecb.Dispose();
    }
}
