/*
 * Bakes a view GameObject into an entity that holds a FirstPersonCharacterView pointing at its
 * character's entity. This only happens when the view is a direct child of that character.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;
 
[DisallowMultipleComponent]
public class FirstPersonCharacterViewAuthoring : MonoBehaviour
{
    public GameObject Character;

    public class Baker : Baker<FirstPersonCharacterViewAuthoring>
    {
        public override void Bake(FirstPersonCharacterViewAuthoring authoring)
        {
            // Parenting is checked first. If it doesn't match, an error is logged and the method
            // returns before anything is added, so the view gets no FirstPersonCharacterView.
            if (authoring.transform.parent != authoring.Character.transform)
            {
                Debug.LogError("ERROR: the Character View must be a direct 1st-level child of the character authoring GameObject. Conversion will be aborted");
                return;
            }

            // Both entities use Dynamic so their transforms are kept at runtime.
            var entity = GetEntity(TransformUsageFlags.Dynamic);
            AddComponent(entity, new FirstPersonCharacterView
            {
                CharacterEntity = GetEntity(authoring.Character, TransformUsageFlags.Dynamic),
            });
        }
    }
}
