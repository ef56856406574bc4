/*
 * Fills a custom-event results screen, including the count from HalloweenEventState, through
 * bindable properties. SetResult runs synchronously: it sets the mode flags, time, points, a
 * caption that only separates out-of-time from finished, the drift-event counters and the
 * challenge rows. For rewarded modes other than NetworkFreeride it also sets the time bonus, coins
 * and race experience. Counts are bound as raw ints rather than preformatted strings. OnActivate
 * sets up the hints, replays the ghost, brings both panels forward and reads the pumpkin count;
 * leaving changes state straight to GarageGUIState.
 */
using System.Collections;
using System.Globalization;
using Binding;
using Binding.Base;
using DB.Meta;
using DI;
using PrineNor;
using UnityEngine;

public class UIPostCombatCustomEventContext : BaseBindingBehaviourTarget
{
    /// <summary>
    /// Set in OnActivate only when the current main state is a HalloweenEventState. Otherwise it
    /// keeps its earlier value.
    /// </summary>
    public readonly IntProperty pumpkinsCount = new IntProperty();
    
    public readonly StringProperty caption = new StringProperty();

    /// <summary>
    /// Raw points; formatting is left to the binding.
    /// </summary>
    public readonly IntProperty driftPoints = new IntProperty();

    public readonly StringProperty raceTime = new StringProperty();

    public readonly IntProperty coinsReward = new IntProperty();

    public readonly IntProperty expByRace = new IntProperty();

    /// <summary>
    /// Time bonus line: the coin amount formatted with the invariant culture, and the bonus time as
    /// text.
    /// </summary>
    public readonly StringProperty line3Cost = new StringProperty();

    public readonly StringProperty line3Data = new StringProperty();

    /// <summary>
    /// Multiplier labels such as "2x", or empty when the factor is 1 or less.
    /// </summary>
    public readonly StringProperty expFactor = new StringProperty();

    public readonly StringProperty coinsFactor = new StringProperty();

    /// <summary>
    /// False only for Freeride and Dyno. It gates SetupTotalAward together with the NetworkFreeride
    /// check.
    /// </summary>
    public readonly BoolProperty hasReward = new BoolProperty();

    public readonly BoolProperty hasCup = new BoolProperty();

    public readonly BoolProperty isTimeattack = new BoolProperty(false);

    public readonly BoolProperty driftEventsVisible = new BoolProperty();
    
    /// <summary>
    /// Carries the same value as isTimeout; both are taken from raceAward.isOutOfTime.
    /// </summary>
    public readonly BoolProperty finishedOutOfTime = new BoolProperty(false);

    public readonly IntProperty eventSpeedCounter = new IntProperty();

    public readonly IntProperty eventSideChangeCounter = new IntProperty();

    public readonly IntProperty eventAngleCounter = new IntProperty();

    public readonly IntProperty eventAccuracyCounter = new IntProperty();

    public readonly IntProperty eventQualityCounter = new IntProperty();

    public readonly IntProperty eventJumpCounter = new IntProperty();

    public readonly IntProperty eventBackwardCounter = new IntProperty();

    public readonly ListProperty challengesList = new ListProperty();
    
    public readonly BoolProperty challengesListVisible = new BoolProperty();
    
    public readonly BoolProperty isTimeout = new BoolProperty();

    private RaceMode m_raceMode = RaceMode.Drift;
    private GhostPlayer m_ghostPlayer;

