using GameOverlay;
using PrefsModels;
using Steamworks;
using UnityEngine;

// The object that lives as long as the game: it starts the platform overlay and opens the saves, runs the
// overlay callbacks, the deferred saves and the web session every frame, counts the time in game, passes the
// window focus on, hides the race UI on demand, and at quit tells the game to stop and writes the saves.
public class KeepAliveManager : MonoBehaviour
{
	private const float TIME_IN_GAME_SAVE_PERIOD = 60f;

	private static KeepAliveManager m_instance;
	private static bool m_isUIHidden;

	private GamePrefs m_prefs;
	private float m_timeInGameRemainder;
	private float m_nextTimeInGameSave;
	private bool m_stopped;

	public static KeepAliveManager instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = FindObjectOfType<KeepAliveManager>();
				if (m_instance == null)
					m_instance = new GameObject(nameof(KeepAliveManager)).AddComponent<KeepAliveManager>();
			}
			return m_instance;
		}
	}

	// the race UI is hidden (photo and replay views, the PS4 swipe)
	public static bool isUIHidden
	{
		get { return m_isUIHidden; }
	}

	// quits the game: the saves are written as it stops
	public static void Quit()
	{
		GameLog.Print(AlertLevel.Notify, "System", "Quit");
		Application.Quit();
	}

	// hides or shows the race UI; true if it is hidden now
	public static bool ToggleUIInRaceMode()
	{
		SetUIVisible(m_isUIHidden);
		return m_isUIHidden;
	}

	public static void SetUIVisible(bool visible)
	{
		m_isUIHidden = !visible;
		UICommon.instance.canvas.enabled = visible;
		ChatManager.SetVisible(visible);
	}

	private void Awake()
	{
		if (m_instance != null && m_instance != this)
		{
			Destroy(gameObject);
			return;
		}
		m_instance = this;
		DontDestroyOnLoad(gameObject);

		// the overlay starts with the game (again when a quit has shut it down)
		if (!Overlay.IsReady() || !SteamClient.IsValid)
			Overlay.Create();
		BasePrefsModel.InitSaveSystem();

		// the console vars kept in game.cfg, the save system's (RestoreBackup) among them, before the game reads them
		// (its commands run at the engine start)
		GameConsole.PreLoad();
	}

	private void Update()
	{
		if (m_stopped)
			return;

		SteamOverlay overlay = Overlay.instance;
		if (overlay != null && SteamClient.IsValid)
			overlay.Update();

		BasePrefsModel.UpdateDefferedSaves();
		GameSync.Update();
		CountTimeInGame();
	}

	private void CountTimeInGame()
	{
		GamePrefs prefs = readyPrefs;
		if (prefs == null)
			return;

		m_timeInGameRemainder += Time.unscaledDeltaTime;
		if (m_timeInGameRemainder >= 1f)
		{
			long seconds = (long)m_timeInGameRemainder;
			m_timeInGameRemainder -= seconds;
			prefs.stats.timeInGame += seconds;
		}
		if (Time.realtimeSinceStartup >= m_nextTimeInGameSave)
		{
			if (m_nextTimeInGameSave > 0f)
				prefs.stats.Save();
			m_nextTimeInGameSave = Time.realtimeSinceStartup + TIME_IN_GAME_SAVE_PERIOD;
		}
	}

	// the scene's GamePrefs once it has loaded the save
	private GamePrefs readyPrefs
	{
		get
		{
			if (m_prefs == null)
				m_prefs = FindObjectOfType<GamePrefs>();
			return m_prefs != null && m_prefs.ready ? m_prefs : null;
		}
	}

	// the game is gone (the player restarts it): what is left to save is written to its own folder
	private void OnDestroy()
	{
		if (m_instance == this)
			BasePrefsModel.SaveAllQueries(true);
	}

	private void OnApplicationFocus(bool focus)
	{
		FocusState.SetFocus(focus);
	}

	private void OnApplicationQuit()
	{
		if (m_stopped)
			return;
		m_stopped = true;

		GameEvents.OnGameEngineStop.Invoke(new GameEvents.EventInfo());
		GameConsole.Save();
		GamePrefs prefs = readyPrefs;
		if (prefs != null)
			prefs.stats.Save();
		BasePrefsModel.SaveAllQueries(true);

		SteamOverlay overlay = Overlay.instance;
		if (overlay != null && SteamClient.IsValid)
			overlay.Shutdown();
	}
}
