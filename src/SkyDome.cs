/*
 * Resets this object's world rotation to identity after each frame's updates.
 */
using UnityEngine;

public class SkyDome : MonoBehaviour
{
    private Transform m_transform;

    private void Awake()
    {
        m_transform = transform;
    }

    private void LateUpdate()
    {
        m_transform.rotation = Quaternion.identity;
    }
}
