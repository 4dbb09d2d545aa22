using Unity.Entities;

/// <summary>
/// FireRate is the minimum number of seconds between two shots; ShotCounter counts every shot fired.
/// </summary>
public struct Gun : IComponentData
{
    public Entity BulletPrefab;
    public float BulletSpeed;
    public float FireRate;
    public float LastFireTime;
    public int ShotCounter;
}
