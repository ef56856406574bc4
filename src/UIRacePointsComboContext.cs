/*
 * Shows the drift points earned in the current run, the combo multiplier, combo readiness and a
 * speed fill bar, all pushed out through bound properties. Init supplies the DriftController,
 * Start subscribes to its events, and each Refresh call with the current point total updates the
 * display. The points counter fades in when the total starts rising. It fades out once drifting
 * has stopped and three seconds have passed since the last gain. While wrong-way warnings are
 * allowed and the car drives the wrong way, the counter is hidden at once and Refresh changes
 * nothing else.
 */
using Binding;
using Binding.Base;
using GameOverlay;
using System.Collections;
using UnityEngine;

public class UIRacePointsComboContext : BehaviourBindingTarget
{
    [SerializeField]
    private float m_speedFillBarMultiplier = BEST_SPEED_POWER;

    private DriftController m_driftController;
    private bool m_isShowingDP = false;
    private int m_currentDriftStartPoints;
    private int m_lastDriftPoints;
    /// <summary>
    /// Change made by the last fade step: positive while fading out, negative while fading in.
    /// OnEnable uses it to resume an interrupted fade.
    /// </summary>
    private float m_fadeDelta;
    /// <summary>
    /// Time.time after which the counter may fade out; every point gain pushes it 3 seconds ahead.
    /// </summary>
    private float m_hideAddedDPAt;
    private bool m_showWrongWayWarning;
 
    private const float BEST_SPEED_POWER = 0.333f;
    private const float MinSpeed = 30f;
    private const float MaxSpeed = 105;

    // Property Binding
    private FloatProperty m_comboReadyProgress = new FloatProperty();
    private FloatProperty m_dpProgressVisibility = new FloatProperty(0f);
    private StringProperty m_driftProgress = new StringProperty();
    private FloatProperty m_comboMultipiler = new FloatProperty();
    private BoolProperty m_isComboUpEvent = new BoolProperty(false);
    private BoolProperty m_isComboMultipiler = new BoolProperty(false);
    private BoolProperty m_isPointsActive = new BoolProperty(true);
    private FloatProperty m_speedFill = new FloatProperty(0.0f);

    [HideInInspector]
    public bool IsAllowWrongWay;

    private PrefsModels.GlobalModel globals;
    private Coroutine m_corotine;
    public void Init(DriftController driftController)
    {
        m_driftController = driftController;
        if(globals == null)
        {
            globals = DI.DependencyInjector.Resolve<GamePrefs>().globals;
        }
    }

    private void SetComboMultipiler(float value)
    {
        // Changes under 0.01 are ignored and clear the combo-up flag, so the flag stays true for a
        // single change only.
        if (Mathf.Abs(m_comboMultipiler.value - value) < 0.01f)
        {
            m_isComboUpEvent.value = false;
            return;
        }

        // Example: going from 1.0 to 1.5 raises the combo-up flag and shows the multiplier, and
        // going from 1.5 back to 1.0 clears both.
        m_isComboUpEvent.value = value > 1 && value > m_comboMultipiler.value;
        m_comboMultipiler.value = value;
        m_isComboMultipiler.value = value > 1;
    }

    private void OnEnable()
    {
        // A visibility strictly between 0 and 1 means disabling the object stopped a fade midway;
        // the fade resumes in the same direction.
        if (m_dpProgressVisibility.value != 0 && m_dpProgressVisibility.value != 1)
        {
            var fadeIn = m_fadeDelta < 0 ? true : false;
            FadeUI(fadeIn, false);
        }
    }

    private void OnDestroy()
    {
        if (m_driftController != null)
        {
            m_driftController.driftFailedEvent -= OnDriftFailedEventHandle;
            m_driftController.earnedPointsEvent -= OnDriftEarnedPointsEvent;
        }
    }

    void Start()
    {
        m_isPointsActive.value = GameConsole.Bool["r_points"];

        // Subscriptions happen only if Init ran before Start.
        if (m_driftController != null)
        {
            m_driftController.driftFailedEvent += OnDriftFailedEventHandle;
            m_driftController.earnedPointsEvent += OnDriftEarnedPointsEvent;
        }

        // hide on Start if KeepAliveManager.isUIHidden
        if (KeepAliveManager.isUIHidden)
        {
            FadeUI(false, true);
            m_isShowingDP = false;
        }

        UpdateDriftPointsUi(0);
        SetComboMultipiler(1.0f);
    }

