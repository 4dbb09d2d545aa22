using Unity.Entities;
using UnityEngine;

/// <summary>
/// Managed record of the GameObjects still waiting for this entity; EntitySenderSystem removes it
/// once they have been served.
/// </summary>
public class SentEntity : IComponentData
{
    public GameObject[] EntityReceivers;
}
