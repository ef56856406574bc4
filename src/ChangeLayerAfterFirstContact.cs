/*
 * Moves a set of colliders to the "DoNotCar" layer once a rigidbody on the "LocalCar" layer hits
 * this object. Init must supply the list before any contact. The layer indices are looked up once
 * in Awake and kept in statics shared by every instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChangeLayerAfterFirstContact : MonoBehaviour
{
    private List<Collider> m_colliders;
    /// <summary>
    /// These hold layer indices from NameToLayer, not bit masks. -1 means not looked up yet.
    /// </summary>
    private static int DoNotCarLayerMask  = -1;
    private static int LocalCarLayerMask  = -1;

    private void Awake()
    {
        // NameToLayer also returns -1 for a missing layer, so in that case the lookup repeats in
        // every Awake.
        if (LocalCarLayerMask == -1)
        {
            LocalCarLayerMask = LayerMask.NameToLayer("LocalCar");
        }

        if (DoNotCarLayerMask == -1)
        {
            DoNotCarLayerMask  = LayerMask.NameToLayer("DoNotCar");
        }
    }

    private void OnCollisionEnter(Collision other)
    {
        // Only hits whose rigidbody sits on the LocalCar layer trigger the switch. Other contacts
        // leave the layers unchanged.
        if (other.rigidbody != null && other.rigidbody.gameObject.layer == LocalCarLayerMask)
        {
            SetLayer(DoNotCarLayerMask);
        }
    }

    public void Init(List<Collider> colliders)
    {
        m_colliders = colliders;
    }

    public void SetLayer(int layer)
    {
        foreach (Collider col in m_colliders)
        {
            col.gameObject.layer = layer;
        }
    }
}
