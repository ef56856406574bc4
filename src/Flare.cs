/*
 * Renders a FlareData asset. At Start it attaches a MeshFilter and MeshRenderer to its GameObject
 * and copies the asset's shared mesh and material onto them. The FlareData setter refreshes those
 * components once they exist; before Start it only stores the value. Enabling or disabling this
 * component toggles the renderer, and destroying it removes both attached components.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class Flare : MonoBehaviour
{
    [SerializeField]
    private FlareData m_flareData;

    private MeshFilter   m_meshFilter   = null;
    private MeshRenderer m_meshRenderer = null;

    public FlareData FlareData
    {
        get => m_flareData;
        set
        {
            m_flareData = value;
            if (m_meshFilter != null)
            {
                if (m_flareData != null)
                {
                    m_meshFilter.sharedMesh       = m_flareData.Mesh;
                    m_meshRenderer.sharedMaterial = m_flareData.Material;
                }
                else
                {
                    m_meshFilter.sharedMesh       = null;
                    m_meshRenderer.sharedMaterial = null;
                }
            }
        }
    }

    private void Start()
    {
        // Components are created only when data is set at Start. A flare that starts with null
        // data gets none, and later setter calls then change nothing visible.
        if (m_meshFilter == null && m_flareData != null)
        {
            m_meshFilter          = gameObject.GetOrAddComponent<MeshFilter>();
            m_meshFilter.hideFlags = HideFlags.NotEditable;
            m_meshFilter.sharedMesh      = m_flareData.Mesh;

            m_meshRenderer = gameObject.GetOrAddComponent<MeshRenderer>();
            m_meshRenderer.hideFlags = HideFlags.NotEditable;
            m_meshRenderer.sharedMaterial = m_flareData.Material;
        }
    }

    private void OnEnable()
    {
        if (m_meshRenderer != null)
            m_meshRenderer.enabled = true;
    }

    private void OnDisable()
    {
        if (m_meshRenderer != null)
            m_meshRenderer.enabled = false;
    }

    private void OnDestroy()
    {
        if (m_meshFilter != null)
        {
            Destroy(m_meshRenderer);
            Destroy(m_meshFilter);
        }
    }
}
