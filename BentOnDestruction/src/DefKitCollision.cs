/*
 * Field-less component; only its presence on an entity can matter.
 */
using Unity.Entities;

public struct DefKitCollision : IComponentData
{
}
