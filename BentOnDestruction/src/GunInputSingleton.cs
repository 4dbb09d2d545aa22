/*
 * Field-less marker component; only its presence on an entity counts.
 */
using Unity.Entities;

public struct GunInputSingleton : IComponentData
{
}
