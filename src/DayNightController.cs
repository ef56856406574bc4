using System;
using UnityEngine;

// Day or night on the scene: the sun's light; a change is allowed once the last one
// has had time to settle. The player's car turns its headlights on at night.
public class DayNightController : MonoBehaviour
{
	private const float CHANGE_TIMEOUT = 1f;

	public static DayNightController instance { get; private set; }

	private Light m_sun;
	private float m_lastChangeTime = float.NegativeInfinity;

	public event Action<bool> onDayNightChanged;

	public bool IsDayLight { get; private set; } = true;

	// the first mode has been applied
	public bool isReady { get; private set; }

	public bool isTimeoutToChangeModeOver => Time.unscaledTime - m_lastChangeTime >= CHANGE_TIMEOUT;

	public static DayNightController GetOrCreate()
	{
		if (instance == null)
		{
			var go = new GameObject("DayNightController");
			instance = go.AddComponent<DayNightController>();
		}
		return instance;
	}

	private void Awake()
	{
		instance = this;
		var sun = new GameObject("Sun");
		sun.transform.SetParent(transform, false);
		sun.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
		m_sun = sun.AddComponent<Light>();
		m_sun.type = LightType.Directional;
	}

	private void Start()
	{
		if (!isReady)
		{
			SetDayNightMode(IsDayLight);
		}
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	// a new scene's lighting is being set up: what waits for the mode waits until it is set again
	public void BeginSceneChange()
	{
		isReady = false;
	}

	public void SetDayNightMode(bool isDay)
	{
		bool changed = IsDayLight != isDay || !isReady;
		IsDayLight = isDay;
		m_lastChangeTime = Time.unscaledTime;
		if (m_sun != null)
		{
			m_sun.intensity = isDay ? 1f : 0.05f;
			m_sun.color = isDay ? Color.white : new Color(0.6f, 0.7f, 1f);
		}
		isReady = true;
		if (!changed)
		{
			return;
		}
		if (PlayerCarControl.instance != null && PlayerCarControl.instance.car != null)
		{
			PlayerCarControl.instance.car.SetHeadlightsEnabled(!isDay, false);
		}
		onDayNightChanged?.Invoke(isDay);
	}
}
