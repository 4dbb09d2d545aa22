/*
 * Inspector settings for a bullet, read by BulletBaker.
 */
using UnityEngine;
using Unity.Entities;

public class BulletAuthoring : MonoBehaviour
{
    public GameObject BulletPrefab;
    public int Damage = 1;
    public float Radius = 0.5f;
    public float Mass = 1f;
}
