/*
 * Fills a car specification panel: bindable text and sprite properties carry the car's name,
 * class, profile, transmission, engine swap and formatted specs, while five sliders tween to show
 * where each spec sits among all profiles of the same car. InitCarInfo sets the header.
 * InitProfileInfo formats one profile in the speed unit chosen in GamePrefs, rebuilds
 * m_setupsRange from every profile of that car, and then turns the profile into slider values
 * through MakeParams. CalcParam places a value at 0..1 inside that range, and ShiftMinRange lifts
 * it to 0.3..1, so the weakest profile still shows a partly filled bar.
 */
using System;
using DB;
using DB.Meta;
using DI;
using Binding;
using Binding.Base;
using CarProfile;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CarSpecsTableContext : BaseBindingBehaviourTarget
{
    /// <summary>
    /// Per-car minimum and maximum of each spec across its profiles, rebuilt by InitSetupsRanges
    /// before any slider value is computed.
    /// </summary>
    private class SetupsRange
    {
        public float minTopSpeed;
        public float maxTopSpeed;

        public float minPower;
        public float maxPower;

        public float minTorque;
        public float maxTorque;

        public float minAccel;
        public float maxAccel;

        public float minWeight;
        public float maxWeight;

        /// <summary>
        /// Minimums start at float.MaxValue and maximums at 0 so the first profile seen replaces
        /// both; with no profiles the range stays inverted and CalcParam returns 0 for every spec.
        /// </summary>
        public void SetDefaults()
        {
            minTopSpeed = float.MaxValue;

            minPower = float.MaxValue;

            minTorque = float.MaxValue;

            minAccel = float.MaxValue;

            minWeight = float.MaxValue;


            maxTopSpeed = 0f;

            maxPower = 0f;

            maxTorque = 0f;

            maxAccel = 0f;

            maxWeight = 0f;
        }
    }

    /// <summary>
    /// Ordinals index profileSprites, so that array must follow this order: "Racing" parses to 2
    /// and picks the third sprite.
    /// </summary>
    public enum ProfileName
    {
        Stock,
        Turbo,
        Racing,
        Drift,
        Ultimate
    }

    public Sprite[] profileSprites;
    /// <summary>
    /// Class arrays are indexed by class minus one, so class 1 uses element 0.
    /// </summary>
    public Sprite[] classGradients;
    public Color[] classColors;
    /// <summary>
    /// ShiftMinRange maps a ratio of 0 to this value and a ratio of 1 to MaxRangeValue.
    /// </summary>
    private const float MinRangeValue = 0.3f;
    private const float MaxRangeValue = 1f;

    public readonly StringProperty carTitle = new StringProperty();
    public readonly StringProperty carClass = new StringProperty();
    public readonly SpriteProperty classSpriteGradient = new SpriteProperty();
    public readonly SpriteProperty carProfileSprite = new SpriteProperty();
    public readonly StringProperty carProfile = new StringProperty();
    public readonly StringProperty transmissionIcon = new StringProperty();
    public readonly StringProperty cardlcName = new StringProperty();
    public readonly StringProperty topSpeed = new StringProperty();
    public readonly StringProperty accelTo = new StringProperty();
    public readonly StringProperty maxPower = new StringProperty();
    public readonly StringProperty maxTorque = new StringProperty();
    public readonly StringProperty weight = new StringProperty();
    public readonly StringProperty swapName = new StringProperty();
    public readonly BoolProperty swapInstalled = new BoolProperty(false);

    [SerializeField]
    private Slider topSpeedSlider;
    [SerializeField]
    private Slider accelerationSlider;
    [SerializeField]
    private Slider powerSlider;
    [SerializeField]
    private Slider torqueSlider;
    [SerializeField]
    private Slider weightSlider;
    [Dependency]
    private GamePrefs m_prefs;
    [Dependency]
    private BaseModel m_baseModel;
    [Dependency]
    private PlayerCarFactory m_carFactory;
    private Params m_oldParams;
    private Params m_params;
    private SetupsRange m_setupsRange = new SetupsRange();

    private SwapsAsset m_swapsAsset;

    /// <summary>
    /// Loads the swap database once per component. Only m_prefs is tested, so the other two
    /// dependencies are resolved from DependencyInjector only when m_prefs was not injected.
    /// </summary>
    private void Awake()
    {
        m_swapsAsset = SwapsAsset.LoadAndInitDB();

        if (!m_prefs)
        {
            m_prefs = DependencyInjector.Resolve<GamePrefs>();
            m_baseModel = DependencyInjector.Resolve<BaseModel>();
            m_carFactory = DependencyInjector.Resolve<PlayerCarFactory>();
        }
    }

    protected override void OnActivate()
    {
        base.OnActivate();
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
    }

    /// <summary>
    /// The gradient changes only when the class number does not exceed classGradients.Length, which
    /// keeps the class-minus-one index inside the array for high classes.
    /// </summary>
    public void InitCarInfo(PlayerCar carInfo)
    {
        carTitle.value = carInfo.name;
        carClass.value = FormatClassCar(carInfo);
        if (carInfo.coinsFactor <= classGradients.Length)
        {
            classSpriteGradient.value = GetClassGradient(carInfo);
        }
    }

    /// <summary>
    /// car may be null; then the profile's stored figures are shown without being applied or
    /// recalculated, and the swap fields keep their previous values. Ranges are rebuilt before the
    /// sliders are updated because MakeParams reads m_setupsRange.
    /// </summary>
    public void InitProfileInfo(LocalCaching.Model.CarProfileProxy profile, BaseModel model, RaceCar car)
    {
        carProfile.value = profile.name;
        carProfileSprite.value = GetProfileSprite(profile.name);
        transmissionIcon.value = profile.transmission;

        if (car != null)
        {
            var profileInfo = m_prefs.carSettings.GetProfileInfo(profile.id);
            car.ApplyAdvancedProfile(model, profileInfo, m_prefs.carSettings, false, false, null);
            
            var swap = m_swapsAsset.Find(car.swap.engineId);

            // A swap is shown only for a non-stock engine on the profile named "Ultimate";
            // swapInstalled also requires a found swap with an id other than 0, while swapName
            // uses only the visibility test.
            var swapVisibility = !car.swap.isStockEngine && carProfile.value == "Ultimate";
            swapInstalled.value = swapVisibility && swap.id != 0;
            swapName.value = swapVisibility ? swap.name : string.Empty;
        }

        string speedUnit;
        string rangeMeasure;
        float speed, accel;

        // Recalculating in the selected unit keeps the figures read below consistent; the
        // acceleration range is 0-100 in km/h and 0-60 in mph.
        if (m_prefs.globals.speedKmh)
        {
            if (car != null)
                profile.RecalculateAll(car.pelvaLix, LocalCaching.Model.CarProfileProxy.InternationalUnits.KmH);
            speedUnit = LocalizationKeys.settings_game_speed_unit_kmh.Localized().ToLower();
            rangeMeasure = string.Format("(0-{0} {1})", 100, speedUnit);
            speed = profile.topSpeedKmH;
            accel = profile.accelKmH;
        }
        else
        {
            if (car != null)
                profile.RecalculateAll(car.pelvaLix, LocalCaching.Model.CarProfileProxy.InternationalUnits.MpH);
            speedUnit = LocalizationKeys.settings_game_speed_unit_mph.Localized().ToLower();
            speed = profile.topSpeedMpH;
            accel = profile.accelMpH;
            rangeMeasure = string.Format("(0-{0} {1})", 60, speedUnit);
        }

        // Top speed is truncated before digit grouping, so 245.9 shows as 245. Acceleration keeps
        // two decimals, so 3.456 becomes "3.46", followed by the localized seconds word and the
        // range, such as "(0-100 <unit>)".
        topSpeed.value = UIUtils.DigitsWithSeparate((int) speed) + " " + speedUnit;
        accelTo.value = accel.ToString("F2") + " " +
                        LocalizationKeys.garage_setup_second.Localized() + " " + rangeMeasure;
        maxPower.value = $"{UIUtils.DigitsWithSeparate(profile.maxPower)} {LocalizationKeys.garage_setup_hp.Localized()} ({UIUtils.DigitsWithSeparate(profile.maxPowerRPM)} {LocalizationKeys.garage_setup_rpm.Localized()})";
        maxTorque.value = $"{UIUtils.DigitsWithSeparate(profile.maxTorque)} {LocalizationKeys.garage_setup_nm.Localized()} ({UIUtils.DigitsWithSeparate(profile.maxTorqueRPM)} {LocalizationKeys.garage_setup_rpm.Localized()})";
        weight.value = UIUtils.DigitsWithSeparate(profile.weight) + " " +
                       LocalizationKeys.garage_setup_kg.Localized();

        InitSetupsRanges(profile.carId);
        UpdateProfilePreviewParams(profile);
    }

    /// <summary>
    /// Speed and acceleration are taken in the unit that is currently selected, the same test
    /// MakeParams uses, so the ranges and the values compared against them stay in one unit.
    /// </summary>
    private void InitSetupsRanges(int carId)
    {
        m_setupsRange.SetDefaults();

        foreach (var profile in LocalCaching.Manager.CarProfileCacheManager.GetProfileList(m_baseModel, m_carFactory, carId))
        {
            var speed = profile.topSpeedKmH;
            var accel = profile.accelKmH;

            if (!m_prefs.globals.speedKmh)
            {
                speed = profile.topSpeedMpH;
                accel = profile.accelMpH;
            }

            m_setupsRange.minTopSpeed = Math.Min(m_setupsRange.minTopSpeed, speed);
            m_setupsRange.maxTopSpeed = Math.Max(m_setupsRange.maxTopSpeed, speed);

            m_setupsRange.minAccel = Math.Min(m_setupsRange.minAccel, accel);
            m_setupsRange.maxAccel = Math.Max(m_setupsRange.maxAccel, accel);

            m_setupsRange.minPower = Math.Min(m_setupsRange.minPower, profile.maxPower);
            m_setupsRange.maxPower = Math.Max(m_setupsRange.maxPower, profile.maxPower);

            m_setupsRange.minTorque = Math.Min(m_setupsRange.minTorque, profile.maxTorque);
            m_setupsRange.maxTorque = Math.Max(m_setupsRange.maxTorque, profile.maxTorque);

            m_setupsRange.minWeight = Math.Min(m_setupsRange.minWeight, profile.weight);
            m_setupsRange.maxWeight = Math.Max(m_setupsRange.maxWeight, profile.weight);
        }
    }

    private class Params
    {
        public float speed;
        public float power;
        public float torque;
        public float accel;
        public float weight;
    }

    /// <summary>
    /// Acceleration time and weight are inverted as 1 minus the ratio, so a lower time or a lighter
    /// car fills more of the bar: the quickest profile gets 1.0 after shifting and the slowest gets
    /// 0.3.
    /// </summary>
    private Params MakeParams(LocalCaching.Model.CarProfileProxy info)
    {
        var speed = CalcParam(m_setupsRange.minTopSpeed, m_setupsRange.maxTopSpeed, info.topSpeedKmH);
        var accel = 1f - CalcParam(m_setupsRange.minAccel, m_setupsRange.maxAccel, info.accelKmH);
        if (!m_prefs.globals.speedKmh)
        {
            accel = 1f - CalcParam(m_setupsRange.minAccel, m_setupsRange.maxAccel, info.accelMpH);
            speed = CalcParam(m_setupsRange.minTopSpeed, m_setupsRange.maxTopSpeed, info.topSpeedMpH);
        }

        var param = new Params();

        param.accel = ShiftMinRange(accel);
        param.speed = ShiftMinRange(speed);

        var power = CalcParam(m_setupsRange.minPower, m_setupsRange.maxPower, info.maxPower);
        param.power = ShiftMinRange(power);

        var torque = CalcParam(m_setupsRange.minTorque, m_setupsRange.maxTorque, info.maxTorque);
        param.torque = ShiftMinRange(torque);


        var weight = 1f - CalcParam(m_setupsRange.minWeight, m_setupsRange.maxWeight, info.weight);
        param.weight = ShiftMinRange(weight);

        return param;
    }

    /// <summary>
    /// Each assigned slider tweens to its new value over one second through DOTween; sliders left
    /// empty in the inspector are skipped. After this call, m_oldParams refers to the same object
    /// as m_params.
    /// </summary>
    private void UpdateProfilePreviewParams(LocalCaching.Model.CarProfileProxy info)
    {
        m_params = MakeParams(info);
        if (m_oldParams == null)
        {
            m_oldParams = m_params;
        }

        if (topSpeedSlider)
        {
            topSpeedSlider.DOValue(m_params.speed, 1f);
        }

        if (accelerationSlider)
        {
            accelerationSlider.DOValue(m_params.accel, 1f);
        }

        if (powerSlider)
        {
            powerSlider.DOValue(m_params.power, 1f);
        }

        if (torqueSlider)
        {
            torqueSlider.DOValue(m_params.torque, 1f);
        }

        if (weightSlider)
        {
            weightSlider.DOValue(m_params.weight, 1f);
        }

        m_oldParams = m_params;
    }

    /// <summary>
    /// Resolves the car's stored profile id through GamePrefs and returns that profile's name from
    /// the model, or an empty string when the model has none.
    /// </summary>
    private string GetProfileName(int id)
    {
        var profileId = m_prefs.carSettings.GetProfileIdForCar(id);
        var profile = m_baseModel.GetById<PlayerCarProfile>(profileId);
        if (profile != null)
        {
            return profile.name;
        }

        return "";
    }

    public string FormatClassCar(PlayerCar car)
    {
        return FormatClassCar(car.coinsFactor);
    }

    public string FormatClassCar(float classCar)
    {
        return UIGarageContext.FormatClassCar(classCar);
    }

    /// <summary>
    /// Fractional classes are truncated, so 2.7 gives index 1; a class of 0, or one above the array
    /// length, throws IndexOutOfRangeException.
    /// </summary>
    public Sprite GetClassGradient(float classCar)
    {
        return classGradients[(int) classCar - 1];
    }

    public Sprite GetClassGradient(PlayerCar car)
    {
        return GetClassGradient(car.coinsFactor);
    }

    /// <summary>
    /// Enum.Parse is case-sensitive and throws ArgumentException for a name outside ProfileName, so
    /// every profile name passed here must be one of the five values.
    /// </summary>
    public Sprite GetProfileSprite(string profileName)
    {
        var name = (ProfileName) Enum.Parse(typeof(ProfileName), profileName);
        return profileSprites[(int) name];
    }

    public Color GetClassColor(float classCar)
    {
        return classColors[(int) classCar - 1];
    }

    /// <summary>
    /// Returns the entry at position profileNumber in the car's cached list, but only when the
    /// car's stored profile id resolves in the model; otherwise, or when the index is out of range,
    /// it returns null.
    /// </summary>
    private LocalCaching.Model.CarProfileProxy GetProfileCar(int carId, byte profileNumber)
    {
        var profileId = m_prefs.carSettings.GetProfileIdForCar(carId);
        var profile = m_baseModel.GetById<PlayerCarProfile>(profileId);
        if (profile != null)
        {
            var profiles = LocalCaching.Manager.CarProfileCacheManager.GetProfileList(m_baseModel, m_carFactory, carId);
            if (profiles.Count > 0 && profileNumber < profiles.Count)
            {
                return profiles[profileNumber];
            }
        }

        return null;
    }

    private LocalCaching.Model.CarProfileProxy GetProfileCar(int carId)
    {
        var profileId = m_prefs.carSettings.GetProfileIdForCar(carId);
        var profile = m_baseModel.GetById<PlayerCarProfile>(profileId);
        if (profile != null)
        {
            var profiles = LocalCaching.Manager.CarProfileCacheManager.GetProfileList(m_baseModel, m_carFactory, carId);
            foreach (var lProfile in profiles)
            {
                if (lProfile.id == profile.id)
                {
                    return lProfile;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// For example, min 200, max 300 and value 250 give 0.5; values outside the range fall below 0
    /// or above 1, and an empty or inverted range gives 0.
    /// </summary>
    public static float CalcParam(float minValue, float maxValue, float value)
    {
        var divider = maxValue - minValue;
        if (divider > 0)
        {
            var param = (value - minValue) / divider;
            return param;
        }

        return 0f;
    }

    /// <summary>
    /// Computes 0.3 + value * 0.7, so 0 gives 0.3, 0.5 gives 0.65 and 1 gives 1.0.
    /// </summary>
    public static float ShiftMinRange(float value)
    {
        var buf = MinRangeValue + value * 100f * 0.007f;
        return buf;
    }
}
