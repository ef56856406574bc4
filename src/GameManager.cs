/*
 * Scene-wide singleton that holds the pause state, the main player's avatar, the platform icons
 * and the DLC checks. Awake stores the instance, accepts decoded avatars only for the local
 * player's id, and mutes FMOD events while the app has lost focus. HotkeyManager is polled from
 * FixedUpdate, and also from Update while timeScale is zero, because Unity runs no fixed steps at
 * that scale.
 */
using System;
using UnityEngine;
using GameOverlay;

[AddComponentMenu("Scripts/Custom/GameManager")]
public class GameManager : MonoBehaviour
{
    public static Action<Texture2D> onMainPlayerAvatarChanged;

    public enum EVideoMoneySource
    {
        FreeCashShop,
        RaceResult,
    }

    public static GameManager instance { get; private set; }
	public bool gamePaused { get { return m_gamePaused; } }

	public static bool isInGarage
	{
		get { return States.current is GarageGUIState; }
	}

	public bool isUnityUIActive { get; set; }

    public Texture2D steamIcon;
    public Texture2D ps4Icon;
    public Texture2D xboxIcon;
    public Texture2D switchIcon;
    public Texture2D defaultAvatar;

    public static bool NightModeInstalled { get { return GameOverlay.Overlay.instance.IsDLCInstalled(DLCCode.NightMode); } }
    public static bool SwapsDLCInstalled { get { return GameOverlay.Overlay.instance.IsDLCInstalled(DLCCode.Swaps); } }

    static Texture2D m_mainPlayerAvatar;

    public static Texture2D GetMainPlayerAvatarNotNull()
    {
        // Falls back to the inspector-assigned defaultAvatar, which needs instance to have been
        // set in Awake.
        return m_mainPlayerAvatar == null ? instance.defaultAvatar : m_mainPlayerAvatar;
    }

    public static Texture2D mainPlayerAvatar
    {
        get { return m_mainPlayerAvatar; }
        set
        {
            // Listeners are notified only when the texture reference actually changes.
            if (m_mainPlayerAvatar != value)
            {
                m_mainPlayerAvatar = value;
                onMainPlayerAvatarChanged.Call(m_mainPlayerAvatar);
            }
        }
    }

    private float m_storedTimeScale;
    private bool m_gamePaused = false; //means ingame menu opened, so pause game

    public void SetGamePause(bool pause)
    {
        // The equality guard keeps a second pause call from overwriting the stored time scale with
        // 0, which would leave the game frozen after resume.
        if (m_gamePaused != pause)
        {
            m_gamePaused = pause;
            if (m_gamePaused)
            {
                m_storedTimeScale = Time.timeScale;
                Time.timeScale = 0f;
            }
            else
            {
                Time.timeScale = m_storedTimeScale;
            }
        }
    }

    void Awake()
    {
        instance = this;

        GameOverlay.Overlay.OnPlayerAvatarDecoded.Subscribe(GameEventFlag.Global, (e) =>
        {
            if(GameOverlay.Overlay.instance.player.id == e.userId)
            {
                mainPlayerAvatar = e.avatar;
            }
        });
        FocusState.onChanged += (focus) =>
        {
            FMODUnity.RuntimeManager.MuteAllEvents(!focus);
        };

    }

    public static float raceDisabledByPhysExplo_Time;

    void Update()
    {
        // Fixed steps stop at a zero time scale, so this keeps hotkeys working in the pause menu.
        if (Time.timeScale == 0f)
        {
            HotkeyManager.FixedUpdate();
        }
    }

    void FixedUpdate()
    {
        HotkeyManager.FixedUpdate();
    }

    public static void GameRestart()
    {
        GameLog.Print(AlertLevel.Notify, "System", "Restart game...");

        // Reapplies graphics settings and drops localization data before returning to StartState.
        DI.DependencyInjector.Resolve<GraphicsQuality>().ApplySettings();
        LocalizationService.ClearData();
        States.Change<StartState>();
    }

    public static void ClearAllGameData()
    {
        CryptoPlayerPrefs.DeleteAll();
    }

    public Texture2D GetPlatformIcon(GameOverlay.UserPlatform.Id platformId)
    {
        switch (platformId)
        {
            case GameOverlay.UserPlatform.Id.PS4: return ps4Icon;
            case GameOverlay.UserPlatform.Id.Xbox: return xboxIcon;
            case GameOverlay.UserPlatform.Id.Switch: return switchIcon;
        }

        // Any other platform id falls back to the Steam icon.
        return steamIcon;
    }
}
