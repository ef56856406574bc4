/*
 * Converts the shared material of this object's MeshRenderer to the HDRP decal shader on Start. It
 * sets decal blend values, base color and keywords, and leaves materials already using that shader
 * alone.
 */
using UnityEngine;


public class ReplaceDecalMaterial : MonoBehaviour
{
    private static Shader m_HDRPDecalShader;
	
	/// <summary>
	/// The shader is looked up once and cached in a static field shared by all instances; a failed
	/// lookup is retried on the next access.
	/// </summary>
	static Shader HDRPDecalShader
    {
		get
		{
            if (m_HDRPDecalShader == null)
                m_HDRPDecalShader = Shader.Find("HDRP/Decal");
            return m_HDRPDecalShader;
        }
    }

    public void Start()
    {
        var renderer = GetComponent<MeshRenderer>();
        if (renderer != null)
        {
            // The shared material is edited, so every renderer using it changes, and the shader
            // check stops later instances from repeating the work.
            var m = renderer.sharedMaterial;
            if (m.shader != HDRPDecalShader)
            {
                m.hideFlags = HideFlags.None;
                m.shader = HDRPDecalShader;
                m.SetFloat("_DecalBlend", 1);
                m.SetFloat("_MaskBlendSrc", 0);
                m.SetColor("_BaseColor", Color.white);
                m.EnableKeyword("_ALBEDOCONTRIBUTION");
                m.EnableKeyword("_COLORMAP");
                m.EnableKeyword("_NORMALMAP");
                // The mask map keyword follows whether the material has a _MaskMap texture.
                if (m.GetTexture("_MaskMap") != null) m.EnableKeyword("_MASKMAP");
                else m.DisableKeyword("_MASKMAP");
                m.DisableKeyword("_EMISSIVEMAP");
            }
        }
    }
}
