using UnityEngine;
using Unity.CharacterController;
using Unity.Entities;

/// <summary>
/// Bakes the kinematic character and its first-person data. The player markers (PlayerTag,
/// health, hit counter) come from CharacterControllerAuthoring on the same object.
/// </summary>
[DisallowMultipleComponent]
public class FirstPersonCharacterAuthoring : MonoBehaviour
{
    public AuthoringKinematicCharacterProperties CharacterProperties = AuthoringKinematicCharacterProperties.GetDefault();
    public FirstPersonCharacterComponent Character = FirstPersonCharacterComponent.GetDefault();

    public class Baker : Baker<FirstPersonCharacterAuthoring>
    {
        public override void Bake(FirstPersonCharacterAuthoring authoring)
        {
            KinematicCharacterUtilities.BakeCharacter(this, authoring, authoring.CharacterProperties);

            var entity = GetEntity(TransformUsageFlags.Dynamic);
            AddComponent(entity, authoring.Character);
            AddComponent(entity, new FirstPersonCharacterControl());
        }
    }
}
