/*
 * Runs the two-leg XDS drift mode. For each leg the player picks a car, the car is spawned behind
 * the start line, and a countdown releases it while the ghost controller drives the ghost cars.
 * DoRestart clears the previous leg and opens car selection. PrepareCarToRace then spawns the car
 * and hands off to LaunchRace through the wheels screen. The first leg's score is kept in
 * firstResult; after the second leg, the total sets the reward and is stored with the leg result
 * unless the leg was disqualified. Winter tires set during the state are reset on exit.
 */
using CR.Scripts.UI.Multiplayer;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TrackLayout.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using TrackLayout;

[AddComponentMenu("Scripts/States/XDS")]
public class XDSRaceModeState : DriftRaceModeState
{
    private const string FIRST_RACE_CONFIG = "xds_firstRace";
    private const string SECOND_RACE_CONFIG = "xds_secondRace";
    /// <summary>
    /// First-leg score. It is added to the second leg's score for the total stat and for the reward
    /// lookup.
    /// </summary>
    public float firstResult;
    /// <summary>
    /// Selects the ghost mode, start slot, config, stats and reward path. DoRestart sets it.
    /// </summary>
    public bool firstRace = true;
    public override RaceMode raceMode { get { return RaceMode.XDS; } }

    protected UIXDSInfoContext m_xds;
    protected TrackMetaConfig m_currentConfig;
    List<DB.Meta.PlayerCar> m_carsList;
    public XDSGhostController ghostController { get; private set; } = new XDSGhostController();

    public SyncMultiplayer.DisqualifyReason disqualifyReason { get; protected set; }

    protected override bool isGhostEnabled { get { return false; } }
    protected override bool isGhostRecordEnabled { get { return false; } }
    protected override bool isStoppingOnFinish { get { return true; } }
    protected override bool isCountdownEnabled { get { return false; } }
    protected override bool isStartingStopped { get { return true; } }
    protected override bool destroyCarByFinish { get { return false; } }

    public override void OnEnter()
    {
        m_currentConfig = m_prefs.globals.lastMetaConfig;
        m_carsList = m_model.QueryAll<DB.Meta.PlayerCar>();

        GameConsole.SetCollisions(true);
        PreEnterInitialization();
        base.OnEnter();
        PreloadOnEnterContext();
    }

    protected virtual void PreEnterInitialization()
    {
        InstantiateConfig(true);
    }

    protected virtual void PreloadOnEnterContext()
    {
        contextOwner.Preload<UICarsCatalogContext>();
    }

    private void InstantiateConfig(bool isFirstRaceConfig)
    {
        ConfigurationManager.instance.InstantiateCustomConfiguration(isFirstRaceConfig
            ? FIRST_RACE_CONFIG
            : SECOND_RACE_CONFIG);
    }

    public override void OnExit()
    {
        DiscardWinterCustomizeInUsedCars();

        ghostController?.Release();
        DestroyLoadingContext();
    }

    protected override void StartPlay()
    {
        base.StartPlay();

        userCar.lockState = true;
        m_xds = UIXDSInfoContext.instance;
        m_xds.controller.onRaceDisqualify += RaceDisqualifyHandler;
        SortCarsListIfNeed();
        firstRace = true;
        RestartRace();
    }

    protected virtual void SortCarsListIfNeed()
    {
        // Rebuilds the list on every call from the cars queried on entry, keeping those unlocked
        // by DLC or not locked in prefs. The same list instance is returned each time.
        contextOwner.Get<UICarsCatalogContext>().filterCarsHandler = () =>
        {
            m_cachedCarsList.Clear();

            foreach (var playerCar in m_carsList)
                if (Customization.CarPartDatabase.IsCarUnlockedByDLC(playerCar.id) ||
                    !m_prefs.locks.GetCarLockState(playerCar.id))
                    m_cachedCarsList.Add(playerCar);

            return m_cachedCarsList;
        };
    }

    private void RaceDisqualifyHandler(SyncMultiplayer.DisqualifyReason reason)
    {
        // The reason is stored before the finish is forced, so ShowFinish, CalculateAward and
        // ShowPostCombat take the disqualified path.
        disqualifyReason = reason;
        ForceFinishRace();
        ghostController.StopCars();
    }

    protected override void ShowFinish()
    {
        if (disqualifyReason != SyncMultiplayer.DisqualifyReason.Unknown)
        {
            // Shows a localized message keyed by the lower-cased reason name instead of the normal
            // finish screen.
            contextOwner.Push<UIFinishContext>()
                .PlayCustom(LocalizationKeys.xds_rsn_.AddLocalized(disqualifyReason.ToString().ToLower()), true);
        }
        else
        {
            base.ShowFinish();
        }
    }

    protected override void Init()
    {
        base.Init();
        m_totalTimeLimitSeconds = 0;
    }

    protected override void OnRaceCompletedHandle()
    {
        base.OnRaceCompletedHandle();

        SetAiControlState(false);
        SetPlayerControlState(true);
        userCar.lockState = true;

        if (firstRace)
        {
            firstResult = UIXDSInfoContext.instance.scores;
        }
    }

