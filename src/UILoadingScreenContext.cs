/*
 * Fills the loading screen shown before a race. OnActivate resets state, picks the next hint and
 * runs FillInfo, which branches on whether a network race is running. The network paths fill
 * league, player and opponent data, the local path fills mode, result and cup norms, and both fill
 * track and car data through shared helpers. Assigning m_trackIconName loads the track preview
 * texture, which OnDeactivate releases through UnloadResources. SetLoadedAndShowContinuePlay waits
 * for a caller condition, then either continues automatically or sets loaded so that Continue or
 * Cancel raises ContinueClickEvent.
 */
using PelvaLix;
using System.Collections;
using UnityEngine;
using System;
using DI;
using GameInput;
using DB;
using DB.Meta;
using static LocalizationKeys;
using Binding;
using Binding.Unity;
using System.Collections.Generic;
using Binding.Base;
using GameOverlay;
using TrackLayout.Behaviours;
using System.Reflection;

[GameHotkeyBlocker]
[AudioFXBlocker]
public class UILoadingScreenContext : BaseBindingBehaviourTarget
{
    /// <summary>
    /// Upper bound for hint numbers; GetHintName cycles from 1 up to this value.
    /// </summary>
    [SerializeField]
    int m_maxHintNumber = 20;

    public readonly Property<int> modeType = new IntProperty();
    public readonly Property<string> modeTime = new StringProperty();
    public readonly Property<string> yourResult = new StringProperty();
    public readonly Property<string> modeName = new StringProperty();

    public readonly Property<bool> isNetworkRace = new BoolProperty();
    public readonly Property<int> raceMode = new IntProperty();
    public readonly Property<bool> visibleCups = new BoolProperty();
    public readonly Property<bool> visibleXDS = new BoolProperty();
    public readonly Property<string> hintName = new StringProperty();
    public readonly Property<string> pointsTitle = new StringProperty();
    public readonly Property<string> cup1Data = new StringProperty();
    public readonly Property<string> cup1Cost = new StringProperty();
    public readonly Property<string> cup2Data = new StringProperty();
    public readonly Property<string> cup2Cost = new StringProperty();
    public readonly Property<string> cup3Data = new StringProperty();
    public readonly Property<string> cup3Cost = new StringProperty();

    public readonly Property<string> trackName = new StringProperty();
    public readonly TextureProperty trackIcon = new TextureProperty();
    public readonly Property<string> carName = new StringProperty();
    public readonly Property<string> profileName = new StringProperty();
    /// <summary>
    /// Shared by every FillCarInfo call, so a later call, such as the opponent's, overwrites an
    /// earlier one's icon.
    /// </summary>
    public readonly StringProperty setupIcon = new StringProperty(null);

    public readonly Property<bool> loaded = new BoolProperty();

    public readonly Property<string> leagueName = new StringProperty();
    public readonly Property<string> attackerName = new StringProperty();
    public readonly Property<string> defenderName = new StringProperty();
    public readonly Property<string> attackerRating = new StringProperty();
    public readonly Property<string> defenderRating = new StringProperty();
    public readonly Property<string> defenderCarName = new StringProperty();
    public readonly Property<string> defenderProfileName = new StringProperty();

    public readonly BoolProperty isReverse = new BoolProperty();

    /// <summary>
    /// Its parent object is shown only when a track layout is available to preview.
    /// </summary>
    public GameObject minimapNode;

    /// <summary>
    /// When set, WaitAndContinuePlay raises ContinueClickEvent itself instead of enabling the
    /// Continue prompt.
    /// </summary>
    public bool autoContinue;

    /// <summary>
    /// Highest league number; a replay's leagueId becomes a display number as MaxLeague - leagueId
    /// + 1.
    /// </summary>
    public const int MaxLeague = 5;

    [Dependency]
    DB.BaseModel m_model;
    [Dependency]
    GamePrefs m_prefs;
    [Dependency]
    MultiplayerManager m_multiplayerManager;