    public void ResetAll()
    {
        ResetDp();
        m_lastDriftPoints = 0;
        m_fadeDelta = 0;
        m_isShowingDP = false;
        FadeUI(fadeIn: false, /*force:*/ true);
    }

    private void ResetDp()
    {
        m_driftProgress.value = "0";
    }

    private void OnDriftEarnedPointsEvent(int dp)
    {
        // Restarts the displayed count from the current total, so later gains count up from zero
        // again.
        m_currentDriftStartPoints = m_lastDriftPoints;
    }

    private void UpdateDriftPointsUi(int dp)
    {
        // Points gained since the previous Refresh; zero or a negative value means nothing new.
        int delta = dp - m_lastDriftPoints;

        // Sometimes there are unnecessary resets
        if (delta < 1)
        {
            // start hide like fade out
            if (m_driftController.driftState == Drifting.State.NoDrifting)
            {
                if (KeepAliveManager.isUIHidden)
                {
                    FadeUI(false, true);
                    m_isShowingDP = false;
                }
                else if (m_isShowingDP && Time.time > m_hideAddedDPAt)
                {
                    m_isShowingDP = false;
                    FadeUI(false, false);
                }
            }
        }
        else
        {
            if (!m_isShowingDP)
            {
                if (m_driftController.isDrift && m_driftController.tandemLeader == null)
                {
                    ResetDp();
                }

                // This equals m_lastDriftPoints, so the counter starts from the points reached
                // before this gain.
                m_currentDriftStartPoints = dp - delta;

                m_isShowingDP = true;
                FadeUI(true, false);
            }

            // Example: a start of 1000 and a total of 1250 display 250, formatted with separators.
            int currentDelta = dp - m_currentDriftStartPoints;

            // Add new points
            m_hideAddedDPAt = Time.time + 3f;

            m_driftProgress.value = UIUtils.DigitsWithSeparate(currentDelta);
        }

        m_lastDriftPoints = dp;
    }

    private bool IsWrongWayWarning()
    {
        if (!IsAllowWrongWay)
            return false;
        return m_showWrongWayWarning;
    }

    private void OnWrongWayChanged()
    {
        if (IsWrongWayWarning())
        {
            FadeUI(/*in*/ false, /*force*/ true);
        }
    }

    private void UpdateWrongWayWarning()
    {
        // Only a change in the car's wrong-way flag triggers OnWrongWayChanged.
        if (m_showWrongWayWarning != m_driftController.raceCar.wrongWay)
        {
            m_showWrongWayWarning = m_driftController.raceCar.wrongWay;
            OnWrongWayChanged();
        }
    }

    public void Refresh(int dp)
    {
        if (m_driftController == null)
            return;

        UpdateWrongWayWarning();

        if (IsWrongWayWarning())
            return;

        UpdateDriftPointsUi(dp);

        m_comboReadyProgress.value = m_driftController.comboReadyProgress;
        // InverseLerp clamps between 30 and 105 into 0..1, e.g. a speed of 67.5 gives 0.5 * 0.333
        // ≈ 0.167.
        m_speedFill.value = Mathf.InverseLerp(MinSpeed, MaxSpeed, m_driftController.driftSpeed) * m_speedFillBarMultiplier;

        SetComboMultipiler(m_driftController.comboMultipiler);
    }

    private void OnDriftFailedEventHandle()
    {
        ResetDp();
    }

    #region FadeUI
    private void FadeUI(bool fadeIn, bool force = true)
    {
        // Any running fade is stopped first, so the newest request wins.
        if(m_corotine != null)
        {
            StopCoroutine(m_corotine);
            m_corotine = null;
        }

        if (force)
        {
            m_dpProgressVisibility.value = fadeIn ? 1 : 0;
            return;
        }

        // Rates are per second, so a full fade in takes about a third of a second and a full fade
        // out half a second.
        m_corotine = StartCoroutine(_FadeUI(fadeIn, fadeSpeed: fadeIn ? 3 : 2));
    }

    private IEnumerator _FadeUI(bool fadeIn, float fadeSpeed)
    {
        float alphaEnd = fadeIn ? 1 : 0;

        while (m_dpProgressVisibility.value != alphaEnd)
        {
            float alphaCurrent = m_dpProgressVisibility.value;
            // Uses scaled Time.deltaTime, so the fade holds still while the time scale is 0.
            m_dpProgressVisibility.value = Mathf.MoveTowards(m_dpProgressVisibility.value, alphaEnd, fadeSpeed * Time.deltaTime);
            m_fadeDelta = alphaCurrent - m_dpProgressVisibility.value;
            yield return null;
        }
    }
    #endregion
}