    protected override void ShowPostCombat()
    {
        ghostController.SaveGhosts();
        SetPlayerControlState(false);

        // After the first leg the car stays in place with throttle cleared. After the second leg
        // it is hidden and the recorded ghosts replay in the background.
        if (firstRace)
        {
            if (userCar != null && userCar.pelvaLix != null)
                userCar.pelvaLix.accelerate = 0;
        }
        else
        {
            if (userCar != null)
                userCar.gameObject.SetActive(false);

            ghostController.PrepareForMode(XDSGhostController.GhostMode.Replay);
            ghostController.PlayBackgroundGhosts();
        }

        if (KeepAliveManager.isUIHidden)
            KeepAliveManager.SetUIVisible(true);

        contextOwner.Push<UIXDSPostCombatContext>().SetReward(this, raceMode, m_currentAward);

        if (disqualifyReason == SyncMultiplayer.DisqualifyReason.Unknown)
        {
            // The key combines the current config, the mode and the active scene name. The first
            // leg stores its own score; the second leg also stores the two-leg total.
            var configurationKey =
                m_currentConfig.EncodeName(raceMode, SceneManager.GetActiveScene().name);
            m_prefs.stats.StoreXDSResult(configurationKey, m_xds.scores,
                    firstRace
                ? PrefsModels.StatsModel.XDSStatRace.First
                : PrefsModels.StatsModel.XDSStatRace.Second);

            if (!firstRace)
            {
                m_prefs.stats.StoreXDSResult(configurationKey, firstResult + m_xds.scores,
                        PrefsModels.StatsModel.XDSStatRace.Total);
            }

            m_prefs.stats.Save();
        }
    }

    protected override void Shutdown()
    {
        m_driftDistanceUpdater.SendCurrentToStat();
    }

    protected override void CalculateAward(ref DetailedRaceAward award)
    {
        // Every part is zeroed first, so the first leg and any disqualified leg earn nothing.
        award.expFinishAward = 0;
        award.cupAward = 0;
        award.finishAward = 0;
        award.leftTimeAward = 0;

        if (firstRace || disqualifyReason != SyncMultiplayer.DisqualifyReason.Unknown)
            return;

        // Example: 420 points in the first leg and 380 in the second look up the reward node for
        // 800.
        var node = m_currentConfig.GetRewardFor(raceMode, firstResult + UIXDSInfoContext.instance.scores);
        var award0 = node.coinsReward;
        var exp = node.expReward;
        award.finishAward = award0;
        award.expFinishAward = exp;
    }

    public override void RestartRace()
    {
        // A restart always returns to the first leg; DoRestart's default value starts the second
        // leg.
        DoRestart(firstRace: true);
    }

    public virtual void DoRestart(bool firstRace = false)
    {
        KeepAliveManager.SetUIVisible(true);
        SoundController.instance.fxAudioPause = false;

        ghostController.Stop();

        StopCountDownAndFinishContext();
        ShowUI(isShow: false);
        m_xds.DiscardRace();

        if (userCar)
        {
            userCar.lockState = true;
            userCar.gameObject.SetActive(false);
        }

        this.firstRace = firstRace;

        var mode = firstRace
            ? XDSGhostController.GhostMode.FirstRace
            : XDSGhostController.GhostMode.SecondRace;
        ghostController.PrepareForMode(mode);

        var plc = PlayerCarControl.instance;
        plc.SetBlockControl(true);
        StartCoroutine(ShowPrecombatCoroutine());
    }

    protected void StopCountDownAndFinishContext()
    {
        var countDown = contextOwner.Get<UICountDownContext>();
        if (countDown)
            countDown.Stop();

        var finishContext = contextOwner.Get<UIFinishContext>();
        if (finishContext)
            finishContext.Stop();
    }

    private IEnumerator ShowPrecombatCoroutine()
    {
        // Waits until the loading screen can be hidden. An active selection screen is hidden
        // first, then pushed again.
        yield return new WaitUntil(() => IsReadyHideLoadingScreen);

        var context = contextOwner.Get<UIXDSPreCombatContext>();

        if (context != null && context.gameObject.activeSelf)
            contextOwner.Hide<UIXDSPreCombatContext>();
        context = contextOwner.Push<UIXDSPreCombatContext>();
        // Removing before adding keeps a single PrepareCarToRace subscription however often the
        // screen is pushed.
        context.onCarSelected -= PrepareCarToRace;
        context.onCarSelected += PrepareCarToRace;
    }

    protected void ApplyWinterCustomize()
    {
        // Tires are set to winter only when the last track is a winter track with ice. The car id
        // is recorded either way, so OnExit can switch the tires off.
        m_prefs.carSettings.SetWinterTiresForcar(
            m_prefs.globals.lastCarId, TrackMetaDB.IsWinterTrackWithIce(m_prefs.globals.lastTrackId));
        m_usedWinterCarsId.Add(m_prefs.globals.lastCarId);
    }

    protected void DiscardWinterCustomizeInUsedCars()
    {
        foreach (var carId in m_usedWinterCarsId)
            m_prefs.carSettings.SetWinterTiresForcar(carId, false);
    }