    string m_tmpTrackIconName;
    /// <summary>
    /// Loading happens only on a change, so assigning the same name twice does not reload the
    /// texture.
    /// </summary>
    string m_trackIconName
    {
        get => m_tmpTrackIconName;
        set
        {
            if(m_tmpTrackIconName != value)
            {
                m_tmpTrackIconName = value;
                LoadResources();
            }
        }
    }

    int m_hintIndex;

    private UnityEngine.Coroutine m_waitAndContinuePlayCoroutine;

    public System.Action ContinueClickEvent;

    /// <summary>
    /// Ignored until loaded is set, so the player cannot continue before WaitAndContinuePlay
    /// finishes.
    /// </summary>
    public void OnContinueClick()
    {
        if (loaded.value)
        {
            ContinueClickEvent.Call();
        }
    }

    [GameHotkey(ActionType.NavCancelBtnB)]
    public void OnCancel()
    {
        if (loaded.value)
        {
            ContinueClickEvent.Call();
        }
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        isReverse.value = false;
        FillInfo();
        // loaded starts false on every activation, and WaitAndContinuePlay is what sets it.
        loaded.value = false;
        hintName.value = GetHintName();

        SoundController.PlayMusic(JukeBox.MusicSignal.Silence);

        UISpinner.Hide();
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();

        if(m_waitAndContinuePlayCoroutine != null)
        {
            StopCoroutine(m_waitAndContinuePlayCoroutine);
            m_waitAndContinuePlayCoroutine = null;
        }

        UnloadResources();

        // Drops the owner's cached entry stored under this object's name.
        owner.ClearFromCache(name);
    }

    static string GetCupDimmyNormAsString(RaceMode mode)
    {
        // Only TimeAttack passes true to CupNormToString; every other mode passes false.
        return mode == RaceMode.TimeAttack ? UIUtils.CupNormToString(true) : UIUtils.CupNormToString(false);
    }

    void FillInfo()
    {
        isNetworkRace.value = m_multiplayerManager.isInNetworkRace;
        if (m_multiplayerManager.isInNetworkRace)
        {
            visibleCups.value = false;
            // raceMode values: 1 for training, 2 for qualification, 3 for battle, replay and top
            // replay; the local path uses 0, or 4 for dyno. Any other state leaves raceMode and
            // the race details as they were.
            switch (m_multiplayerManager.currentState)
            {
                case MultiplayerManager.EMultiplayerState.TrainingRace:
                    raceMode.value = 1;
                    FillNetworkRaceInfo();
                    break;

                case MultiplayerManager.EMultiplayerState.QualificationRace:
                    raceMode.value = 2;
                    FillNetworkRaceInfo();
                    break;

                case MultiplayerManager.EMultiplayerState.BattleRace:
                case MultiplayerManager.EMultiplayerState.Replay:
                    raceMode.value = 3;
                    FillNetworkRaceInfo();
                    break;

                case MultiplayerManager.EMultiplayerState.TopReplay:
                    raceMode.value = 3;
                    // Top replays take every detail from the replay record rather than from the
                    // current league and user.
                    FillNetworkRaceInfo(m_multiplayerManager.GetCurrentTopReplay());
                    break;
            }
        }
        else
        {
            visibleCups.value = true;
            raceMode.value = 0;
            FillLocalRaceInfo();
        }
    }

