using UnityEngine;

// Gives the materials of the renderer on the same object as this renderer's own copies, made once and
// kept, so that customising one car does not repaint every car that shares the material asset.
[DisallowMultipleComponent]
public class MaterialAccessor : MonoBehaviour
{
    private Renderer m_renderer;
    private Material[] m_materials;

    private Renderer targetRenderer
    {
        get
        {
            if (m_renderer == null)
            {
                m_renderer = GetComponent<Renderer>();
            }
            return m_renderer;
        }
    }

    public int materialsCount
    {
        get
        {
            Renderer renderer = targetRenderer;
            return renderer != null ? renderer.sharedMaterials.Length : 0;
        }
    }

    public Material GetMaterial(int index)
    {
        Renderer renderer = targetRenderer;
        if (renderer == null || index < 0)
        {
            return null;
        }

        if (m_materials == null || m_materials.Length != renderer.sharedMaterials.Length)
        {
            // reading materials makes the renderer's own copies of the shared ones
            m_materials = renderer.materials;
        }

        return index < m_materials.Length ? m_materials[index] : null;
    }

    // forget the copies, e.g. after the renderer was given new materials
    public void Refresh()
    {
        m_materials = null;
    }
}