    protected virtual void PrepareCarToRace(int carId)
    {
        m_prefs.globals.lastCarId = carId;

        if (userCar)
        {
            userCar.gameObject.SetActive(false);
            Destroy(userCar.gameObject);
        }

        ApplyWinterCustomize();

        UISpinner.Show();
        SpawnUserCar();
        ConfigureDriftController();
        m_xds.controller.SetCar(userCar);
        userCar.lockState = true;
        UISpinner.HideOnCarLoaded(userCar);
        // A new leg starts with no disqualification and loads the config that matches the current
        // leg.
        disqualifyReason = SyncMultiplayer.DisqualifyReason.Unknown;
        InstantiateConfig(firstRace);
        Reset(false, true);
        SetAiControlState(false);
        SetPlayerControlState(false);
        PlaceCarToStart(firstRace);
        SetupCarInScene(userCar);

        var preCombat = contextOwner.Push<UIXDSPreCombatWheelsContext>();
        preCombat.onComplete -= LaunchRace;
        preCombat.onComplete += LaunchRace;
    }

    protected virtual void LaunchRace()
    {
        PlayerCarControl.instance.SetBlockControl(false);

        userCar.gameObject.SetActive(true);
        ShowUI(true);
        userCar.lockState = true;
        userCar.pelvaLix.gear = 1;
        userCar.pelvaLix.clutch = 1f;
        SetPlayerControlState(true);

        var countdown = contextOwner.Get<UICountDownContext>();
        if (countdown)
        {
            // The action removes itself on the first countdown finish, so ghosts start and the car
            // unlocks once per launch.
            System.Action action = null;
            action = () =>
            {
                ghostController.RaceStart();
                userCar.lockState = false;
                countdown.onFinishedEvent -= action;
            };

            countdown.onFinishedEvent += action;
            countdown.DoStart();
        }

        var mode = firstRace
            ? XDSGhostController.GhostMode.FirstRace
            : XDSGhostController.GhostMode.SecondRace;
        ghostController.ActivateMode(mode, userCar, 0);
        m_xds.PrepareForStart(countdown.GetCountdownTime());
        // The second leg uses the ghost controller's player ghost car as tandem lead; the first
        // leg has none.
        m_xds.SetupTandemLead(firstRace ? null : ghostController.player.ghostCar);
    }

    protected void PlaceCarToStart(bool firstRace)
    {
        // amount is 1 for the first leg and 0 for the second. line is therefore always 0, and
        // amount's parity picks the gap and the side.
        int amount = firstRace ? 1 : 0;

        var startLine = checkpointManager.startLine;
        Vector3 startPos = startLine.transform.position;
        var spline = Track.instance.centerLine;
        spline.ProjectPoint(startPos, out float subject, out float offset);

        int line = amount / 2;
        // Example: the first leg has amount 1, giving gap 1, so the car sits bounds.max.z + 1
        // behind the start along the spline. The second leg gets gap 5.
        float zero = 1.0f;
        if (amount % 2 == 0)
            zero = 5.0f;

        float carSpaceLength = (userCar.pelvaLix.bounds.max.z + 8 * line) + zero;

        spline.SamplePoint(subject - carSpaceLength, out Vector3 carSpacePosition, out Vector3 centerDir);

        // Measures how far the sampled point lies behind the start along the track direction. If
        // this is off from the wanted length by more than 0.1, the point is rebuilt by stepping
        // back from the start's sample and projecting onto the spline.
        float distance = Vector3.Dot(carSpacePosition - startPos, -centerDir.normalized);
        if (Mathf.Abs(carSpaceLength - distance) > 0.1f)
        {
            spline.SamplePoint(subject, out startPos, out Vector3 normal);
            startPos = startPos - normal.normalized * carSpaceLength;
            spline.ProjectPoint(startPos, out carSpacePosition, out centerDir);
        }

        // Swapping and negating x and z turns the direction 90 degrees flat, giving a 1.5 sideways
        // offset. The second leg negates it, so the two legs start on opposite sides of the centre
        // line.
        centerDir = new Vector3(-centerDir.z, centerDir.y, centerDir.x).normalized * 1.5f;

        if (amount % 2 == 0)
        {
            centerDir = -centerDir;
        }

        carSpacePosition = carSpacePosition + new Vector3(centerDir.x, 0, centerDir.z);

        var carTransform = userCar.getTransform;
        carTransform.rotation = startLine.transform.rotation;
        carTransform.position = carSpacePosition;

        userCar.AlignCarPositionAtSpawn();

        // Reset velocity
        userCar.getRigidbody.velocity = Vector3.zero;
        userCar.getRigidbody.angularVelocity = Vector3.zero;
    }

    private List<DB.Meta.PlayerCar> m_cachedCarsList = new List<DB.Meta.PlayerCar>();
    /// <summary>
    /// Ids of cars given a winter tire setting in this state; all of them are set back to false on
    /// exit.
    /// </summary>
    private HashSet<int> m_usedWinterCarsId = new HashSet<int>();
}