    void FillNetworkRaceInfo(TopReplay topReplay)
    {
        // Without a replay record, it falls back to the current-league overload so the screen is
        // still filled.
        if(topReplay == null)
        {
            Debug.LogError("UILoadingScreenContext::FillNetworkRaceInfo(): topReplay is null.");
            FillNetworkRaceInfo();
            return;
        }

        int carId = topReplay.userData.carId;
        int profileId = topReplay.userData.profileId;

        var scene = topReplay.mapInfo.mapName;
        // The track is looked up by matching its scene against the map's scene name.
        Track track = m_model.QueryAll<Track>().Find(t => t.scene == scene);

        FillTrackInfo(track.id);

        FillCarInfo(carId, profileId, this.carName, this.profileName);

        int defenderCarId = topReplay.oppData.carId;
        int defenderProfileId = topReplay.oppData.profileId;
        FillCarInfo(defenderCarId, defenderProfileId, this.defenderCarName, this.defenderProfileName);

        if (topReplay.leagueId == 0)
        {
            leagueName.value = multiplayer_top_best.Localized();
        }
        else
        {
            // With MaxLeague 5, leagueId 1 shows league 5 and leagueId 5 shows league 1; leagueId
            // 0 uses the top-best caption above instead.
            var league = (MaxLeague - topReplay.leagueId + 1).ToString();
            leagueName.value = league_caps.Localized() + " " + mp_league_.AddLocalized(league);
        }

        attackerName.value = topReplay.userName;
        // A null rating shows the no-rating text instead of a number.
        attackerRating.value = topReplay.userElo != null ? topReplay.userElo.Value.ToString() : mp_no_rating.Localized();

        defenderName.value = topReplay.oppName;
        defenderRating.value = topReplay.oppElo != null ? topReplay.oppElo.Value.ToString() : mp_no_rating.Localized();
    }

    void FillNetworkRaceInfo()
    {
        int carId = m_prefs.globals.lastCarId;
        // The car is the last one used, with the profile stored for that car in car settings.
        int profileId = m_prefs.carSettings.GetProfileIdForCar(carId);

        var scene = m_multiplayerManager.currentLeague.clientSettings.mapName;
        Track track = m_model.QueryAll<Track>().Find(t => t.scene == scene);

        FillTrackInfo(track.id);

        FillCarInfo(carId, profileId, this.carName, this.profileName);

        var oppGhost = m_multiplayerManager.GetOpponentGhost();
        // Opponent car fields keep their old values when there is no opponent ghost, and so do
        // opponent name and rating when there is no current opponent.
        if(oppGhost != null)
        {
            int defenderCarId = oppGhost.settings.carId;
            int defenderProfileId = oppGhost.settings.profileId;
            FillCarInfo(defenderCarId, defenderProfileId, this.defenderCarName, this.defenderProfileName);
        }

        leagueName.value = league_caps.Localized() + " " + LocalizationService.Localize(m_multiplayerManager.currentLeague.name);

        var user = m_multiplayerManager.currentUser;
        attackerName.value = user.nickname;
        attackerRating.value = user.elo != null ? user.elo.Value.ToString() : mp_no_rating.Localized();

        var opp = m_multiplayerManager.currentOpponent;
        if (opp != null)
        {
            defenderName.value = opp.nickname;
            defenderRating.value = opp.elo.ToString();
        }
    }

    void FillLocalRaceInfo()
    {
        int carId = m_prefs.globals.lastCarId;
        int profileId = m_prefs.carSettings.GetProfileIdForCar(carId);

        var trackId = m_prefs.globals.lastTrackId;

        var raceMode = RaceMode.Drift;

        var loadState = States.State<LoadRaceState>();
        // The current LoadRaceState's mode wins; without one, the last mode played on this track
        // is used, so the Drift default is always replaced.
        raceMode = loadState != null ? loadState.currentRaceMode : m_prefs.stats.GetLastRaceModeForTrack(trackId);
        
        modeType.value = (int)raceMode;
        modeName.value = UIUtils.GetRaceModeLocalizedName(raceMode);
        bool isDynoMode = raceMode == RaceMode.Dyno;
        // Cups are shown for every mode except dyno and the other modes listed here.
        visibleCups.value = !isDynoMode && raceMode != RaceMode.Freeride && raceMode != RaceMode.NetworkFreeride && raceMode != RaceMode.XDS && raceMode != RaceMode.HalloweenEvent && raceMode != RaceMode.Top32 && raceMode != RaceMode.Top32NetRace && raceMode != RaceMode.Top32ViewReplay;
        visibleXDS.value = raceMode == RaceMode.XDS;
        
        // Dyno returns here, so no track, result, car or cup data is filled for it.
        if (isDynoMode)
        {
            this.raceMode.value = 4;
            FillDynoInfo();
            return;
        }

        // Must run before the switch: for XDS, FillTrackInfo may write yourResult, which is why
        // the XDS case below leaves it alone.
        FillTrackInfo(trackId);

        UIUtils.GetRaceResult(trackId, raceMode);
        switch (raceMode)
        {
            case RaceMode.Drift:
                this.yourResult.value = UIUtils.MakeViewBestDriftPoints(trackId);
                break;

            case RaceMode.TimeAttack:
                this.yourResult.value = UIUtils.MakeViewBestTimeAttackPoints(trackId);
                break;

            case RaceMode.XDS:
                break;

            default:
                this.yourResult.value = "";
                break;
        }

        FillCarInfo(carId, profileId, this.carName, this.profileName);
        FillCupsInfo(carId, profileId, trackId, raceMode);
    }

