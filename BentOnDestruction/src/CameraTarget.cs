/*
 * Serializable ECS component storing a single entity reference in TargetEntity.
 */
using System;
using Unity.Entities;

[Serializable]
public struct CameraTarget : IComponentData
{
    public Entity TargetEntity;
}
