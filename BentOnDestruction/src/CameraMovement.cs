/*
 * Moves the camera in a straight line toward or away from the world origin, reversing at fixed
 * distance limits.
 */
using UnityEngine;

public class CameraMovement : MonoBehaviour
{
    static float TooClose = 3f;
    static float TooFar = 500f;

    static float SpeedFactor = 1.0f;

    Vector3 m_direction;

    void Start()
    {
        m_direction = transform.position.normalized;
    }

    void Update()
    {
        float distanceToCenter = transform.position.magnitude;
        // Once past 500 or inside 3 units, the direction flips, so the camera bounces between
        // these bounds.
        if (distanceToCenter >= TooFar || distanceToCenter <= TooClose)
        {
            m_direction = -m_direction;
        }
        // Speed is proportional to distance, so at 100 units it moves 100 units per second.
        Vector3 deltaPos = SpeedFactor * distanceToCenter * Time.deltaTime * m_direction;

        transform.Translate(deltaPos, Space.World);
    }
}
