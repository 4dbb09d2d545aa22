using UnityEngine;
using Unity.Entities;

/// <summary>
/// Marks the player's character: PlayerTag, full health and the hit counter PlayerHealthSystem
/// raises. The first-person movement components come from FirstPersonCharacterAuthoring.
/// </summary>
[DisallowMultipleComponent]
public class CharacterControllerAuthoring : MonoBehaviour
{
    public class Baker : Baker<CharacterControllerAuthoring>
    {
        public override void Bake(CharacterControllerAuthoring authoring)
        {
            var entity = GetEntity(TransformUsageFlags.Dynamic);
            AddComponent<PlayerTag>(entity);
            AddComponent(entity, new HealthComponent
            {
                Health = 100f,
                isDead = false
            });
            AddComponent(entity, new CharacterControllerComponentData());
        }
    }
}