    void FillTrackInfo(int trackId)
    {
        Track t = m_model.GetById<Track>(trackId);

        trackName.value = LocalizationService.Localize(t.name).ToUpper();
        m_trackIconName = t.largeIcon;
        // Reverse is set only for the exact configuration string "Reversed".
        isReverse.value = t.configuration == "Reversed";
        if (minimapNode)
        {
            var loadState = States.State<LoadRaceState>();
            // The minimap parent is shown only when a LoadRaceState with a track layout exists,
            // and the layout controller then builds a preview under minimapNode.
            minimapNode.transform.parent.gameObject.SetActive(loadState != null && loadState.currentTrackLayout != null);
            if(loadState != null && loadState.currentTrackLayout != null)
            {
                TrackLayoutController.instance.SetDataRAW(loadState.currentTrackLayout);
                TrackLayoutController.instance.BindPreview(minimapNode.transform);

                if(loadState.currentRaceMode == RaceMode.XDS)
                {
                    // The XDS best result is keyed by a name encoded from the last meta config,
                    // the mode and the track scene.
                    string config = m_prefs.globals.lastMetaConfig.EncodeName(loadState.currentRaceMode, t.scene);
                    this.yourResult.value = DriftControllerXDS.ConvertScoresToResultString(m_prefs.stats.GetXDSBestResult(config));
                }
            }
        }
    }

    public void HideAndDestroy()
    {
        Hide();
        Destroy(gameObject);
    }

    void FillDynoInfo()
    {
        trackName.value = car_profile_dyno_state_caption.Localized();
        // Dyno has no track, so a fixed icon name is set, and the m_trackIconName setter loads its
        // preview.
        m_trackIconName = "dynostate";
        if(minimapNode)
        {
            minimapNode.transform.parent.gameObject.SetActive(false);
        }
    }

    void FillCarInfo(int carId, int profileId, Property<string> outNameProperty, Property<string> outProfileProperty)
    {
        // A missing car or profile only logs an error and leaves the matching output property
        // unchanged; a missing profile also clears setupIcon.
        PlayerCar car = m_model.GetById<PlayerCar>(carId);
        if (car != null)
        {
            outNameProperty.value = car.name.ToUpper();
        }
        else
        {
            Debug.LogError("UILoadingScreenContext::FillCarInfo(): carId not found.");
        }

        PlayerCarProfile carProfile = m_model.GetById<PlayerCarProfile>(profileId);
        if (carProfile != null)
        {
            outProfileProperty.value = carProfile.name.ToUpper();
            // The setup icon name is the profile name lower-cased with an "ico_" prefix.
            setupIcon.value = "ico_" + carProfile.name.ToLower();
        }
        else
        {
            setupIcon.value = string.Empty;
            Debug.LogError("UILoadingScreenContext::FillCarInfo(): profile not found.");
        }
    }

