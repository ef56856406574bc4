/*
 * Sets every clip state of the sibling Animation component to one serialized speed, once, at
 * Start.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class AnimationSpeedController : MonoBehaviour
{
    [SerializeField]
    private float m_speed = 1;

    private void Start()
    {
        foreach (AnimationState state in GetComponent<Animation>())
        {
            state.speed = m_speed;
        }
    }
}
