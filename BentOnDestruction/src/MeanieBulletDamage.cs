using Unity.Entities;

/// <summary>
/// didHitPlayer is set by PlayerHealthSystem; MeanieBulletSystem then removes the bullet.
/// </summary>
public struct MeanieBulletDamage : IComponentData
{
    public int Damage;
    public bool didHitPlayer;
}