    void FillCupsInfo(int carId, int profileId, int trackId, RaceMode mode)
    {
        // Drift shows a points caption, and every other mode shows a time caption.
        this.pointsTitle.value = (mode == RaceMode.Drift ? LocalizationKeys.drift_points : LocalizationKeys.TimeCaption).Localized();

        // Norms are looked up per car, profile, track and mode; when none exist, all three cups
        // get placeholder data and "---" as cost.
        RaceResultNorm norms = m_model.GetNorms(carId, profileId, trackId, mode);
        if (norms != null)
        {
            this.cup1Data.value = UIUtils.GetCupNormAsString(norms, UIUtils.ECup.First);
            this.cup1Cost.value = UIUtils.DigitsWithSeparate(UIUtils.GetCupNormAward(norms, UIUtils.ECup.First));
            this.cup2Data.value = UIUtils.GetCupNormAsString(norms, UIUtils.ECup.Second);
            this.cup2Cost.value = UIUtils.DigitsWithSeparate(UIUtils.GetCupNormAward(norms, UIUtils.ECup.Second));
            this.cup3Data.value = UIUtils.GetCupNormAsString(norms, UIUtils.ECup.Third);
            this.cup3Cost.value = UIUtils.DigitsWithSeparate(UIUtils.GetCupNormAward(norms, UIUtils.ECup.Third));
        }
        else
        {
            this.cup1Data.value = GetCupDimmyNormAsString(mode);
            this.cup1Cost.value = "---";
            this.cup2Data.value = GetCupDimmyNormAsString(mode);
            this.cup2Cost.value = "---";
            this.cup3Data.value = GetCupDimmyNormAsString(mode);
            this.cup3Cost.value = "---";
        }
    }

    string GetHintName()
    {
        // With m_maxHintNumber 20, a stored id of 5 shows hint 5 and stores 6, and a stored 20
        // shows hint 20 and stores 1, so hints cycle.
        m_hintIndex = m_prefs.globals.lastHintId;
        m_prefs.globals.lastHintId = m_hintIndex % m_maxHintNumber + 1;

        // The hint key is found by reflection on a static LocalizationKeys field named HintText
        // plus the number; when no field matches, an empty key is passed instead.
        FieldInfo item = typeof(LocalizationKeys).GetField("HintText" + m_hintIndex.ToString());
        return LocalizationService.Localize(item != null ? ((LocalizationKeys.Key)item.GetValue(null)).KeyValue : "");
    }

    IEnumerator SelfDestroy()
    {
        // Waits two frames before unloading the texture and destroying the object.
        yield return null;
        yield return null;
        UnloadResources();
        Destroy(gameObject);
    }

    public void SetLoadedAndShowContinuePlay(Func<bool> waitAction)
    {
        // The coroutine handle is kept so OnDeactivate can stop it.
        m_waitAndContinuePlayCoroutine = StartCoroutine(WaitAndContinuePlay(waitAction));
    }

    IEnumerator WaitAndContinuePlay(Func<bool> waitAction)
    {
        if (waitAction != null)
        {
            // A null condition skips waiting; otherwise the condition is polled once per frame
            // until it returns true.
            while (!waitAction())
            {
                yield return null;
            }
        }

        if(this.autoContinue)
        {
            // Waits one extra frame before continuing automatically; loaded stays false on this
            // path.
            yield return null;
            ContinueClickEvent.SafeCall();
        }
        else
        {
            loaded.value = true;
        }

        m_waitAndContinuePlayCoroutine = null;
    }

    public void LoadResources()
    {
        // Releases the previous texture before loading the new one, so only one preview is held at
        // a time.
        UnloadResources();

        this.trackIcon.value = ResourcesWrapper.Load<Texture>("ui/tracks/trackpreviewfullhd/" + m_trackIconName);
    }

    public void UnloadResources()
    {
        if (this.trackIcon.value != null)
        {
            // Releases and clears only when a texture is held, so repeated calls do nothing more.
            ResourcesWrapper.UnloadAsset(this.trackIcon.value);
            this.trackIcon.value = null;
        }
    }
}
