/*
 * Fills a post-race results screen through bindable properties, choosing which values apply from
 * the race mode. A caller passes in the ghost replay through SetGhostPlayer and the race outcome
 * through the SetResult coroutine. SetResult stores the mode and award, works out the cup index,
 * fills time, points, caption, drift-event counters and challenge rows, and then computes coins
 * and experience. The amounts shown are kept in m_coinsGained and m_xpGained, so
 * ObtainQuestRewardsAndShowUI can pass them, together with any quest rewards, to one of two reward
 * panels. OnActivate sets up the navigation hints, replays the ghost and turns on extra panels one
 * frame apart.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Binding;
using Binding.Base;
using PelvaLix.Extras.Surface;
using DB;
using DB.Meta;
using DI;
using PrineNor;
using Quests;
using static Quests.QuestsAsset;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

[AudioFXBlocker(false)]
public class UIPostCombatContext : BaseBindingBehaviourTarget
{
    /// <summary>
    /// Title text chosen by SetCaption from the mode, the cup index and the out-of-time flag.
    /// </summary>
    public readonly StringProperty caption = new StringProperty();
    
    /// <summary>
    /// Race mode as an int for bindings. ObtainQuestRewardsAndShowUI also reads it back to decide
    /// whether to use the multiplayer reward panel.
    /// </summary>
    public readonly IntProperty modeType = new IntProperty();
    
    /// <summary>
    /// Cup earned. SetCaption and SendCupsStat treat 1 as gold, 2 as silver and 3 as bronze. It
    /// stays 0 when the race ran out of time, when no norms exist, or when no caps panel is
    /// assigned.
    /// </summary>
    public readonly IntProperty cupIndex = new IntProperty();

    public readonly StringProperty driftPoints = new StringProperty();

    public readonly StringProperty raceTime = new StringProperty();

    public readonly StringProperty coinsReward = new StringProperty();

    public readonly StringProperty expReward = new StringProperty();

    public readonly StringProperty expByCombo = new StringProperty();

    public readonly StringProperty expByCups = new StringProperty();
    
    public readonly StringProperty expByRace = new StringProperty();

    public readonly StringProperty line1Cost = new StringProperty();

    public readonly StringProperty line1Data = new StringProperty();

    public readonly StringProperty line2Cost = new StringProperty();

    public readonly StringProperty line2Data = new StringProperty();

    public readonly StringProperty line3Cost = new StringProperty();

    public readonly StringProperty line3Data = new StringProperty();

    /// <summary>
    /// Multiplier label such as "2x", or empty when the factor is 1 or less.
    /// </summary>
    public readonly StringProperty expFactor = new StringProperty();

    public readonly StringProperty coinsFactor = new StringProperty();

    /// <summary>
    /// False only for Freeride and Dyno. When false, no coins or experience are computed.
    /// </summary>
    public readonly BoolProperty hasReward = new BoolProperty();

    /// <summary>
    /// True only for Drift and TimeAttack, the two modes that are ranked against norms.
    /// </summary>
    public readonly BoolProperty hasCup = new BoolProperty();

    public readonly BoolProperty isTimeattack = new BoolProperty(false);

    public readonly BoolProperty driftEventsVisible = new BoolProperty();

    /// <summary>
    /// Set when a cup mode ends with a cup index of 0 or below.
    /// </summary>
    public readonly BoolProperty raceFail = new BoolProperty(false);
    
    public readonly BoolProperty finishedOutOfTime = new BoolProperty(false);
   
    /// <summary>
    /// Drift-event counters read from level 1 of UIDriftEventsContext.countersEvents. InitLists
    /// fills them only when the mode is not TimeAttack.
    /// </summary>
    public readonly StringProperty eventSpeedCounter = new StringProperty();

    public readonly StringProperty eventSideChangeCounter = new StringProperty();

    public readonly StringProperty eventAngleCounter = new StringProperty();

    public readonly StringProperty eventAccuracyCounter = new StringProperty();

    public readonly StringProperty eventQualityCounter = new StringProperty();

    public readonly StringProperty eventJumpCounter = new StringProperty();

    public readonly StringProperty eventBackwardCounter = new StringProperty();
    
    public readonly StringProperty eventKissTheWallCounter = new StringProperty();

    /// <summary>
    /// Rows filled only in NetworkFreeride: one header row holding the totals, then one row per
    /// subroom mode.
    /// </summary>
    public readonly ListProperty challengesList = new ListProperty();
    
    public readonly BoolProperty challengesListVisible = new BoolProperty();

    /// <summary>
    /// Cup result panel. When it is null, the cup index stays 0 and SendCupsStat is never called.
    /// </summary>
    [SerializeField]
    private UICapsResultContext m_capsResult;
    [SerializeField]
    private UIPostCombatRewardContext m_rewards;
    /// <summary>
    /// Used instead of m_rewards when the mode is NetworkFreeride.
    /// </summary>
    [SerializeField]
    private UIPostCombatRewardContext m_rewardsMP;
    /// <summary>
    /// Enabled one per frame by ActivatePanels.
    /// </summary>
    [SerializeField]
    private GameObject[] m_panelsToShow;

    private RaceMode m_raceMode = RaceMode.Drift;

    private RaceResult m_raceResult = null;

    /// <summary>
    /// Award passed to SetResult. ObtainQuestRewardsAndShowUI runs later and reads the coins and
    /// experience derived from it.
    /// </summary>
    private BaseRaceModeState.DetailedRaceAward m_raceAward = null;
    private GhostPlayer m_ghostPlayer;

    [Dependency] private GamePrefs m_prefs = null;

    [Dependency] private BaseModel m_model;

    /// <summary>
    /// Coins and XP shown on this screen, handed on to the reward panel by
    /// ObtainQuestRewardsAndShowUI.
    /// </summary>
    private int m_coinsGained = 0;
    private int m_xpGained = 0;

    protected override void OnActivate()
    {
        base.OnActivate();

        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.mp_battle_end_result.Localized());
        ShowBottomPanel(new ActionHintData[]{
            new ActionHintData{hint = LocalizationKeys.nav_hint_exit.Localized(), type = GameInput.ActionType.NavCancelBtnB, action = GotoGarage},
            new ActionHintData{hint = LocalizationKeys.nav_hint_select.Localized(), type = GameInput.ActionType.NavSelectBtnA, action = SubmitInput}
        });

        if (m_ghostPlayer != null)
        {
            // SetGhostPlayer already subscribes this handler. Removing it before adding it again
            // keeps exactly one subscription when both paths run.
            m_ghostPlayer.onPlayEndEvent -= OnPlayEndEvent;
            m_ghostPlayer.onPlayEndEvent += OnPlayEndEvent;
            m_ghostPlayer.Play();
        }
        if(CameraSwitch.instance)
        {
            CameraSwitch.instance.ActivateFollowCamera();
        }

        GameOverlay.Overlay.NotifyMPFeature(false);
        SyncMultiplayer.NetworkGame.USER_CREATED_ROOM_NAME = null;
        
        // Runs as a coroutine so the panels appear over the following frames rather than all
        // within this call.
        StartCoroutine(ActivatePanels());
    }

    /// <summary>
    /// Waits one frame, then enables each panel with a frame between them. With three panels they
    /// turn on one, two and three frames after the start.
    /// </summary>
    IEnumerator ActivatePanels()
    {
        yield return null;
        foreach (GameObject panel in m_panelsToShow)
        {
            panel.SetActive(true);
            yield return null;
        }
    }

    protected override void OnDeactivate()
    {
        if (m_ghostPlayer != null)
        {
            // Unsubscribes so a ghost that keeps playing after this screen closes no longer resets
            // its progress through this object.
            m_ghostPlayer.onPlayEndEvent -= OnPlayEndEvent;
        }
        base.OnDeactivate();
    }

    /// <summary>
    /// Must be started as a coroutine. It yields one frame before storing anything, and again
    /// between the cup stage, the list stage and the reward stage.
    /// </summary>
    public IEnumerator SetResult(BaseRaceModeState raceModeState, RaceMode raceMode, RaceResult raceResult, BaseRaceModeState.DetailedRaceAward raceAward)
    {
        yield return null;

        m_raceAward = raceAward;
        m_raceMode = raceMode;
        m_raceResult = raceResult;

        modeType.value = (int)m_raceMode;

        isTimeattack.value = m_raceMode == RaceMode.TimeAttack;
        hasReward.value = m_raceMode != RaceMode.Freeride && m_raceMode != RaceMode.Dyno;
        hasCup.value = m_raceMode == RaceMode.Drift || m_raceMode == RaceMode.TimeAttack;

        // Reset first so that out-of-time results, missing norms or non-cup modes leave no cup.
        cupIndex.value = 0;
        finishedOutOfTime.value = raceAward.isOutOfTime;

        if (m_capsResult != null && hasCup.value)
        {
            int carId = m_prefs.globals.lastCarId;
            int trackId = m_prefs.globals.lastTrackId;
            int profileId = m_prefs.carSettings.GetProfileIdForCar(carId);
            RaceResultNorm rrn = m_model.GetNorms(carId, profileId, trackId, m_raceMode);
            // A missing norm or a timed-out run keeps cup 0, but SetInfo below still runs, with a
            // possibly null norm.
            if (rrn != null && !raceAward.isOutOfTime)
            {
                // Drift is ranked by points and TimeAttack by time spent; GetCupIndex maps that
                // value onto the norm's cups.
                float timeOrPoints = m_raceMode == RaceMode.Drift ? raceAward.raceDriftPoints : raceAward.raceTimeSpent;
                cupIndex.value = rrn.GetCupIndex(timeOrPoints);
            }
            m_capsResult.SetInfo(rrn, cupIndex.value);
        }

        yield return null;
        // Only cup modes can fail. Drift with cup 0 gives raceFail true, while Freeride gives
        // false whatever its result.
        raceFail.value = hasCup.value && cupIndex.value <= 0;

        raceTime.value = UIUtils.TimeToMSMString(raceAward.raceTimeSpent);
        driftPoints.value = UIUtils.DigitsWithSeparate(raceAward.raceDriftPoints);

        SetCaption(m_raceMode, cupIndex.value, raceAward.isOutOfTime);

        InitLists(m_raceMode);

        yield return null;

        // The same conditions as the cup stage, so cup statistics are only sent when a cup index
        // was actually computed.
        if (m_capsResult != null && hasCup.value)
        {
            SendCupsStat(cupIndex.value);
        }
        
        if (hasReward.value)
        {
            // Network free ride takes its rewards from the multiplayer session stats instead of
            // from the race award.
            if (m_raceMode == RaceMode.NetworkFreeride)
            {
                SetUpNetworkFreerideModeData();
            }
            else
            {
                SetupTotalAward(m_raceAward);
                ActivityFeedService.ProcessStory(ActivityFeedService.StoryType.GainRacePoints, m_raceAward.raceDriftPoints);
            }
        }

        // Unity's overloaded equality makes a destroyed object compare equal to null. If the
        // screen was destroyed during the yields above, the reward panel is skipped.
        if (this == null)
            yield break;
        
        ObtainQuestRewardsAndShowUI();
    }

    /// <summary>
    /// Picks the panel from modeType and gives it the stored coins and XP. The factors are cast to
    /// int, so 1.5 becomes 1. Each quest reward is then appended in turn.
    /// </summary>
    private void ObtainQuestRewardsAndShowUI()
    {
        var ui = modeType.value == (int) RaceMode.NetworkFreeride ? m_rewardsMP : m_rewards;
        
        ui.Init("");
        ui.AddCoinsReward(m_coinsGained, (int) m_prefs.coinsFactor);
        ui.AddXpReward(m_xpGained, (int) m_prefs.expFactor);

        var questsRewards = CompleteQuests();

        // Null for every mode except Drift and TimeAttack, in which case only coins and XP are
        // shown.
        if (questsRewards == null)
            return;

        foreach (var quest in questsRewards)
        {
            foreach (var reward in quest.Item2)
            {
                ui.AddReward(reward.icon, reward.id, reward.count);
            }
        }
    }

    /// <summary>
    /// Reports the race event with the current cup index and returns the rewards of each quest that
    /// the call reports. Other modes report nothing.
    /// </summary>
    private List<(QuestMeta questMeta, List<QuestReward> rewards)> CompleteQuests()
    {
        switch (m_raceMode)
        {
            case RaceMode.Drift:
                return QuestController.EventCompleted("sp_drift_win", cupIndex.value);
            case RaceMode.TimeAttack:
                return QuestController.EventCompleted("sp_time_attack_gold", cupIndex.value);
        }

        return null;
    }

    /// <summary>
    /// Reads the counter at [level][id], truncates it to int and formats it with digit separators.
    /// </summary>
    private string GetFormatterEventCounter(int level, int id)
    {
        return UIUtils.DigitsWithSeparate((int)UIDriftEventsContext.countersEvents[level][id]);
    }

    private void InitLists(RaceMode raceMode)
    {
        // Counters are shown for every mode except TimeAttack, including Freeride and network
        // modes.
        driftEventsVisible.value = raceMode != RaceMode.TimeAttack;

        if (driftEventsVisible.value)
        {
            eventSpeedCounter.value = GetFormatterEventCounter(1, 1);
            eventSideChangeCounter.value = GetFormatterEventCounter(1, 2);
            eventAngleCounter.value = GetFormatterEventCounter(1, 3);
            eventAccuracyCounter.value = GetFormatterEventCounter(1, 4);
            eventQualityCounter.value = GetFormatterEventCounter(1, 5);
            eventJumpCounter.value = GetFormatterEventCounter(1, 6);
            eventBackwardCounter.value = GetFormatterEventCounter(1, 7);
            eventKissTheWallCounter.value = GetFormatterEventCounter(1, 12);
            // Called only after all eight counters have been read, and only on this branch. In
            // TimeAttack the counters are neither read nor reset here.
            UIDriftEventsContext.ResetStatsEvents();
        }

        if (raceMode == RaceMode.NetworkFreeride)
        {
            var stats = SyncMultiplayer.NetworkController.InstanceGame.stats.GetSubroomStats();
            if (stats.Count > 0)
            {
                var countTries = 0;
                var countWins = 0;

                var postcombatItemData = new PostcombatListItem.Data
                {
                    title = LocalizationKeys.challenges.Localized(),
                    value = ""
                };

                // The header row is added before the per-mode rows and gets its value only after
                // the totals are summed.
                challengesList.Add(postcombatItemData);

                foreach (var stat in stats)
                {
                    // Each row shows "tries/wins". With two modes at "5/2" and "3/1", the header
                    // value becomes "8/3".
                    challengesList.Add(
                        new PostcombatListItem.Data
                        {
                            title = LocalizationKeys.network_room_mode_.AddLocalized(stat.mode.ToString().ToLower()), 
                            value = $"{stat.tryCount}/{stat.winCount}"
                        });
                    
                    countWins += stat.winCount;
                    countTries += stat.tryCount;
                }

                postcombatItemData.value = $"{countTries}/{countWins}";
            }
        }
        
        // Counts whatever the list holds at this point, so any modes other than NetworkFreeride
        // show the list only if rows were added earlier.
        challengesListVisible.value = challengesList.count > 0;
    }
    
    private void SetUpNetworkFreerideModeData()
    {
        var stats = SyncMultiplayer.NetworkController.InstanceGame.stats;

        // Elapsed time runs from the session's gameStart to now on the real-time clock, not from a
        // race timer.
        raceTime.value = UIUtils.TimeToMSMString(Time.realtimeSinceStartup - stats.gameStart);
        driftPoints.value = UIUtils.DigitsWithSeparate(stats.pointsAll);
        line3Data.value = UIUtils.DigitsWithSeparate(stats.pointsPerDrift);

        var coinsFactors = (int)m_prefs.coinsFactor;
        coinsFactor.value = coinsFactors > 1 ? $"{coinsFactors}x" : "";

        // Coins equal all points divided by 5, times the car's coin factor, times the int coin
        // factor. For example, 10,000 points with a car factor of 1.5 and a factor of 2 gives
        // 2,000 × 1.5 × 2 = 6,000.
        var coins = Mathf.RoundToInt(stats.pointsAll / 5f * m_prefs.locks.GetCarCurrentCoinsFactor() * coinsFactors);
        coins = Mathf.RoundToInt(coins);
        
        if (coins > 10000000)
            coinsReward.value = "0";
        
        // Coins are credited to the player's money here. The non-network path in this class does
        // not change money.
        m_prefs.money.coins += coins;
        
        coinsReward.value = UIUtils.DigitsWithSeparate(coins);

        m_coinsGained = coins;

        var expController = DependencyInjector.Resolve<GameExpController>();
        var expFactors = ((int)m_prefs.expFactor);
        expFactor.value = expFactors > 1 ? $"{expFactors}x" : "";

        // XP is the controller's race experience times the int factor. Apply runs after it has
        // been read.
        var expReward = expController.raceExp * expFactors;
        
        this.expReward.value = UIUtils.DigitsWithSeparate(expReward);

        m_xpGained = expReward;

        expController.Apply();
    }
    
    /// <summary>
    /// Total XP is raceExp times the int exp factor. The race line shows the larger of the race
    /// source and what remains after the drift and cup sources. For example, raceExp 100 × 2 = 200,
    /// drift 60, cup 40 and race 30 gives max(30, 100) = 100.
    /// </summary>
    private void SetupExpAward()
    {
        var expController = DependencyInjector.Resolve<GameExpController>();
        
        var expReward = expController.raceExp * ((int)m_prefs.expFactor);
        this.expReward.value = UIUtils.DigitsWithSeparate(expReward);

        m_xpGained = expReward;

        var expBySources = expController.GetExpBySource(GameExpController.ExpSource.Drift);
        expByCombo.value = UIUtils.DigitsWithSeparate(expBySources);
        var expByCupSources = expController.GetExpBySource(GameExpController.ExpSource.Cup);
        expByCups.value = UIUtils.DigitsWithSeparate(expByCupSources);
        var expByRace = expController.GetExpBySource(GameExpController.ExpSource.Race);
        this.expByRace.value = UIUtils.DigitsWithSeparate(Mathf.Max(expByRace, expReward - expBySources - expByCupSources));

        // Apply runs only after every source has been read, so the numbers above come from the
        // controller's state before Apply.
        expController.Apply();
        
        var expFactors = m_prefs.expFactor;
        // The label uses the float factor, so 1.5 shows as "1.5x", while the reward total above
        // uses the truncated int.
        expFactor.value = expFactors > 1f ? $"{expFactors}x" : "";
    }

    private void SetupTotalAward(BaseRaceModeState.DetailedRaceAward raceAward)
    {
        DrawCupAward((int) raceAward.cupAward);
        DrawDriftAward((int)raceAward.finishAward);
        line3Cost.value = UIUtils.AddWhiteDollarSignAtStart(UIUtils.DigitsWithSeparate((int)raceAward.leftTimeAward));
        line3Data.value = UIUtils.TimeToMSMString(raceAward.bonusTime);
        coinsReward.value = UIUtils.DigitsWithSeparate(raceAward.totalAward);

        m_coinsGained = raceAward.totalAward;

        var coinsFactors = m_prefs.coinsFactor;
        coinsFactor.value = coinsFactors > 1f ? $"{coinsFactors}x" : "";

        SetupExpAward();
    }

    /// <summary>
    /// Shows the finish coins and, unless the race ran out of time, the base value and multiplier.
    /// For example, 600 coins with a car factor of 1.5 and a coin factor of 2 gives int(3) = 3, so
    /// the data reads "200 x 3".
    /// </summary>
    private void DrawDriftAward(int raceFinishedCost)
    {
        line1Cost.value = UIUtils.AddWhiteDollarSignAtStart(UIUtils.DigitsWithSeparate((int)raceFinishedCost));
        if (!finishedOutOfTime.value)
        {
            if (raceFinishedCost > 0)
            {
                int value = raceFinishedCost / (int) (m_prefs.locks.GetCarCurrentCoinsFactor() * m_prefs.coinsFactor);
                line1Data.value = MakeXInfo(value, null, (int) (m_prefs.locks.GetCarCurrentCoinsFactor() * m_prefs.coinsFactor));
            }
            else
            {
                line1Data.value = string.Empty;
            }
        }
        else
        {
            line1Data.value = string.Empty;
        }
    }

    /// <summary>
    /// Same split as DrawDriftAward but for the cup coins, and shown even when out of time. Zero
    /// coins leaves the data empty.
    /// </summary>
    private void DrawCupAward(int cupAwardCost)
    {
        line2Cost.value = UIUtils.AddWhiteDollarSignAtStart(UIUtils.DigitsWithSeparate((int)cupAwardCost));
        if (cupAwardCost > 0)
        {
            int value = cupAwardCost / (int) (m_prefs.locks.GetCarCurrentCoinsFactor() * m_prefs.coinsFactor);
            line2Data.value = MakeXInfo(value, null, (int) (m_prefs.locks.GetCarCurrentCoinsFactor() * m_prefs.coinsFactor));
        }
        else
        {
            line2Data.value = string.Empty;
        }
    }

    /// <summary>
    /// Joins the formatted value, the optional suffix and, when x is above 1, " x " with the
    /// multiplier. (200, null, 3) gives "200 x 3", and (200, null, 1) gives just "200".
    /// </summary>
    static string MakeXInfo(int value, string valueInfo, int x)
    {
        var builder = new StringBuilder();
        builder.Append(UIUtils.DigitsWithSeparate(value));
        if (!string.IsNullOrEmpty(valueInfo))
        {
            builder.Append(valueInfo);
        }
        if (x > 1)
        {
            builder.Append(" x ");

            builder.Append(UIUtils.DigitsWithSeparate(x));
        }
        return builder.ToString();
    }

    /// <summary>
    /// For cup modes, running out of time takes precedence over any cup. Modes not listed leave the
    /// caption unchanged.
    /// </summary>
    private void SetCaption(RaceMode raceMode, int cupIndex, bool isOutOfTime)
    {
        switch (raceMode)
        {
            case RaceMode.Drift:
            case RaceMode.TimeAttack:
                if (isOutOfTime)
                {
                    caption.value = LocalizationKeys.race_result_out_of_time.Localized();
                }
                else
                {
                    switch (cupIndex)
                    {
                        case 1:
                            caption.value = LocalizationKeys.cup_name_gold.Localized();
                            break;
                        case 2:
                            caption.value = LocalizationKeys.cup_name_silver.Localized();
                            break;
                        case 3:
                            caption.value = LocalizationKeys.cup_name_bronze.Localized();
                            break;
                        default:
                            caption.value = LocalizationKeys.window_title_race_finish.Localized();
                            break;
                    }
                }
                break;
            case RaceMode.Freeride:
                caption.value = LocalizationKeys.track_mode_training_title.Localized();
                break;
            case RaceMode.Dyno:
            case RaceMode.NetworkFreeride:
                caption.value = LocalizationKeys.window_title_race_finish.Localized();
                break;
        }
    }

    /// <summary>
    /// Moves the end-of-play subscription from the previous ghost to the new one. Passing null just
    /// drops the old subscription.
    /// </summary>
    public void SetGhostPlayer(GhostPlayer ghostPlayer)
    {
        if (m_ghostPlayer != null)
        {
            m_ghostPlayer.onPlayEndEvent -= OnPlayEndEvent;
        }
        m_ghostPlayer = ghostPlayer;
        if (m_ghostPlayer != null)
        {
            m_ghostPlayer.onPlayEndEvent += OnPlayEndEvent;
        }
    }

    /// <summary>
    /// Sets the ghost's progress back to 0 each time playback ends.
    /// </summary>
    private void OnPlayEndEvent()
    {
        if (m_ghostPlayer != null)
        {
            m_ghostPlayer.progress = 0f;
        }
    }

    public void SubmitInput()
    {
        NavigationInputModule.instance.Submit();
    }

    public void GotoLobby()
    {
        SyncMultiplayer.NetworkController.TryEnterToMultiplayer(owner, true);
    }

    public void GotoGarage()
    {
        GarageGUIState.ExitToGarage();
    }

    /// <summary>
    /// Escape behaves like the exit hint and reports the key as handled.
    /// </summary>
    protected override bool OnEscape()
    {
        GotoGarage();
        return true;
    }

    /// <summary>
    /// Acts only when the current main state is a BaseRaceModeState; Unity's bool conversion also
    /// rejects destroyed objects. Analytics is logged only when a restart is requested.
    /// </summary>
    public void OnRetryClick()
    {
        var state = States.mainCurrent as BaseRaceModeState;
        if (state)
        {
            state.RestartRace();
            AnalyticsService.LogRetryRace(m_raceMode);
        }
    }
    public void OnReplayClick()
    {
        HideTopPanel();
        //hide stack and push
        HideBottomPanel();
        var continueContext = owner.HideStackAndPush<UIViewingReplayContext>();
        // Passes the stored ghost, which may still be null if SetGhostPlayer was never called.
        continueContext.Init(m_ghostPlayer, false);
    }

    /// <summary>
    /// Raises the cup event for any index, then increments the gold, silver or bronze counter.
    /// Index 0 raises the event without touching a counter.
    /// </summary>
    private void SendCupsStat(int cupIndex)
    {
        GameEvents.RaceCupEarned(new GameEvents.CupInfo(cupIndex));

        switch (cupIndex)
        {
            case 1:
                StatsManager.IncStat(StatsManager.EStats.CupsGold);
                break;
            case 2:
                StatsManager.IncStat(StatsManager.EStats.CupsSilver);
                break;
            case 3:
                StatsManager.IncStat(StatsManager.EStats.CupsBronze);
                break;
        }

        // Check CupsAllGold
        List<Track> tracks = m_model.QueryAll<Track>();
        List<PlayerCarProfile> playerCarProfiles = m_model.QueryAll<PlayerCarProfile>();
        // Starts true and becomes false at the first enabled, visible track on which no car
        // profile holds gold in Drift points or TimeAttack best lap. With no such tracks, it stays
        // true.
        bool allTracksGold = true;
        foreach (var track in tracks)
        {
            if (track.enabled && !track.hidden)
            {
                bool trackWithGold = false;
                foreach (var playerCarProfile in playerCarProfiles)
                {
                    RaceResult drift = m_prefs.stats.GetRaceResult(track.id, playerCarProfile.carId, playerCarProfile.id,RaceMode.Drift);
                    int driftCupIndex = 0;
                    if (drift != null)
                    {
                        driftCupIndex = m_model.GetNorms(playerCarProfile.carId, playerCarProfile.id, track.id, RaceMode.Drift)
                            .GetCupIndex(drift.recordDriftPoints);
                    }

                    RaceResult timeAttack = m_prefs.stats.GetRaceResult(track.id, playerCarProfile.carId, playerCarProfile.id,RaceMode.TimeAttack);
                    int taCupIndex = 0;
                    if (timeAttack != null)
                    {
                        taCupIndex = m_model.GetNorms(playerCarProfile.carId, playerCarProfile.id, track.id, RaceMode.TimeAttack)
                            .GetCupIndex(timeAttack.GetBestLapTime());
                    }

                    // One gold in either mode with any profile is enough for the track, so the
                    // inner loop stops there.
                    if (driftCupIndex == 1 || taCupIndex == 1)
                    {
                        trackWithGold = true;
                        break;
                    }
                }

                if (!trackWithGold)
                {
                    allTracksGold = false;
                    break;
                }
            }
        }

        if (allTracksGold)
        {
            StatsManager.SetStat(StatsManager.EStats.CupsAllGold, 1);
        }
    }
}
