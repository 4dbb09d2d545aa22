using Unity.Entities;

/// <summary>
/// Implemented by MonoBehaviours that are handed a baked entity by an EntitySender.
/// </summary>
public interface IReceiveEntity
{
    void SetReceivedEntity(Entity entity);
}
