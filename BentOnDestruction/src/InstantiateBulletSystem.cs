using Unity.Entities;

public partial struct InstantiateBulletSystem : ISystem
{
    
}
