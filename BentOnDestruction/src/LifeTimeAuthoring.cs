/*
 * Inspector field holding a frame count that is baked into LifeTime.
 */
using UnityEngine;

public class LifeTimeAuthoring : MonoBehaviour
{
    [Tooltip("The number of frames until the entity should be destroyed.")]
    public int Value;
}
