/*
 * Feeds the night-quality spot shadow count into the SpotLightSettingsPass that must sit first in
 * the attached CustomPassVolume. The value is written once in Awake and then on any frame where it
 * differs.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

public class QChangeSpotShadows : MonoBehaviour
{
	private SpotLightSettingsPass m_spotLightSettings;
	
	private void Awake()
	{
		var customPassVolume = GetComponent<CustomPassVolume>();
		m_spotLightSettings = customPassVolume.customPasses[0] as SpotLightSettingsPass;
	
		Refresh(GraphicsQuality.nightSettings.spotShadows, true);
	}
	
	private void Update()
	{
		Refresh(GraphicsQuality.nightSettings.spotShadows);
	}
	
	private void Refresh(int value, bool force = false)
	{
		if (m_spotLightSettings.maximumSpotShdowsCount != value || force)
		{
			m_spotLightSettings.maximumSpotShdowsCount = value;
		}
	}
}
