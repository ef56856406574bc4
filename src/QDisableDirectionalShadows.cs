/*
 * Turns shadows of the attached HD light on or off each frame, calling EnableShadows only when the
 * wanted state changes.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

public class QDisableDirectionalShadows : MonoBehaviour
{
	private HDAdditionalLightData m_lightData;
	
	private bool m_shadows = true;
	
	/// <summary>
	/// Shadows stay on if the night setting allows them, if no DayNightController exists, or during
	/// daylight. Only night with that setting off turns them off.
	/// </summary>
	public bool nightSettingsShadows => GraphicsQuality.nightSettings.shadows || !DayNightController.instance || DayNightController.instance.IsDayLight;
	
	private void Awake()
	{
		m_lightData = GetComponent<HDAdditionalLightData>();

		Refresh(nightSettingsShadows, true);
	}
	
	private void Refresh(bool value, bool force = false)
	{
		if (value != m_shadows || force)
		{
			m_shadows = value;
			
			m_lightData.EnableShadows(m_shadows);
		}
	}
	
	private void Update()
	{
		Refresh(nightSettingsShadows);
	}
}
