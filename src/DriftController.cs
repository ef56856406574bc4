/*
 * Scores drifting for the RaceCar on the same GameObject each physics step. It measures the angle
 * between the car's facing and its velocity, then runs a three-state machine: No, Drift and
 * Change. Once a drift lasts beyond a begin time, it adds drift points and experience, and it
 * steps a combo multiplier up or down through a progress bar. Totals are paid out by EarnPoints
 * when the state is or falls back to No, or when the drift fails. Achievements built in Awake
 * report bonuses through CollectAchievement, and Configure must run before FixedUpdate or Update
 * do anything.
 */
using PelvaLix;
using PelvaLix.Gameplay.ClippingZone;
using PelvaLix.Onboarding.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using RaceModeEvents;
using System.Collections.Generic;
using UnityEngine;

public class DriftController : MonoBehaviour, IDriftControllerEvents
{
    /// <summary>
    /// Band chosen by UpdateDriftQuality by comparing the points-per-second rate against three
    /// configured thresholds.
    /// </summary>
    public enum EDriftQuality
    {
        Min = 0,
        Secondary1 = 1,
        Secondary2 = 2,
        Max = 3
    }

    /// <summary>
    /// Result of GetMovementDriftType; only Forward lets a drift start, continue or recover, and
    /// Fail ends one.
    /// </summary>
    public enum MovementType
    {
        No,
        Forward,
        Fail,
        Backward
    }

    /// <summary>
    /// Drift holds while the angle stays above the minimum; Change is a grace period below it that
    /// returns to Drift or times out to No after drNoTimeLimit.
    /// </summary>
    public enum DriftState
    {
        No,
        Drift,
        Change
    }

    /// <summary>
    /// Set from ClockwiseRotation when the state becomes Drift and cleared when it becomes No.
    /// </summary>
    public enum DriftSide
    {
        No,
        Left,
        Right
    }

    private DriftControllerStats m_drStats;
    private RaceCar m_car;
    private Car m_pelvaLix;
    /// <summary>
    /// True only in steps where points are actually earned, i.e. in Drift after drBeginTimeLimit;
    /// through isDrift it also widens the Forward test in GetMovementDriftType.
    /// </summary>
    private ObscuredBool m_drift = false;

    private CheckpointManager m_checkpointManager;
    private bool m_allowDriftOnOutsideTrack;
    private bool m_allowRepeatDrift;
    private bool m_considerWrongWay;
    /// <summary>
    /// When repeat drifting is off, marks that the zone bounds must be captured on the next
    /// CheckAllowedDrift call.
    /// </summary>
    private bool m_firstDriftZoneChecked = true;

    /// <summary>
    /// Index into the configured sequence of bar targets, and the progress held toward the current
    /// target.
    /// </summary>
    private int m_sequenceDpIndex = 0;
    private float m_sequenceDpProgress = 0f;

    private MovementType m_movementType;
    private DriftState m_driftState;

    private ObscuredFloat m_driftTime;
    /// <summary>
    /// Seconds spent in Change without recovering, compared against drNoTimeLimit.
    /// </summary>
    private float m_noDriftTime;

    /// <summary>
    /// Running totals for the current drift: driving points, achievement points and experience;
    /// EarnPoints pays them out and zeroes them.
    /// </summary>
    private ObscuredFloat m_expPoints;
    private ObscuredFloat m_driftPoints;
    private ObscuredFloat m_extraDriftPoints;
    /// <summary>
    /// Receives every point delta and is flushed in OnDisable.
    /// </summary>
    private StatsCachedUpdater m_driftScoreStatUpdater;

    /// <summary>
    /// Recomputed from speed every step by CalcMinDriftAngle.
    /// </summary>
    private float m_minDriftAngle;
    private ObscuredFloat m_driftAngle;
    private ObscuredFloat m_signAngle;
    private ObscuredFloat m_speed;

    /// <summary>
    /// Forward-distance window where drifting is allowed when repeat drifts are off; it shrinks as
    /// the car advances.
    /// </summary>
    private float m_startDriftZone;
    private float m_endDriftZone;

    private List<BaseDriftAchievement> m_achievementList = new List<BaseDriftAchievement>();

    private bool m_start;

    /// <summary>
    /// Stays 1 for a solo car or leader; a tandem follower recomputes it every step from its gap
    /// and heading to the leader.
    /// </summary>
    private ObscuredFloat m_tandemMultiplier = new ObscuredFloat(1f);
    public RaceCar tandemLeader;
    private ObscuredFloat m_comboMultipiler;
    private ObscuredFloat m_comboReadyProgress;
    private ObscuredFloat m_pointsEarnSpeed;

    /// <summary>
    /// Speed band in km/h over which the minimum drift angle is interpolated.
    /// </summary>
    private const float SPEED_RANGE_MIN = 30f;
    private const float SPEED_RANGE_MAX = 120f;

