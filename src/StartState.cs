/*
 * Runs the start-up state. Entering it shows the start screen and starts a coroutine that prewarms
 * JSON caches, starts FMOD, loads dictionaries and track metadata, prepares the overlay player,
 * fetches the web config and, if that succeeds, syncs game data. The first complete run sets
 * m_isInitialized, so a later entry with a ready overlay only reruns OnPostStart. OnPostStart
 * waits up to WAIT_INVATION_TIMEOUT seconds for invitation handling, then either auto-joins
 * multiplayer or switches to GarageGUIState.
 */
using DI;
using GameOverlay;
using SimpleJSON;
using System.Collections;
using UnityEngine;

[AddComponentMenu("Scripts/States/Start")]
public class StartState : BaseGameState
{
    const float WAIT_INVATION_TIMEOUT = 30; // sec
    public static bool m_saveEnded = true;
    bool m_isInitialized;

    public GameObject prefabScreen;

    public override void OnInit()
    {
        base.OnInit();
        DependencyInjector.MakeDependenciesInjected(this);
    }

    public override void OnEnter()
    {
        base.OnEnter();

        UIStartScreen.StartShowing(prefabScreen);
        UIStartScreen.SetStatusText(LocalizationKeys.Loading.Localized());

        _ = StartCoroutine(Initialization());
    }

    IEnumerator Initialization()
    {
        // A repeat entry skips all setup only while the overlay is ready; otherwise the full
        // sequence runs again.
        if (m_isInitialized && GameOverlay.Overlay.IsReady())
        {
            yield return OnPostStart();
            yield break;
        }

        WebConfigManager.UpdateWebConfigMask(UserPlatform.ToMask(Overlay.GetPlatform()));

        yield return null;

        yield return JSON.PrewarmCache(8000, 1050, 36200, 500);

        yield return null;

        float startFmodTime = Time.realtimeSinceStartup;
        yield return InitFMOD();
        float initFmodTime = Time.realtimeSinceStartup - startFmodTime;
        GameLog.Print(AlertLevel.Notify, "System", $"FMOD init time: {initFmodTime} s", null);

        DependencyInjector.Resolve<XMLDictionariesManager>().Initialize();
        yield return null;

        yield return TrackLayout.Data.TrackMetaDB.Initialize();

        yield return Overlay.PreparePlayer();

        // Stops with the error text on screen. m_isInitialized stays false and no state change is
        // requested.
        if (!GameOverlay.Overlay.IsReady())
        {
            UIStartScreen.SetStatusText("Fatal error: failed to init Overlay!");
            yield break;
        }

        Overlay.InitAnalyticsService();
        GameOverlay.IGameOverlay api = Overlay.instance;
        GameLog.Print(AlertLevel.Notify, "System", $"Started: {api.GetType().Name}: {api.player.nickName} id: {api.player.id}", null);

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        DependencyInjector.Resolve<DB.BaseModel>().ApplyWebStore();

        UIStartScreen.SetStatusText(LocalizationKeys.loading_steam.Localized());

        yield return WebConfigManager.TryInit();

        StatsManager.Init();

        if (WebConfigManager.status == QueryResultStatus.SUCCESS)
        {
            var startTime = Time.unscaledTime;
            UIStartScreen.SetStatusText(LocalizationKeys.loading_sync.Localized());
            yield return GameSync.Sync();

            // Waits only while a language metadata request is pending, and for at most 5 unscaled
            // seconds from the start of the sync.
            while (LocalizationService.languageMetaRequested && !LocalizationService.languageMetaResolved)
            {
                if (Time.unscaledTime > startTime + 5)
                    break;

                yield return null;
            }
        }

        UIStartScreen.SetStatusText(LocalizationKeys.Loading.Localized());

        NetworkChat.Initialize();

        GameEvents.GameEngineStart();
        ModelValidator.ValidateModel();
        yield return OnPostStart();

        // Set only after OnPostStart has asked for the next state or for multiplayer entry.
        m_isInitialized = true;

        AnalyticsService.LogLaunchGame();

        UIGeneralSettingsContext.ResetVSyncIfNeed();

        GameInput.InputManager.CheckIsNeedDisableVSync();
    }

    private IEnumerator InitFMOD()
    {
        // The value is discarded; the property is read only to touch the runtime before events are
        // muted to match window focus.
        _ = FMODUnity.RuntimeManager.StudioSystem;
        FMODUnity.RuntimeManager.MuteAllEvents(!FocusState.IsActive);
        yield return null;
    }

    IEnumerator OnPostStart()
    {
        var timeOut = Time.realtimeSinceStartup + WAIT_INVATION_TIMEOUT;
        // While processing is still pending, at least one frame passes before the timeout is
        // checked.
        while (!Overlay.instance.DoneProcessingInvitation)
        {
            yield return null;
            if (Time.realtimeSinceStartup > timeOut)
                break;
        }
        yield return null;

        if (SyncMultiplayer.NetworkController.NeedAutoJoin())
        {
            SyncMultiplayer.NetworkController.TryEnterToMultiplayer(contextOwner, needLock: false);
            yield break;
        }

        yield return null;
        States.Change<GarageGUIState>();
    }
}
