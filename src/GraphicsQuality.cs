using System;
using System.Collections.ObjectModel;
using DI;
using PrefsModels;
using UnityEngine;

// The scene object that holds the graphics options over the saved GraphicSettings: each level is read and
// written through here, smoke changes are announced at once (tyre smoke emitters), and ApplySettings puts
// the screen mode and resolution into effect and works out the night-lighting budget (nightSettings) that
// the night scene's lights read. The saved options are applied once the save is loaded (Overlay.OnReady).
public class GraphicsQuality : MonoBehaviour
{
	// what the night lighting may cost, from the shadow and fog levels
	public class NightSettings
	{
		public bool shadows = true;
		public int spotShadows = 4;
		public bool volumetric = true;
	}

	private const int SMOKE_ON_LEVEL = 2;

	public static NightSettings nightSettings { get; private set; } = new NightSettings();

	// the new smoke level (0 = no smoke)
	public event Action<int> OnSmokeLevelChange;

	private GamePrefs m_prefs;

	private void Awake()
	{
		GameOverlay.Overlay.OnReady += ApplySettings;
	}

	private void OnDestroy()
	{
		GameOverlay.Overlay.OnReady -= ApplySettings;
	}

	public GraphicSettings settings
	{
		get
		{
			if (m_prefs == null)
				m_prefs = DependencyInjector.Resolve<GamePrefs>();
			return m_prefs.graphics;
		}
	}

	public int antiAliasing { get => settings.antiAliasing; set => settings.antiAliasing = value; }
	public int textureQuality { get => settings.textureQuality; set => settings.textureQuality = value; }
	public int anisoLevel { get => settings.anisoLevel; set => settings.anisoLevel = value; }
	public int lod { get => settings.lod; set => settings.lod = value; }
	public int volumetricFog { get => settings.volumetricFog; set => settings.volumetricFog = value; }
	public int shadows { get => settings.shadows; set => settings.shadows = value; }
	public int ao { get => settings.ao; set => settings.ao = value; }
	public int bloom { get => settings.bloom; set => settings.bloom = value; }
	public int motionBlur { get => settings.motionBlur; set => settings.motionBlur = value; }
	public int vSync { get => settings.vSync; set => settings.vSync = value; }

	public bool fullscreen
	{
		get => settings.fullscreen != 0;
		set => settings.fullscreen = value ? 1 : 0;
	}

	public GraphicSettings.ResolutionInfo resolution
	{
		get => settings.resolution;
		set => settings.resolution = value;
	}

	public ReadOnlyCollection<GraphicSettings.ResolutionInfo> supportedResolutionList
	{
		get => settings.supportedResolutionsList;
	}

	public int smokeLevel
	{
		get => settings.smokeLevel;
		set
		{
			if (settings.smokeLevel == value)
				return;
			settings.smokeLevel = value;
			OnSmokeLevelChange?.Invoke(value);
		}
	}

	public bool smokeEnabled
	{
		get => smokeLevel > 0;
		set => smokeLevel = value ? SMOKE_ON_LEVEL : 0;
	}

	// 0..1 in the settings screen
	public float opponentSmokeOpacity
	{
		get => settings.opponentSmokeOpacity / 100f;
		set => SetOpacity(value, true);
	}

	public float playerSmokeOpacity
	{
		get => settings.playerSmokeOpacity / 100f;
		set => SetOpacity(value, false);
	}

	public bool compressVinyls
	{
		get => settings.compressVinyls != 0;
		set => settings.compressVinyls = value ? 1 : 0;
	}

	private void SetOpacity(float value, bool opponent)
	{
		float percent = Mathf.Clamp01(value) * 100f;
		if (opponent)
			settings.opponentSmokeOpacity = percent;
		else
			settings.playerSmokeOpacity = percent;
		// the emitters read both opacities when told about smoke
		OnSmokeLevelChange?.Invoke(smokeLevel);
	}

	// the index of the resolution in the supported list (the nearest smaller one if it is not listed)
	public int GetResolutionIndex(GraphicSettings.ResolutionInfo info)
	{
		ReadOnlyCollection<GraphicSettings.ResolutionInfo> list = supportedResolutionList;
		int index = 0;
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].Equals(info))
				return i;
			if (list[i].width <= info.width && list[i].height <= info.height)
				index = i;
		}
		return index;
	}

	// the average of the quality options, 0..1 (the settings screen's overall slider)
	public float GetOverallLevel()
	{
		float sum = Normalized(antiAliasing, 3) + Normalized(textureQuality, 3) + Normalized(anisoLevel, 3) + Normalized(lod, 3)
			+ Normalized(volumetricFog, 1) + Normalized(shadows, 3) + Normalized(ao, 3) + Normalized(bloom, 3) + Normalized(motionBlur, 3);
		return sum / 9f;
	}

	private static float Normalized(int level, int max)
	{
		return Mathf.Clamp01(level / (float)max);
	}

	public void ApplySettings()
	{
		GraphicSettings graphics = settings;
		GraphicSettings.ResolutionInfo res = graphics.resolution;
		if (res != null && res.width > 0 && res.height > 0)
			Screen.SetResolution(res.width, res.height, graphics.fullscreen != 0);
		else
			Screen.fullScreen = graphics.fullscreen != 0;

		nightSettings = new NightSettings
		{
			shadows = graphics.shadows >= 2,
			spotShadows = graphics.shadows <= 0 ? 0 : 1 << (graphics.shadows - 1),
			volumetric = graphics.volumetricFog > 0
		};
		GameLog.Print(AlertLevel.Notify, "System", $"Graphics applied: {res}, fullscreen {graphics.fullscreen != 0}, vsync {graphics.vSync}, shadows {graphics.shadows}");
	}
}