    /// <summary>
    /// The minimum angle is 20 degrees at or below 30 km/h and 10 at or above 120 km/h;
    /// ANG_RANGE_MAX also serves as the tandem gap cutoff and as the floor of the scoring angle.
    /// </summary>
    private const float ANG_RANGE_MIN = 20f;
    private const float ANG_RANGE_MAX = 10f;

    /// <summary>
    /// At or below this speed the state is forced back to No.
    /// </summary>
    private const float START_SPEED_LIMIT = 30f;

    /// <summary>
    /// Slack allowed on both sides of the drift zone bounds.
    /// </summary>
    private const float DISTANCE_TOLERANCE = 2f;

    public EDriftQuality driftQuality { get; private set; }
    public DriftSide driftSide { get; private set; }

    public event System.Action<float> multiplierIncEvent;
    public event System.Action<float> comboPenaltyEvent;
    public event System.Action driftFailedEvent;
    public event System.Action<int> earnedPointsEvent;

    /// <summary>
    /// Setting this re-arms the zone capture, so the next check records new bounds from the current
    /// position.
    /// </summary>
    public bool allowRepeatDrift
    {
        get => m_allowRepeatDrift;
        set
        {
            m_allowRepeatDrift = value;
            m_firstDriftZoneChecked = true;
        }
    }

    public MovementType TypeMovement => m_movementType;
    public float signAngle => m_signAngle.Get();

    public RaceCar raceCar => m_car;

    public bool isDrift => m_drift;

    public float tandemMultiplier => m_tandemMultiplier.Get();
    public float comboMultipiler => m_comboMultipiler.Get();
    public float comboReadyProgress => m_comboReadyProgress.Get();
    public float driftAngle => m_driftAngle.Get();
    /// <summary>
    /// Floored sum paid out; for example 12.7 driving points plus 3.6 from achievements gives 16.
    /// </summary>
    public int pointsAndExtraPoints => Mathf.FloorToInt(m_driftPoints.Get() + m_extraDriftPoints.Get());
    public float pointsEarnSpeed => m_pointsEarnSpeed.Get();

    public float driftSpeed => m_speed.Get();

    public DriftState driftState
    {
        get => m_driftState;
        // Every assignment runs DriftStateChanged, even when the value is unchanged.
        private set
        {
            m_driftState = value;
            DriftStateChanged(m_driftState);
        }
    }

    public Queue<ClippingZoneInfo> queueClippingZones { get; private set; }
    /// <summary>
    /// Clears only for a car with no tandem leader.
    /// </summary>
    public void ResetClippingQueues()
    {
        if (tandemLeader == null)
        {
            queueClippingPoints.Clear();
            queueClippingZones.Clear();
        }
    }
    public Queue<ClippingPointInfo> queueClippingPoints { get; private set; }
    public Queue<ClippingPointInfo> queueCustomClippingPoints { get; private set; }

    /// <summary>
    /// As with any Queue, these throw when the queue is empty, so callers must check Count first.
    /// </summary>
    public ClippingZoneInfo DequeueClippingZoneInfo() => queueClippingZones.Dequeue();
    public ClippingPointInfo DequeueClippingPointInfo() => queueClippingPoints.Dequeue();
    private bool m_IsInitiated = false;
    private bool m_IsWinterfallTrackActive = false;
    private bool m_IsVoodoActive = false;
    private bool m_IsCamaroActive = false;

