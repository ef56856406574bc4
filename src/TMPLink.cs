/*
 * Highlights the TextMeshPro link under the mouse pointer and reports clicks on it. Pointer enter
 * and exit only toggle a hover flag, and LateUpdate hit-tests the mouse each frame. A newly
 * hovered link is recolored after the mesh vertex data is snapshotted, and its colors are restored
 * from that snapshot when the pointer leaves the link or the object. A click raises onClickLink
 * with the link id, the link text and the mouse button number of the currently highlighted link.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using TMPro;

public class TMPLink : MonoBehaviour,IPointerEnterHandler,IPointerExitHandler, IPointerClickHandler
{
	[SerializeField] private Color32 m_hoverLinkColor = new Color32(0, 255, 0, 255);
	private int m_selectLink = -1;
	
	private TextMeshProUGUI m_TextMeshPro;
	private Camera m_camera;
	
	private bool m_isHoveringObject = false;
	
	private TMP_MeshInfo[] m_cachedMeshInfoVertexData;
	
	public event Action<string, string, int> onClickLink;
	
	void Awake()
	{	
		m_TextMeshPro = gameObject.GetComponent<TextMeshProUGUI>();
		
		var canvas = gameObject.GetComponentInParent<Canvas>();
		
		// TMP's hit test expects a null camera for a screen-space overlay canvas; other render
		// modes use the canvas world camera.
		if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
		{
			m_camera = null;
		}
		else
		{
			m_camera = canvas.worldCamera;
		}
	}
	
	
	private void LateUpdate()
	{
		if (m_isHoveringObject == true)
		{
			int linkIndex = TMP_TextUtilities.FindIntersectingLink(m_TextMeshPro, Input.mousePosition, m_camera);
            
			// The old highlight is restored before the snapshot below is retaken, so the new
			// snapshot holds the original colors rather than the hover color.
			if (m_selectLink >= 0 && m_selectLink != linkIndex)
			{
				ResetColorLink(m_selectLink);
				m_selectLink = -1;
			}
            
			if (linkIndex >= 0 && m_selectLink != linkIndex)
			{
				m_selectLink = linkIndex;
				// The snapshot must be taken before recoloring so that ResetColorLink can copy the
				// original vertex colors back.
				m_cachedMeshInfoVertexData = m_TextMeshPro.textInfo.CopyMeshInfoVertexData();
				SetColorLink(linkIndex, m_hoverLinkColor);
			}
		}
		else
		{
			if (m_selectLink >= 0)
			{
				ResetColorLink(m_selectLink);
				m_selectLink = -1;
			}
		}	
	}
	
	private void SetColorLink(int index, Color32 color)
	{
		if (index < 0 || index >= m_TextMeshPro.textInfo.linkInfo.Length) return; 

		var linkInfo = m_TextMeshPro.textInfo.linkInfo[index];
		
		for (int charIndex = 0; charIndex < linkInfo.linkTextLength; charIndex++)
		{
			int characterIndex = linkInfo.linkTextfirstCharacterIndex + charIndex;

			// Get the index of the material / sub text object used by this character.
			int meshIndex = m_TextMeshPro.textInfo.characterInfo[characterIndex].materialReferenceIndex;
			
			// Get the index of the first vertex of this character.
			int vertexIndex = m_TextMeshPro.textInfo.characterInfo[characterIndex].vertexIndex;
			
			// Get a reference to the vertex color
			Color32[] vertexColors = m_TextMeshPro.textInfo.meshInfo[meshIndex].colors32;
			

			// Each visible character is a quad of four vertices starting at vertexIndex, so all
			// four are set to tint the glyph evenly.
			vertexColors[vertexIndex + 0] = color;
			vertexColors[vertexIndex + 1] = color;
			vertexColors[vertexIndex + 2] = color;
			vertexColors[vertexIndex + 3] = color;
		}
		
		
		// Pushes the edited colors to the rendered mesh; the change does not appear until this
		// call.
		m_TextMeshPro.UpdateVertexData(TMP_VertexDataUpdateFlags.All);
	}
	
	private void ResetColorLink(int index)
	{
		if (index < 0 || index >= m_TextMeshPro.textInfo.linkInfo.Length) return; 
	
		var linkInfo = m_TextMeshPro.textInfo.linkInfo[index];
		
		for (int charIndex = 0; charIndex < linkInfo.linkTextLength; charIndex++)
		{
			int characterIndex = linkInfo.linkTextfirstCharacterIndex + charIndex;
			
			// Each index is checked against both the live mesh and the snapshot. If the text
			// changed size since the snapshot, the affected characters are skipped instead of
			// throwing.
			if (characterIndex < 0 || characterIndex >= m_TextMeshPro.textInfo.characterInfo.Length) continue;

			int meshIndex = m_TextMeshPro.textInfo.characterInfo[characterIndex].materialReferenceIndex;
			
			if (meshIndex < 0 || meshIndex >= m_TextMeshPro.textInfo.meshInfo.Length || meshIndex >= m_cachedMeshInfoVertexData.Length) continue;

			Color32[] vertexColors = m_TextMeshPro.textInfo.meshInfo[meshIndex].colors32;
			
			int vertexIndex = m_TextMeshPro.textInfo.characterInfo[characterIndex].vertexIndex;
			
			Color32[] cachedColors = m_cachedMeshInfoVertexData[meshIndex].colors32;

			if (vertexIndex < 0 || vertexIndex + 3 >= vertexColors.Length || vertexIndex + 3 >= cachedColors.Length) continue;

			vertexColors[vertexIndex + 0] = cachedColors[vertexIndex + 0];
			vertexColors[vertexIndex + 1] = cachedColors[vertexIndex + 1];
			vertexColors[vertexIndex + 2] = cachedColors[vertexIndex + 2];
			vertexColors[vertexIndex + 3] = cachedColors[vertexIndex + 3];
		}

		m_TextMeshPro.UpdateVertexData(TMP_VertexDataUpdateFlags.All);
	}
	
	public void OnPointerEnter(PointerEventData eventData)
	{
		m_isHoveringObject = true;
	}

	public void OnPointerExit(PointerEventData eventData) 
	{
		m_isHoveringObject = false;
	}
	
	public void OnPointerClick(PointerEventData eventData)
	{
		// Only a link that LateUpdate has highlighted can be clicked. The button enum is passed as
		// an int, for example 0 for left and 1 for right.
		if (m_selectLink >= 0 && m_selectLink < m_TextMeshPro.textInfo.linkInfo.Length) 
		{
			var linkInfo = m_TextMeshPro.textInfo.linkInfo[m_selectLink];
			onClickLink.Call(linkInfo.GetLinkID(), linkInfo.GetLinkText(), (int)eventData.button);
		}
	}
}