    [Dependency] private GamePrefs m_prefs = null;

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
            m_ghostPlayer.onPlayEndEvent -= OnPlayEndEvent;
            m_ghostPlayer.onPlayEndEvent += OnPlayEndEvent;
            m_ghostPlayer.Play();
        }

        if(CameraSwitch.instance)
        {
            CameraSwitch.instance.ActivateFollowCamera();
        }

        // Called after both panels are shown, so both are brought forward by depth on each
        // activation.
        m_topPanelContext.BringForwardByDepth();
        m_bottomPanelContext.BringForwardByDepth();

        GameOverlay.Overlay.NotifyMPFeature(false);

        // The as-cast yields null for any other state, and Unity's bool conversion also treats a
        // destroyed state as false. The pumpkin count is truncated to int.
        HalloweenEventState state = States.mainCurrent as HalloweenEventState;
        if (state)
        {
            pumpkinsCount.value = (int)state.pumpkinCount;
        }
    }
    
    /// <summary>
    /// Yields a single frame and does nothing else.
    /// </summary>
    private IEnumerator UpdateCupStat()
    {
        yield return null;
    }

    protected override void OnDeactivate()
    {
        if (m_ghostPlayer != null)
        {
            // Unsubscribes so a ghost still playing after this screen closes no longer calls back
            // into it.
            m_ghostPlayer.onPlayEndEvent -= OnPlayEndEvent;
        }
        base.OnDeactivate();
    }

    /// <summary>
    /// Unlike the main screen this is not a coroutine. It computes no cup and passes 0 to
    /// SetCaption.
    /// </summary>
    public void SetResult(RaceMode raceMode, RaceResult raceResult, BaseRaceModeState.DetailedRaceAward raceAward)
    {
        m_raceMode = raceMode;
        isTimeattack.value = m_raceMode == RaceMode.TimeAttack;
        hasReward.value = m_raceMode != RaceMode.Freeride && m_raceMode != RaceMode.Dyno;
        hasCup.value = m_raceMode == RaceMode.Drift || m_raceMode == RaceMode.TimeAttack;
        finishedOutOfTime.value = raceAward.isOutOfTime;

        raceTime.value = UIUtils.TimeToMSMString(raceAward.raceTimeSpent);
        driftPoints.value = raceAward.raceDriftPoints;
        isTimeout.value = raceAward.isOutOfTime;

        SetCaption(m_raceMode, 0, raceAward.isOutOfTime);

        InitLists(m_raceMode);

        // NetworkFreeride and non-rewarded modes get no award lines here, and no activity story is
        // sent for them.
        if (hasReward.value && m_raceMode != RaceMode.NetworkFreeride)
        {
            SetupTotalAward(raceAward);
            ActivityFeedService.ProcessStory(ActivityFeedService.StoryType.GainRacePoints, raceAward.raceDriftPoints);
        }
    }

    /// <summary>
    /// Same as the main screen's list setup, except there is no kiss-the-wall counter and counters
    /// are truncated to int rather than formatted.
    /// </summary>
    private void InitLists(RaceMode raceMode)
    {
        driftEventsVisible.value = raceMode != RaceMode.TimeAttack;

        if (driftEventsVisible.value)
        {
            eventSpeedCounter.value = (int)UIDriftEventsContext.countersEvents[1][1];
            eventSideChangeCounter.value = (int)UIDriftEventsContext.countersEvents[1][2];
            eventAngleCounter.value = (int)UIDriftEventsContext.countersEvents[1][3];
            eventAccuracyCounter.value = (int)UIDriftEventsContext.countersEvents[1][4];
            eventQualityCounter.value = (int)UIDriftEventsContext.countersEvents[1][5];
            eventJumpCounter.value = (int)UIDriftEventsContext.countersEvents[1][6];
            eventBackwardCounter.value = (int)UIDriftEventsContext.countersEvents[1][7];
            // Called only after the seven counters are read, and only when they are shown.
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
                    // Each row shows "tries/wins". Modes at "4/1" and "2/2" give the header "6/3".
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
        
        challengesListVisible.value = challengesList.count > 0;
    }

    private void SetupExpAward()
    {
        var expController = DependencyInjector.Resolve<GameExpController>();
        // Race XP is raceExp minus the drift and cup sources, floored at 0 and not multiplied by
        // the exp factor. For example, 100 − 60 − 30 = 10, and 50 − 40 − 30 gives 0.
        expByRace.value = Mathf.Max(0, expController.raceExp - expController.GetExpBySource(GameExpController.ExpSource.Drift) - expController.GetExpBySource(GameExpController.ExpSource.Cup));

        // Apply runs after the sources are read, so the line reflects the state before Apply.
        expController.Apply();

        var expFactors = m_prefs.expFactor;
        expFactor.value = expFactors > 1f ? $"{expFactors}x" : "";
    }

    private void SetupTotalAward(BaseRaceModeState.DetailedRaceAward raceAward)
    {
        // Formatted with the invariant culture rather than the thread's current culture.
        line3Cost.value = raceAward.leftTimeAward.ToString(CultureInfo.InvariantCulture);
        line3Data.value = UIUtils.TimeToMSMString(raceAward.bonusTime);
        // Total coins are shown as a raw int; no money is credited in the code shown.
        coinsReward.value = raceAward.totalAward;

        var coinsFactors = m_prefs.coinsFactor;
        coinsFactor.value = coinsFactors > 1f ? $"{coinsFactors}x" : "";

        SetupExpAward();
    }

    /// <summary>
    /// Same layout as the main screen's MakeXInfo, but with raw numbers and no digit separators.
    /// (1200, null, 2) gives "1200 x 2".
    /// </summary>
    static string MakeXInfo(int value, string valueInfo, int x)
    {
        var builder = new System.Text.StringBuilder();
        builder.Append(value);
        if (!string.IsNullOrEmpty(valueInfo))
        {
            builder.Append(valueInfo);
        }
        if (x > 1)
        {
            builder.Append(" x ");
            builder.Append(x);
        }
        return builder.ToString();
    }

    /// <summary>
    /// The cup index is ignored: the caption is either out of time or race finished.
    /// </summary>
    private void SetCaption(RaceMode raceMode, int cupIndex, bool isOutOfTime)
    {
        caption.value = isOutOfTime ? LocalizationKeys.race_result_out_of_time.Localized() : LocalizationKeys.window_title_race_finish.Localized() ;
    }

    /// <summary>
    /// Moves the end-of-play subscription from the previous ghost to the new one. Null drops it.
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

    /// <summary>
    /// Goes straight to GarageGUIState through a state change.
    /// </summary>
    public void GotoGarage()
    {
        States.Change<GarageGUIState>();
    }

    protected override bool OnEscape()
    {
        GotoGarage();
        return true;
    }

    /// <summary>
    /// Restarts only when the current main state is a BaseRaceModeState. No analytics is logged
    /// here.
    /// </summary>
    public void OnRetryClick()
    {
        var state = States.mainCurrent as BaseRaceModeState;
        if (state)
        {
            state.RestartRace();
        }
    }
    public void OnReplayClick()
    {
        HideTopPanel();
        HideBottomPanel();
        //hide stack and push
        var continueContext = owner.HideStackAndPush<UIViewingReplayContext>();
        // Passes the stored ghost, which may be null if SetGhostPlayer was never called.
        continueContext.Init(m_ghostPlayer, false);
    }
}
