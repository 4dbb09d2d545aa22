using System;
using UnityEngine;

/// <summary>
/// Raises OnDestroy when its object is disabled or destroyed (a destroyed object is disabled
/// first), so counters can drop it.
/// </summary>
public class Objective : MonoBehaviour
{
    public bool isTarget;

    public event Action<Objective> OnDestroy;

    private void OnDisable()
    {
        OnDestroy?.Invoke(this);
    }
}