    private void Awake()
    {
        queueClippingZones = new Queue<ClippingZoneInfo>();
        queueClippingPoints = new Queue<ClippingPointInfo>();
        queueCustomClippingPoints = new Queue<ClippingPointInfo>();

        m_drStats = ScriptableSingleton<DriftControllerStats>.instance;

        if (m_drStats == null)
        {
            Debug.LogError("Couldn't find driftcontroller configs");
        }

        m_car = GetComponent<RaceCar>();
        if (m_car)
        {
            m_car.attachedDriftController = this;
            m_pelvaLix = m_car.pelvaLix;
        }
        m_driftScoreStatUpdater = new(StatsManager.EStats.DriftScore, 5000);
        // List order is the order in which UpdateAchievements ticks them; entries that call
        // DeacivateInTandems are skipped for tandem cars.
        m_achievementList.Add(new DriftFailedAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.None)));
        m_achievementList.Add(new DriftSpeedAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.Speed)).DeacivateInTandems());
        m_achievementList.Add(new DriftChangeAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.SideChange)).DeacivateInTandems());
        m_achievementList.Add(new DriftAngleAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.Angle)).DeacivateInTandems());
        m_achievementList.Add(new DriftAccuracyAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.Accuracy)).DeacivateInTandems());
        m_achievementList.Add(new DriftQualityAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.Quality)).DeacivateInTandems());
        m_achievementList.Add(new DriftJumpAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.Jump)).DeacivateInTandems());
        m_achievementList.Add(new DriftBackwardAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.Backward)).DeacivateInTandems());
        m_achievementList.Add(new DriftKissTheWallAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.KissTheWall)).DeacivateInTandems());
        m_achievementList.Add(new DriftClippingZoneAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.ClippingZone)));
        m_achievementList.Add(new DriftClippingPointAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.ClippingPoint)));
        m_achievementList.Add(new CustomEventAchievement(this, m_drStats.GetAchievementTable(BaseDriftAchievement.AchievementType.CustomForEvent)));
    }

    /// <summary>
    /// Clears m_start, so Configure must run again before scoring resumes.
    /// </summary>
    private void OnEnable()
    {
        m_start = false;
        m_drift = false;
        driftState = DriftState.No;

        ResetParams();
        // The combo and bar return to their minimum and totals are zeroed without being paid out.
        ClearDp();

        SubscribeAchievements();
    }

    private void OnDisable()
    {
        UnsubscribeAchievements();
        // Pushes any pending score delta so disabling the component does not drop it.
        m_driftScoreStatUpdater.SendCurrentToStat();
    }

    /// <summary>
    /// The gate comes first, then angle and speed, then the threshold, then the three state
    /// handlers in order, then scoring. A transition made by one handler is seen by the next in the
    /// same step.
    /// </summary>
    private void FixedUpdate()
    {
        if (!m_car || !m_start)
        {
            return;
        }

        // Check if drift active
        if (!CheckAllowedDrift())
        {
            // A drift in progress is paid out as a failure the moment drifting becomes disallowed.
            if (driftState != DriftState.No)
            {
                DriftFail();
            }
            return;
        }

        // Common values
        float dt = Time.deltaTime;

        // Drift calulation
        if (m_pelvaLix.speedMPS > 0.01f)
        {
            // Only above 0.01 m/s is the velocity direction usable; otherwise the angle is zero
            // and movement is No.
            m_driftAngle.Set(GetDriftAngle(m_pelvaLix, out var forwardSide));
            m_movementType = GetMovementDriftType(m_car, driftAngle, forwardSide);
        }
        else
        {
            m_driftAngle.Set(0f);
            m_movementType = MovementType.No;
        }

        float speed = m_pelvaLix.speedKMH;
        m_speed.Set(speed);

        // UpdateDriftStateNo then pays out the held totals in this same step.
        if (speed <= START_SPEED_LIMIT)
        {
            driftState = DriftState.No;
        }

        // FSM drift analizer
        CalcMinDriftAngle();
        UpdateDriftStateNo();
        UpdateDriftStateDrift(dt);
        UpdateDriftStateChange(dt);

        // FSM controller
        AnalizeDriftState(dt);
    }

    /// <summary>
    /// Achievements tick per frame, only for a solo car or a car that is its own leader.
    /// </summary>
    private void Update()
    {
        if (!m_car || !m_start)
        {
            return;
        }
        if (tandemLeader == null || tandemLeader == m_car)
        {
            UpdateAchievements(Time.deltaTime);
        }
    }

    /// <summary>
    /// With up (0,1,0) and fwd (0,0,1), a target of (1,0,0) gives a cross of (0,1,0) and returns 1,
    /// while (-1,0,0) returns -1; parallel vectors return 1.
    /// </summary>
    public float AngleDir(Vector3 fwd, Vector3 targetDir, Vector3 up)
    {
        if (Vector3.Dot(Vector3.Cross(fwd, targetDir), up) < 0)
        {
            return -1f;
        }

        return 1f;
    }

    /// <summary>
    /// Pays out and clears the totals without changing the state or the combo.
    /// </summary>
    public void ForceEarnPoints()
    {
        EarnPoints();
    }

    /// <summary>
    /// Unlike DriftFail, this never raises driftFailedEvent.
    /// </summary>
    public void StopDrift()
    {
        ResetAchievements();
        EarnPoints();
        driftState = DriftState.No;
        m_drift = false;
        ResetParams();
    }

    /// <summary>
    /// Sets the repeat flag directly, without re-arming the zone capture the property setter does;
    /// the checkpoint manager is required by CheckAllowedDrift on every step.
    /// </summary>
    public void Configure(bool allowDriftOnOutsideTrack, bool allowRepeatDrift, bool considerWrongWay, CheckpointManager checkpointManager)
    {
        m_allowDriftOnOutsideTrack = allowDriftOnOutsideTrack;
        m_allowRepeatDrift = allowRepeatDrift;
        m_considerWrongWay = considerWrongWay;
        m_checkpointManager = checkpointManager;
        m_start = true;
    }

    /// <summary>
    /// CollectAchievement is the one callback through which every achievement reports a reward.
    /// </summary>
    private void SubscribeAchievements()
    {
        for (var i = 0; i < m_achievementList.Count; i++)
            m_achievementList[i].Subscribe(CollectAchievement);
    }

    private void UnsubscribeAchievements()
    {
        for (var i = 0; i < m_achievementList.Count; i++)
            m_achievementList[i].Unsubscribe(CollectAchievement);
    }

    /// <summary>
    /// For a tandem car only achievements flagged to work in tandems are ticked.
    /// </summary>
    private void UpdateAchievements(float dt)
    {
        for (int i = m_achievementList.Count, k = 0; k < i; k++)
        {
            BaseDriftAchievement achiv = m_achievementList[k];
            if (tandemLeader == null || achiv.isWorkInTandems)
                achiv.Update(dt);
        }
    }

    private void ResetAchievements()
    {
        foreach (var achiv in m_achievementList)
            achiv?.Reset();
    }

    /// <summary>
    /// Most rewards are multiplied by the floored combo; for example 100 at combo 2.7 becomes 200.
    /// Clipping, Addition and KissTheWall rewards stay at 100.
    /// </summary>
    private void CollectAchievement(BaseDriftAchievement.AchievementType type, int order, float reward)
    {
        if (type != BaseDriftAchievement.AchievementType.ClippingZone &&
            type != BaseDriftAchievement.AchievementType.ClippingPoint &&
            type != BaseDriftAchievement.AchievementType.Addition &&
            type != BaseDriftAchievement.AchievementType.KissTheWall)
        {
            reward *= Mathf.FloorToInt(comboMultipiler);
        }

        // Stats and the popup get the floored value; the unfloored reward goes into the totals and
        // the score updater.
        int rewardInt = Mathf.FloorToInt(reward);

        var statsEnum = type.ToStat();

        if (statsEnum != StatsManager.EStats.None)
        {
            StatsManager.AddToStat(statsEnum, rewardInt);
        }

        m_extraDriftPoints.Add(reward);
        m_driftScoreStatUpdater.AddDelta(reward);

        if (type != BaseDriftAchievement.AchievementType.Addition)
        {
            UIDriftEventsContext.Show(type, order, rewardInt);
        }
    }

    /// <summary>
    /// These three methods only enqueue; the entries are consumed through the public queues and
    /// dequeue methods.
    /// </summary>
    public void ClippingZoneReaction(ClippingZoneInfo zone)
    {
        queueClippingZones.Enqueue(zone);
    }

    public void ClippingPointReaction(ClippingPointInfo point)
    {
        queueClippingPoints.Enqueue(point);
    }

    public void CustomClippingPointReaction(ClippingPointInfo point)
    {
        queueCustomClippingPoints.Enqueue(point);
    }

    /// <summary>
    /// While idle, every step resets the timer and combo and pays out anything held, so totals
    /// survive only in Drift or Change. Entering Drift needs speed above 30 km/h, an angle above
    /// the speed-based minimum, Forward movement and ground contact.
    /// </summary>
    private void UpdateDriftStateNo()
    {
        if (driftState != DriftState.No)
        {
            return;
        }
        if (m_speed.Get() > START_SPEED_LIMIT && m_driftAngle.Get() > m_minDriftAngle && m_movementType == MovementType.Forward && m_car.onGround)
        {
            driftState = DriftState.Drift;
            UIDriftEventsContext.ResetDriftFail();
        }

        // This also runs in the step that enters Drift, so a new drift starts from zero time and
        // the minimum combo.
        ResetParams();
        EarnPoints();
    }

    /// <summary>
    /// Counts time toward drBeginTimeLimit. Dropping below the minimum angle while still moving
    /// forward starts a grace period, whereas Fail ends the drift outright.
    /// </summary>
    private void UpdateDriftStateDrift(float dt)
    {
        if (driftState != DriftState.Drift)
        {
            return;
        }

        m_driftTime.Add(dt);
        if (m_driftAngle.Get() < m_minDriftAngle && m_movementType == MovementType.Forward)
        {
            driftState = DriftState.Change;
            m_noDriftTime = 0f;
        }
        // Fail and Forward exclude each other, so at most one of these two branches applies.
        if (m_movementType == MovementType.Fail)
        {
            DriftFail();
        }
    }

    /// <summary>
    /// Drift time keeps growing during the grace period. A timeout sets No after UpdateDriftStateNo
    /// has already run, so the payout happens on the next step.
    /// </summary>
    private void UpdateDriftStateChange(float dt)
    {
        if (driftState != DriftState.Change)
        {
            return;
        }

        m_driftTime.Add(dt);
        m_noDriftTime += dt;

        if (m_noDriftTime > m_drStats.drNoTimeLimit)
        {
            driftState = DriftState.No;
            return;
        }

        if (m_driftAngle.Get() > m_minDriftAngle && m_movementType == MovementType.Forward)
        {
            driftState = DriftState.Drift;
        }
    }

    public void RegisterCollision(Collision collInfo)
    {

    }

    /// <summary>
    /// Updates the tandem factors for a follower, then adds this step's points once the drift has
    /// lasted past drBeginTimeLimit, and finally updates the combo and quality.
    /// </summary>
    private void AnalizeDriftState(float dt)
    {
        float receivedDp = 0f;
        if (tandemLeader != null && tandemLeader != m_car)
        {
            //sync combo from tandemLeader
            m_car.positionOnSpline.track.centerLine.ProjectPoint(tandemLeader.getTransform.position, out float tandemLeaderDist, out _);
            m_car.positionOnSpline.track.centerLine.ProjectPoint(m_car.getTransform.position, out float myDist, out _);
            // Gaps are distances along the track centre line. Under 10 the combo value is 5, and
            // beyond that it drops by 1 for every 5 further units; for example a gap of 20 gives 5
            // - 10/5 = 3, and 35 or more gives 0.
            float tandemDistDiff = Mathf.Abs(tandemLeaderDist - myDist);
            float tandemAngDiff = Quaternion.Angle(transform.rotation, tandemLeader.transform.rotation);
            float tandemLeaderComboValue = tandemDistDiff < ANG_RANGE_MAX ? 5f : Mathf.Clamp(5f - (tandemDistDiff - ANG_RANGE_MAX) / 5f, 0f, 5f);
            // The heading factor falls from 1 when aligned to 0 at 90 degrees apart; 30 degrees
            // gives about 0.667, so a gap of 20 yields a tandem multiplier of 3 × 0.667 = 2.
            float tandemLeaderComboMultiplier = Mathf.Clamp01(1 - tandemAngDiff / 90f);
            m_tandemMultiplier.Set(tandemLeaderComboValue * tandemLeaderComboMultiplier);
            m_comboReadyProgress.Set(tandemLeaderComboValue / 5f);
            m_comboMultipiler.Set(tandemLeaderComboMultiplier);
            // A follower that is ahead of its leader along the line earns nothing.
            if (myDist > tandemLeaderDist)
            {
                m_tandemMultiplier.Set(0f);
            }
        }

        if (driftState == DriftState.Drift && m_driftTime.Get() > m_drStats.drBeginTimeLimit)
        {
            m_drift = true;
            // The angle is floored at 10 and reduced by 5, and the speed is reduced by 20. At 30
            // degrees and 80 km/h this gives 25 × 60 × dt × calcDpCoeff, further scaled by 60/65
            // when useSpeedMultiplier is set.
            float rawAngle = Mathf.Max(m_driftAngle.Get(), ANG_RANGE_MAX) - 5f;
            float rawSpeed = driftSpeed - ANG_RANGE_MIN;

            float dp = rawAngle * rawSpeed * dt * m_drStats.calcDpCoeff;

            if (m_drStats.useSpeedMultiplier)
            {
                dp *= Mathf.Clamp(rawSpeed, 0, 90) / 65f;
            }
            receivedDp = dp;

            // Base points per second before any multiplier; this rate drives both the combo bar
            // and the quality.
            m_pointsEarnSpeed.Set(dt > 0 ? dp / dt : 0);

            if (tandemLeader != null && tandemLeader != m_car)
            {
                // A follower gets five times the base points scaled by the tandem multiplier, and
                // its experience grows by time times that multiplier.
                float receivedDpResult = 5f * dp * m_tandemMultiplier.Get();
                m_driftPoints.Add(receivedDpResult);
                m_driftScoreStatUpdater.AddDelta(receivedDpResult);
                m_expPoints.Add(dt * m_tandemMultiplier.Get());
            }
            else
            {
                // For a solo car or leader the tandem multiplier is pinned to 1, and the combo
                // scales both points and experience.
                m_tandemMultiplier.Set(1f);

                float receivedDpResult = dp * comboMultipiler;
                m_driftPoints.Add(receivedDpResult);
                m_driftScoreStatUpdater.AddDelta(receivedDpResult);
                m_expPoints.Add(dt * comboMultipiler);
            }
        }
        else
        {
            m_drift = false;
            m_pointsEarnSpeed.Set(0);
        }

        // receivedDp is zero in non-scoring steps, so the bar can only fill when that rate
        // threshold is met.
        ComboUpdate(receivedDp, dt);
        UpdateDriftQuality(pointsEarnSpeed);
    }

    /// <summary>
    /// Fills the bar toward the current sequence target while the rate beats the threshold for the
    /// current combo level, and at 99% full steps the combo up. Otherwise the bar drains, and an
    /// empty bar steps the combo down. The threshold index is the floored combo minus one, so combo
    /// 1.x reads entry 0.
    /// </summary>
    private void ComboUpdate(float dp, float dt)
    {
        int sequenceDp = m_drStats.GetSequenceDp(m_sequenceDpIndex);

        DriftControllerStats.DpProgressInfo progressInfo = m_drStats.GetDpProgressInfo(Mathf.FloorToInt(comboMultipiler) - 1);
        if (pointsEarnSpeed > progressInfo.thresholdDpSpeed) // Bar progress increase
        {
            m_sequenceDpProgress += dp;
            m_sequenceDpProgress = Mathf.Clamp(m_sequenceDpProgress, 0f, sequenceDp);

            var progress = sequenceDp > 0 ? (m_sequenceDpProgress / sequenceDp) : 0;
            bool maxCombo = progress >= 0.99f;

            m_comboReadyProgress.Set(Mathf.Clamp01(progress));

            if (maxCombo && comboMultipiler < m_drStats.maxCombo)
            {
                float combo = comboMultipiler + m_drStats.comboDelta;
                combo = Mathf.Clamp(combo, m_drStats.minCombo, m_drStats.maxCombo);
                // Rounded to one decimal, with 0.001 added so that a value just under a whole
                // number still floors to it; for example 1.5 + 0.5 is stored as 2.001 and floors
                // to 2.
                m_comboMultipiler.Set(Mathf.RoundToInt(combo * 10f) / 10f + 0.001f);

                multiplierIncEvent.Call(m_drStats.comboDelta);

                SequenceIncNextDp();
            }
        }
        else // Bar progress decrease
        {
            // A full bar drains in decreaseTime seconds; for example a target of 200 with
            // decreaseTime 4 loses 50 per second.
            float speed = progressInfo.decreaseTime > 0 ? sequenceDp / progressInfo.decreaseTime : 0;
            m_sequenceDpProgress -= speed * dt;
            m_sequenceDpProgress = Mathf.Clamp(m_sequenceDpProgress, 0f, sequenceDp);

            var progress = sequenceDp > 0 ? (m_sequenceDpProgress / sequenceDp) : 0;
            m_comboReadyProgress.Set(Mathf.Clamp01(progress));

            if (progress <= 0f)
            {
                // Dropping a level refills the bar to the previous target, so the next drop needs
                // another full drain; at the minimum combo the bar is simply cleared.
                if (comboMultipiler > m_drStats.minCombo)
                {
                    m_comboMultipiler.Set(Mathf.Clamp(m_comboMultipiler.Get() - m_drStats.comboDelta, m_drStats.minCombo, m_drStats.maxCombo));

                    SequenceDecNextDp();
                }
                else
                {
                    ClearSequenceProgress();
                }
            }
        }

    }

    /// <summary>
    /// Lowers the combo by the given amount within the configured range, empties the bar and raises
    /// comboPenaltyEvent.
    /// </summary>
    private void ComboPenalty(float amount)
    {
        m_comboMultipiler.Set(Mathf.Clamp(m_comboMultipiler.Get() - amount, m_drStats.minCombo, m_drStats.maxCombo));
        ClearSequenceProgress();
        comboPenaltyEvent.Call(amount);
    }

    /// <summary>
    /// Change has no case here, so it keeps the side chosen when Drift began.
    /// </summary>
    private void DriftStateChanged(DriftState drState)
    {
        switch (drState)
        {
            case DriftState.Drift:
                driftSide = ClockwiseRotation() ? DriftSide.Left : DriftSide.Right;
                break;
            case DriftState.No:
                driftSide = DriftSide.No;
                break;
        }
    }

    /// <summary>
    /// Refuses drifting when total time is null or at most 0.2, on wrong way when that is
    /// considered, off road, outside the zone window when repeats are off, or outside the track
    /// unless that is allowed.
    /// </summary>
    private bool CheckAllowedDrift()
    {
        var playerTotalTime = m_checkpointManager.GetTotalTime(m_car, true);
        if (playerTotalTime == null || playerTotalTime <= .2f)
        {
            return false;
        }

        if (m_considerWrongWay && m_car.wrongWay)
        {
            return false;
        }

        if (m_car.offRoad)
        {
            return false;
        }

        if (!m_allowRepeatDrift)
        {
            // On the first check the window starts at the current forward distance, which is
            // refused above 1000 metres, and ends at the track configuration length.
            float distance = m_checkpointManager.GetForwardDistanceFromStart(m_car);
            if (m_firstDriftZoneChecked)
            {
                if (distance > 1000f) // meters
                {
                    return false;
                }

                m_firstDriftZoneChecked = false;

                m_startDriftZone = distance;
                m_endDriftZone = m_checkpointManager.GetTrackConfigurationLength(m_car);
            }

            if (!(m_startDriftZone - DISTANCE_TOLERANCE < distance && distance < m_endDriftZone + DISTANCE_TOLERANCE))
            {
                return false;
            }

            // The bound nearer the car is pulled to its position, so the window closes behind it.
            // For example, with bounds 50 and 1500, a car at 120 moves the start to 120 and cannot
            // drift again below 118.
            if (Mathf.Abs(distance - m_startDriftZone) < Mathf.Abs(distance - m_endDriftZone))
            {
                m_startDriftZone = Mathf.Max(distance, m_startDriftZone);
            }
            else
            {
                m_endDriftZone = Mathf.Min(distance, m_endDriftZone);
            }
        }

        if (!m_allowDriftOnOutsideTrack && !m_car.positionOnSpline.isInsideTrack)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Linear blend; at 75 km/h speedLerp is 0.5 and the minimum angle is 15 degrees.
    /// </summary>
    private void CalcMinDriftAngle()
    {
        float speedLerp = Mathf.Clamp01((m_speed.Get() - SPEED_RANGE_MIN) / (SPEED_RANGE_MAX - SPEED_RANGE_MIN));
        m_minDriftAngle = ANG_RANGE_MIN * (1f - speedLerp) + ANG_RANGE_MAX * speedLerp;
    }

    /// <summary>
    /// Same blend using another car's speed, leaving this controller's state untouched.
    /// </summary>
    public float CalcMinDriftAngleOtherCar(RaceCar raceCar)
    {
        float speedLerp = Mathf.Clamp01((raceCar.pelvaLix.speedKMH - SPEED_RANGE_MIN) / (SPEED_RANGE_MAX - SPEED_RANGE_MIN));
        return ANG_RANGE_MIN * (1f - speedLerp) + ANG_RANGE_MAX * speedLerp;
    }

    /// <summary>
    /// With no car given it uses this controller's own car; GetDriftAngle also overwrites
    /// m_signAngle.
    /// </summary>
    public void CalcDriftAngleAndForwardSide(out float driftAngle, out MovementType movementType, RaceCar raceCar = null)
    {
        RaceCar _raceCar = raceCar == null ? m_car : raceCar;
        Car pelvaLix = raceCar == null ? m_pelvaLix : raceCar.pelvaLix;

        driftAngle = GetDriftAngle(pelvaLix, out var dotProduct);
        movementType = GetMovementDriftType(_raceCar, driftAngle, dotProduct);
    }

    /// <summary>
    /// Mirrors the No-to-Drift entry test for another car. Because GetMovementDriftType treats any
    /// other car as drifting, angles under angleBackwardLimit count as moving.
    /// </summary>
    public bool isDriftOtherCar(RaceCar raceCar)
    {
        if (raceCar == null)
        {
            return false;
        }
        float otherMinDriftAngle = CalcMinDriftAngleOtherCar(raceCar);
        float driftAngle = GetDriftAngle(raceCar.pelvaLix, out var dotProduct);
        MovementType movementDriftType = GetMovementDriftType(raceCar, driftAngle, dotProduct);
        return raceCar.pelvaLix.speedKMH > START_SPEED_LIMIT && driftAngle > otherMinDriftAngle && movementDriftType == MovementType.Forward && raceCar.onGround;
    }

    /// <summary>
    /// Uses arccos of the dot of facing and unit velocity, clamped against rounding; for example a
    /// dot of 0.866 gives 30 degrees.
    /// </summary>
    private float GetDriftAngle(Car car, out float dotProduct)
    {
        dotProduct = Vector3.Dot(car.getTransform.forward, car.getRigidbody.velocity.normalized);
        m_signAngle.Set(AngleDir(car.getTransform.forward, car.getRigidbody.velocity.normalized, car.getTransform.up));
        return Mathf.Acos(Mathf.Clamp(dotProduct, -1, 1)) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// A flipped car, or missing stats, gives Fail. Forward motion, or an angle under
    /// angleBackwardLimit while drifting or for another car, gives Forward below angleBackwardMin
    /// and Backward otherwise. Anything else gives Fail above angleBackwardLimit and No otherwise.
    /// </summary>
    private MovementType GetMovementDriftType(RaceCar car, float angle, float dotProduct)
    {
        if (!car.flipped && m_drStats)
        {
            if (dotProduct > 0 || (angle < m_drStats.angleBackwardLimit && (isDrift || car != m_car)))
            {
                return angle < m_drStats.angleBackwardMin ? MovementType.Forward : MovementType.Backward;
            }
            else
            {
                return angle > m_drStats.angleBackwardLimit ? MovementType.Fail : MovementType.No;
            }
        }
        return MovementType.Fail;
    }

    /// <summary>
    /// True when the velocity points to the right of the facing about world up, which
    /// DriftStateChanged maps to Left.
    /// </summary>
    private bool ClockwiseRotation()
    {
        var val = Vector3.Cross(m_pelvaLix.getTransform.forward, m_pelvaLix.velocity.normalized);
        return Vector3.Dot(val, Vector3.up) > 0;
    }

    /// <summary>
    /// Pays the integer total to event-specific stats, earnedPointsEvent and a game event, reports
    /// experience, then clears all totals. The three stat flags are read on the first positive
    /// payout and kept after that.
    /// </summary>
    private void EarnPoints()
    {
        if (pointsAndExtraPoints > 0)
        {
            if (!m_IsInitiated)
            {
                m_IsInitiated = true;
                m_IsWinterfallTrackActive = StatsManager.IsWinterfallTrackActive();
                m_IsVoodoActive = StatsManager.IsVoodoActive();
                m_IsCamaroActive = StatsManager.IsCamaroActive();
            }
            var value = pointsAndExtraPoints;
            if (m_IsWinterfallTrackActive) StatsManager.AddToStat(StatsManager.EStats.WinterDrift, value);
            if (m_IsVoodoActive) StatsManager.AddToStat(StatsManager.EStats.Voodoo, value);
            if (m_IsCamaroActive) StatsManager.AddToStat(StatsManager.EStats.DriftGuardian, value);

            earnedPointsEvent.Call(pointsAndExtraPoints);

            if (States.mainCurrent is BaseRaceModeState currentState)
            {
                GameEvents.DriftPointsEarned(new GameEvents.DriftPointsInfo(m_driftPoints.Get(), currentState.currentDriftPoints));
            }
        }


        if (m_expPoints.Get() > 0)
        {
            GameEvents.DriftExpEarned(new GameEvents.DriftExpInfo(m_expPoints.Get()));
        }

        ClearDp();
    }

    /// <summary>
    /// Records whether anything was earned before the payout clears it, so driftFailedEvent fires
    /// only for a drift that had points.
    /// </summary>
    private void DriftFail()
    {
        bool drFail = pointsAndExtraPoints > 0;

        driftState = DriftState.No;
        m_drift = false;

        ResetParams();
        EarnPoints();

        if (drFail)
        {
            driftFailedEvent.Call();
        }
    }

    private void ClearDp()
    {
        m_driftPoints.Set(0f);
        m_extraDriftPoints.Set(0f);
        m_expPoints.Set(0f);
        driftQuality = EDriftQuality.Min;
    }

    /// <summary>
    /// Resets the timers, the combo to minCombo and the bar; totals are left for EarnPoints.
    /// </summary>
    private void ResetParams()
    {
        m_noDriftTime = 0f;
        m_driftTime.Set(0f);

        m_comboMultipiler.Set(m_drStats.minCombo);
        ClearSequenceProgress();
    }

    /// <summary>
    /// At the last target, reaching the top clears back to the first target instead of advancing.
    /// </summary>
    private void SequenceIncNextDp()
    {
        if (m_sequenceDpIndex < m_drStats.sequenceDpLength - 1)
        {
            m_sequenceDpIndex++;
            m_sequenceDpProgress = 0f;
            m_comboReadyProgress.Set(0f);
        }
        else
        {
            ClearSequenceProgress();
        }
    }

    /// <summary>
    /// Moves to the previous target, wrapping from the first to the last, and fills the bar to that
    /// target.
    /// </summary>
    private void SequenceDecNextDp()
    {
        if (m_sequenceDpIndex > 0)
        {
            m_sequenceDpIndex--;
        }
        else
        {
            m_sequenceDpIndex = m_drStats.sequenceDpLength - 1;
        }

        m_sequenceDpProgress = m_drStats.GetSequenceDp(m_sequenceDpIndex);
        m_comboReadyProgress.Set(1f);
    }

    private void ClearSequenceProgress()
    {
        m_sequenceDpIndex = 0;
        m_sequenceDpProgress = 0f;
        m_comboReadyProgress.Set(0f);
    }

    /// <summary>
    /// For example, with thresholds 10, 20 and 40, a rate of 25 gives Secondary2.
    /// </summary>
    private void UpdateDriftQuality(float dpSpeed)
    {
        if (dpSpeed < m_drStats.qualityDpSpeed_1)
        {
            driftQuality = EDriftQuality.Min;
        }
        else if (dpSpeed < m_drStats.qualityDpSpeed_2)
        {
            driftQuality = EDriftQuality.Secondary1;
        }
        else if (dpSpeed < m_drStats.qualityDpSpeed_3)
        {
            driftQuality = EDriftQuality.Secondary2;
        }
        else
        {
            driftQuality = EDriftQuality.Max;
        }
    }
}
