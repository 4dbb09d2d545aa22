/*
 * Marks the gun baked by GunAuthoring; it carries no data.
 */
using Unity.Entities;

public struct MainGunTag : IComponentData
{
}
