/*
 * Drives volumetrics on the attached HD camera from the night quality setting through the camera's
 * custom frame settings. The setting is forced once in Awake and afterwards applied only when it
 * changes.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

public class QDisableVolumetrics : MonoBehaviour
{
	private HDAdditionalCameraData m_additionalCameraData;
	private FrameSettingsOverrideMask m_frameSettingsOverrideMask;
	
	private bool m_volumetrics = true;
	
	private void Awake()
	{
		m_additionalCameraData = GetComponent<HDAdditionalCameraData>();

		// Custom rendering settings are switched on so that the camera's own frame settings,
		// edited in Refresh, take effect.
		m_additionalCameraData.customRenderingSettings = true;
		// The override mask is a struct, so it is copied out, edited and written back to the
		// camera data.
		m_frameSettingsOverrideMask = m_additionalCameraData.renderingPathCustomFrameSettingsOverrideMask;
		m_frameSettingsOverrideMask.mask[27u] = true;
		m_frameSettingsOverrideMask.mask[28u] = true;
		m_additionalCameraData.renderingPathCustomFrameSettingsOverrideMask = m_frameSettingsOverrideMask;

		Refresh(GraphicsQuality.nightSettings.volumetric, true);
	}
	
	private void Refresh(bool value, bool force = false)
	{
		if (m_volumetrics != value || force)
		{
			m_volumetrics = value;
			
			m_additionalCameraData.renderingPathCustomFrameSettings.SetEnabled(FrameSettingsField.Volumetrics, m_volumetrics);
		}
	}
	
	private void Update()
	{
		Refresh(GraphicsQuality.nightSettings.volumetric);
	}
}
