/*
 * Drives a race dashboard from a RaceCar, with SetCar choosing the car and working out a rounded
 * rev limit. Start resolves the game prefs and the car's drift controller. Each Update reads rpm,
 * speed and gear from the car's pelvaLix and adds distance to a per-car mileage total stored in
 * the prefs stats. It then writes the derived fills, needle angle, warning flags, unit label and
 * gear text and color into binding properties, and sets the speed and odometer TMP texts directly.
 * Previous-value fields skip rewriting unchanged text and gear, and leading zeros in both texts
 * are dimmed by coloring their glyph vertices.
 */
using System;
using Binding;
using Binding.Base;
using PelvaLix.Plugins.Core.UnityLib;
using PelvaLix.Plugins.WorldObjects;
using PrefsModels;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class UIRaceSpeedometerContext : BehaviourBindingTarget
{
    private const string KM_H = "km/h";
    private const string MP_H = "mp/h";
    private const string D7_FORMAT = "D7";
    private const string R = "R";
    private const string N = "N";

    /// <summary>
    /// Fill values at m_minRPM and m_maxRPM; Update blends between them by the normalized rpm.
    /// </summary>
    [SerializeField] private float m_minFill = 1f;
    [SerializeField] private float m_maxFill = 1f;

    public TMP_Text speedUnit;
    public TMP_Text distanceUnit;

    public float colorAlphaOn = 1f;
    public float colorAlphaOff = 0.5f;

    public Color GEAR_R = Color.red;
    public Color GEAR_N = Color.grey;
    public Color GEAR_D = Color.white;

    public Color32 zeroGrayColorOn = Color.gray;
    public Color32 zeroGrayColorOff = Color.gray;

    private FloatProperty m_currentAngle = new FloatProperty();
    private FloatProperty m_speedFill = new FloatProperty();
    private FloatProperty m_speedFillMask = new FloatProperty();
    private FloatProperty m_overheadFill = new FloatProperty();
    private FloatProperty m_speedOverheadFill = new FloatProperty();
    private BoolProperty m_handbrake = new BoolProperty(false);
    private BoolProperty m_ignitionEnabled = new BoolProperty(false);
    private BoolProperty m_checkEngine = new BoolProperty(false);
    private BoolProperty m_isDrift = new BoolProperty(false);
    private StringProperty m_speedValue = new StringProperty();
    private StringProperty m_speedUnit = new StringProperty();
    /// <summary>
    /// Start at -1 so the first non-negative floored value differs and is written.
    /// </summary>
    private int m_prevShowSpeed = -1;
    private int m_prevShowDist = -1;
    private StringProperty m_gearStr = new StringProperty();
    private ColorProperty m_gearColor = new ColorProperty(Color.white);
    private BoolProperty m_gearLimitIndication = new BoolProperty(false);
    private BoolProperty m_showMileage = new BoolProperty(true);

    private bool m_prevIgnition;

    [SerializeField] private float m_currentRPM;
    [SerializeField] private float m_currentSpeed;
    [SerializeField] private int m_currentGear;

    [SerializeField] private float m_minRPM;
    [SerializeField] private float m_maxRPM;
    [SerializeField] private float m_angleZMin;
    [SerializeField] private float m_angleZMax;

    [SerializeField] private RaceCar m_car;

    private float m_rangeRPM;
    private float m_invRangeRPM;

    /// <summary>
    /// Null forces the gear text and color to be rebuilt on the next Update; an ignition change
    /// clears it so the alpha is reapplied.
    /// </summary>
    private int? m_prevGear;
    private bool? m_prevSpeedUnitKMH;

    private GlobalModel m_globals;
    private DriftController m_driftController;
    private GamePrefs m_gamePrefs;
    private float m_counterMiles;
    private bool m_mileageCounterInited;
    private int m_carId;
    /// <summary>
    /// Highest multiple of 1000 that is at least 500 below the engine limiter; caps the rpm fill
    /// and triggers the limit indication.
    /// </summary>
    private float revLimiter;

    public void SetCar(RaceCar car, bool showMileage = true)
    {
        m_car = car;
        if (m_car)
        {
            // Example: limiter 7400 floors to 7000, which is only 400 below, so it drops to 6000;
            // limiter 7600 floors to 7000, 600 below, and stays 7000.
            revLimiter = Mathf.Floor(m_car.pelvaLix.engineRevLimiter / 1000f) * 1000f;
            if (m_car.pelvaLix.engineRevLimiter - revLimiter < 500f)
            {
                revLimiter -= 1000f;
            }

            // The mileage flag is only applied when a car is given; a null car leaves the previous
            // setting.
            m_showMileage.value = showMileage;
        }
    }

    private void Start()
    {
        m_prevGear = null;
        m_prevSpeedUnitKMH = null;
        m_gamePrefs = DI.DependencyInjector.Resolve<GamePrefs>();
        m_globals = m_gamePrefs.globals;
        if (m_car)
        {
            // The drift controller is looked up only here, so it is found only if a car was
            // assigned before Start.
            m_driftController = ((Component) m_car).gameObject.GetComponent<DriftController>();
        }
    }

    private void OnEnable()
    {
        if (speedUnit != null)
        {
            // Reapplies the dim or lit zero color to the current speed text, since its mesh colors
            // may have been rebuilt while disabled.
            SetLeadZerosColor(speedUnit, m_ignitionEnabled.value ? zeroGrayColorOn : zeroGrayColorOff);
        }
    }

    private void Update()
    {
        if (m_car.IsNull() || m_car.IsPhysicsBroken())
        {
            return;
        }

        if (m_globals == null)
        {
            return;
        }

        bool showingSpeedInKmh = m_globals.speedKmh;

        PelvaLix.Car pelvaLix = m_car.pelvaLix;

        m_currentRPM = pelvaLix.rpm;
        m_currentSpeed = showingSpeedInKmh ? pelvaLix.speedKMH : pelvaLix.speedMPH;
        m_currentGear = pelvaLix.gear;

        PlayerCarControl instance = PlayerCarControl.instance;
        if (instance == null)
        {
            return;
        }

        // Mileage is counted for the player's car from PlayerCarControl, not for m_car.
        RaceCar car = instance.car;

        if (!m_mileageCounterInited)
        {
            // One-time setup: loads the stored mileage for this car id, or adds a 0 entry when
            // missing, in which case TryGetValue leaves miles at 0. With no metaInfo, m_carId
            // stays 0 and the counter starts from 0.
            m_mileageCounterInited = true;
            if (car.metaInfo != null)
            {
                m_carId = car.metaInfo.id;
                if (!m_gamePrefs.stats.carMileage.TryGetValue(m_carId, out float miles))
                {
                    m_gamePrefs.stats.carMileage.Add(m_carId, 0f);
                }

                m_counterMiles = miles;
            }
        }

        // Miles per hour times seconds divided by 3600 gives miles; e.g. 60 mph over a 1 s frame
        // adds 60/3600 ≈ 0.0167 miles. Uses scaled frame time.
        m_counterMiles +=  car.pelvaLix.speedMPH * Time.deltaTime / 3600f;
        m_gamePrefs.stats.carMileage[m_carId] = m_counterMiles;


        // calc RPM
        float rangeRpm = m_maxRPM - m_minRPM;
        // The inverse range is only recomputed when the range changes; a range of 0 or less keeps
        // the old inverse, and the check below then skips the rpm block.
        if (m_rangeRPM != rangeRpm)
        {
            m_rangeRPM = rangeRpm;
            if (rangeRpm > 0f)
            {
                m_invRangeRPM = 1f / rangeRpm;
            }
        }

        float angleFactor;
        float overheadFactor;
        float spFillFactor;
        float spFillFactorMask;

        // With a near-zero range the fills and angle keep their last values.
        var isRPMRangeValid = Mathf.Abs(m_rangeRPM) > 0.001f;
        if (isRPMRangeValid)
        {
            // Normalized rpm capped at revLimiter, not clamped below. Example: min 0, max 8000,
            // limiter 7000, rpm 7500 gives 7000/8000 = 0.875, so the fill is 12.5% min and 87.5%
            // max.
            var currentRPMRemino = (Math.Min(m_currentRPM, revLimiter) - m_minRPM) * m_invRangeRPM;
            var speedFill = m_minFill * (1 - currentRPMRemino) + m_maxFill * currentRPMRemino;
            m_speedFill.value = speedFill;

            // The mask uses the uncapped rpm, so it can pass the limiter point that the main fill
            // stops at.
            spFillFactorMask = (m_currentRPM - m_minRPM) * m_invRangeRPM;
            m_speedFillMask.value = m_minFill * (1 - spFillFactorMask) + m_maxFill * spFillFactorMask;

            // The angle depends only on revLimiter, not the current rpm; in the example it sits
            // 87.5% of the way from m_angleZMin to m_angleZMax.
            angleFactor = (revLimiter - m_minRPM) * m_invRangeRPM;
            m_currentAngle.value = m_angleZMin * (1 - angleFactor) + m_angleZMax * angleFactor;

            // Share of the range above the limiter, scaled by m_maxFill: (8000 − 7000)/8000 =
            // 0.125 × m_maxFill in the example.
            overheadFactor = m_maxFill * (m_maxRPM - revLimiter) * m_invRangeRPM;
            m_overheadFill.value = overheadFactor;

            // Portion of the current rpm beyond the limiter, kept within 0 to overheadFactor; rpm
            // 7500 gives 500/8000 = 0.0625 × m_maxFill.
            m_speedOverheadFill.value = Mathf.Clamp(m_maxFill * (m_currentRPM - revLimiter) * m_invRangeRPM, 0f, overheadFactor);
        }

        // Only whole units are shown, so the text is rewritten only when the floored speed
        // changes.
        int iSpeed = Mathf.FloorToInt(m_currentSpeed);

        if (iSpeed != m_prevShowSpeed)
        {
            speedUnit.text = iSpeed.NumToTreeSignString();
            // Zero dimming is reapplied only for speeds under 100.
            if (iSpeed < 100)
            {
                SetLeadZerosColor(speedUnit, m_ignitionEnabled.value ? zeroGrayColorOn : zeroGrayColorOff);
            }

            m_prevShowSpeed = iSpeed;
        }

        // Null on the first frame, so the unit label is set once and then only when the unit
        // preference toggles.
        if (!m_prevSpeedUnitKMH.HasValue || m_prevSpeedUnitKMH.Value != showingSpeedInKmh)
        {
            m_speedUnit.value = showingSpeedInKmh ? KM_H : MP_H;
            m_prevSpeedUnitKMH = showingSpeedInKmh;
        }

        m_handbrake.value = m_car.pelvaLix.handbrake > 0f;

        if (m_driftController)
        {
            m_isDrift.value = m_driftController.isDrift;
        }

        // The old ignition state is saved before reading the engine controller. Without a
        // controller Update stops here, so ignition, limit, odometer and gear outputs are not
        // refreshed.
        m_prevIgnition = m_ignitionEnabled.value;
        var engineController = m_car.engineController;
        if (engineController == null)
        {
            return;
        }

        m_checkEngine.value = engineController.checkEngine;
        m_ignitionEnabled.value = engineController.isIgnitionOn;
        // On an ignition change both texts get the on or off zero color, and the gear cache is
        // cleared so the gear color picks up the new alpha.
        if (m_prevIgnition != m_ignitionEnabled.value)
        {
            var color = m_ignitionEnabled.value ? zeroGrayColorOn : zeroGrayColorOff;
            if (speedUnit != null)
            {
                SetLeadZerosColor(speedUnit, color);
            }

            if (distanceUnit != null)
            {
                SetLeadZerosColor(distanceUnit, color);
            }

            m_prevGear = null;
        }

        // Lit at or above the rounded limit, not the raw engine limiter.
        m_gearLimitIndication.value = m_currentRPM >= revLimiter;

        // The counter is kept in miles and converted only for display; 10 miles shows as 16 when
        // speed is in km/h (16.09 floored).
        var showMilesDistanceUnit = showingSpeedInKmh ? m_counterMiles * 1.60934f : m_counterMiles;
        int iShowDistance = Mathf.FloorToInt( showMilesDistanceUnit);
        // With mileage hidden, the text and m_prevShowDist are left untouched.
        if (m_prevShowDist != iShowDistance && m_showMileage.value)
        {
            m_prevShowDist = iShowDistance;
            // D7 pads to seven digits, e.g. 16 becomes "0000016", whose leading zeros are then
            // dimmed.
            distanceUnit.text = iShowDistance.ToString(D7_FORMAT);
            SetLeadZerosColor(distanceUnit, m_ignitionEnabled.value ? zeroGrayColorOn : zeroGrayColorOff);
        }

        // Positive gears show their number, negative shows R, zero shows N. Each keeps its
        // configured RGB with the alpha taken from the ignition state.
        if (!m_prevGear.HasValue || m_prevGear.Value != m_currentGear)
        {
            var triangleIndicatorAlpha = (m_ignitionEnabled.value ? colorAlphaOn : colorAlphaOff);

            if (m_currentGear > 0)
            {
                m_gearStr.value = m_currentGear.ToString();
                m_gearColor.value = new Color(GEAR_D.r, GEAR_D.g, GEAR_D.b, triangleIndicatorAlpha);
            }
            else if (m_currentGear < 0)
            {
                m_gearStr.value = R;
                m_gearColor.value = new Color(GEAR_R.r, GEAR_R.g, GEAR_R.b, triangleIndicatorAlpha);
            }
            else
            {
                m_gearStr.value = N;
                m_gearColor.value = new Color(GEAR_N.r, GEAR_N.g, GEAR_N.b, triangleIndicatorAlpha);
            }

            m_prevGear = m_currentGear;
        }
    }

    /// <summary>
    /// Recolors the glyph vertices of each leading '0' in the text, stopping at the first other
    /// character. The final character is never recolored, so a value of zero still shows one normal
    /// digit.
    /// </summary>
    private static void SetLeadZerosColor(TMP_Text textPro, Color32 color)
    {
        //Update mesh info
        textPro.ForceMeshUpdate();

        // Recoloring starts at the first character's vertices and writes into that character's
        // material mesh only.
        TMP_CharacterInfo firstChar = textPro.textInfo.characterInfo[0];

        int meshIndex = firstChar.materialReferenceIndex;
        int i = firstChar.vertexIndex;

        Color32[] newColors = textPro.textInfo.meshInfo[meshIndex].colors32;

        var str = textPro.text;

        // Each character is a quad of four vertices, so the index advances by 4 per zero. Texts of
        // length 0 or 1 run no iterations.
        for (int z = 0; z < str.Length - 1; z++)
        {
            if (str[z] != '0')
            {
                break;
            }

            newColors[i] = color;
            newColors[i + 1] = color;
            newColors[i + 2] = color;
            newColors[i + 3] = color;

            i += 4;
        }

        // Apply updated vertex data
        textPro.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
    }
}
