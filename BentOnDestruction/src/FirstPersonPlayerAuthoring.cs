/*
 * Bakes a player GameObject into an entity with no transform. The entity links to its controlled
 * character's entity and carries FirstPersonPlayerInputs for the input system to fill.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;
 
[DisallowMultipleComponent]
public class FirstPersonPlayerAuthoring : MonoBehaviour
{
    public GameObject ControlledCharacter;

    public class Baker : Baker<FirstPersonPlayerAuthoring>
    {
        public override void Bake(FirstPersonPlayerAuthoring authoring)
        {
            var entity = GetEntity(TransformUsageFlags.None);
            AddComponent(entity, new FirstPersonPlayer
            {
                ControlledCharacter = GetEntity(authoring.ControlledCharacter, TransformUsageFlags.Dynamic),
            });
            // Added with default values. FirstPersonPlayerInputsSystem won't update until some
            // entity has both components.
            AddComponent<FirstPersonPlayerInputs>(entity);
        }
    }
}
