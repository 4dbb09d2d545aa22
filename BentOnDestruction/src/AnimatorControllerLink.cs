/*
 * Managed ECS component that ties an entity to scene-side Animator and Slider objects.
 */
using Unity.Entities;
using UnityEngine;
using UnityEngine.UI;

public class AnimatorControllerLink : IComponentData
{
    public Animator Value;
    public Slider slider;
    public bool syncTransform;
    public float destoryAfter;
}
