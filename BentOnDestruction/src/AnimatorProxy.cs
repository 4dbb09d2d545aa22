/*
 * Managed class component letting an entity hold an Animator reference.
 */
using Unity.Entities;
using UnityEngine;

public class AnimatorProxy : IComponentData
{
    public Animator Value;
}
