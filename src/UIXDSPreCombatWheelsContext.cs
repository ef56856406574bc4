/*
 * Runs a tyre-pressure screen for the player's race car, with separate front and rear sliders.
 * CaptureCar sets the slider ranges from the car's profile or from defaults, restores the
 * pressures saved for the car or resets them to the car's own values, and wires both sliders to
 * OnPressureChange. That handler writes both pressures into the car description, applies it to the
 * car, saves them to preferences and refreshes the displayed numbers. A Select hint is added only
 * once the car's visuals finish loading, and Continue hides the screen and calls onComplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Binding;
using Binding.Base;
using CarProfile;
using PelvaLix;
using DB;
using DB.Meta;
using DI;
using Localization;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

[AudioFXBlocker(false)]
public class UIXDSPreCombatWheelsContext : BaseBindingBehaviourTarget
{
    public UIColorChangerContext frontWheelsSlider;
    public UIColorChangerContext rearWheelsSlider;

    public Action onComplete;

    public StringProperty raceType = new StringProperty();
    public StringProperty playerRole = new StringProperty();
              
    public StringProperty frontPressure = new StringProperty();
    public StringProperty rearPressure = new StringProperty();
    
    private GamePrefs m_prefs;
    private PelvaLix.CarDesc m_desc;
    private RaceCar m_car;
    private CameraSwitch m_cameraSwitch;
    private float m_defaultFrontPressure;
    private float m_defaultRearPressure;
    private int m_currentCarId;
    /// <summary>
    /// Shared by RefreshBottomPanel, which rebuilds Exit and Reset, and by the coroutine, which
    /// appends Select later.
    /// </summary>
    private readonly List<ActionHintData> m_actionsHints = new List<ActionHintData>();

    private float m_pressureFrontMin = 50000f;
    private float m_pressureFrontMax = 400000f;

    /// <summary>
    /// Multiplies a raw slider value into the displayed number: 200000 at 1e-3 shows as 200.
    /// </summary>
    private float m_pressureFrontScaleInv = 1e-3f;
              
    private float m_pressureRearMin = 50000f;
    private float m_pressureRearMax = 400000f;
    
    private float m_pressureRearScaleInv = 1e-3f;
    
    protected override void OnActivate()
    {
        m_prefs = DependencyInjector.Resolve<GamePrefs>();
        
        base.OnActivate();
        
        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.xds_ui_select_pressure.Localized());
        RefreshBottomPanel();
        
        m_topPanelContext.BringForwardByDepth();
        m_bottomPanelContext.BringForwardByDepth();
        
        // rotateMode is switched off while this screen is active and back on in OnDeactivate.
        m_cameraSwitch = FindObjectOfType<CameraSwitch>();
        if (m_cameraSwitch)
            m_cameraSwitch.rotateMode = false;
        
        CaptureCar();

        // The Select hint, the role and race labels and key listening for the sliders are set only
        // in XDSRaceModeState; in any other state the screen stops here.
        if (!(States.mainCurrent is XDSRaceModeState xdsRaceModeState))
            return;

        TimeController.StartNow(RefreshBottomContinueCoroutine());
        playerRole.value = xdsRaceModeState.firstRace
            ? LocalizationKeys.xds_ui_leader.Localized()
            : LocalizationKeys.xds_ui_chaser.Localized();
        raceType.value = xdsRaceModeState.firstRace
            ? LocalizationKeys.xds_ui_race1.Localized()
            : LocalizationKeys.xds_ui_race2.Localized();
              
        frontWheelsSlider.StartListenKeys(GameInput.ActionType.NavLeft, GameInput.ActionType.NavRight, true);
        rearWheelsSlider.StartListenKeys(GameInput.ActionType.NavAddLeft, GameInput.ActionType.NavAddRight, true);
    }

    protected override void OnDeactivate()
    {
        if (m_cameraSwitch)
            m_cameraSwitch.rotateMode = true;

        base.OnDeactivate();
    }

    private void RefreshBottomPanel()
    {
        m_actionsHints.Clear();
        m_actionsHints.Add(new ActionHintData()
        {
            hint = LocalizationKeys.nav_hint_exit.Localized(),
            type = GameInput.ActionType.NavCancelBtnB,
            action = GotoGarage
        });
                
        m_actionsHints.Add(new ActionHintData()
        {
            hint = LocalizationKeys.nav_hint_reset.Localized(),
            type = GameInput.ActionType.NavAdditional0BtnX,
            action = ResetToDefaultTyrePressure
        });
                
        ShowBottomPanel(m_actionsHints);
    }
    
    /// <summary>
    /// Waits one frame at a time until the car's visuals finish loading so Select is not offered
    /// early; with no car it ends without adding the hint.
    /// </summary>
    private IEnumerator RefreshBottomContinueCoroutine()
    {
        if (m_car == null)
            yield break;
        
        while (m_car.IsLoadingVisualInProgress)
        {
            yield return null;
        }

        m_actionsHints.Add(new ActionHintData()
        {
            hint = LocalizationKeys.nav_hint_select.Localized(),
            type = GameInput.ActionType.NavSelectBtnA,
            action = OnContinueClick
        });

        ShowBottomPanel(m_actionsHints);
    }

    private void CaptureCar()
    {
        if (!(States.mainCurrent is BaseRaceState state))
            return;
        
        m_car = state.userCar;
        var car = m_car.pelvaLix;

        // Defaults are restored before the profile is read, so ranges from a previously shown car
        // do not carry over when this car lacks a profile or a changer.
        InitiatePressureDefaults();
        ReadPressureInfo();
        
        // Ranges are set before any value is assigned, because the slider clamps its value to min
        // and max.
        frontWheelsSlider.slider.minValue = m_pressureFrontMin;
        frontWheelsSlider.slider.maxValue = m_pressureFrontMax;
        
        rearWheelsSlider.slider.minValue = m_pressureRearMin;
        rearWheelsSlider.slider.maxValue = m_pressureRearMax;
        
        car.GetCarDesc(ref m_desc);

        // Removing before adding keeps one listener per slider across repeated activations.
        // Listeners are attached before the values are set, so those assignments already apply
        // pressure.
        frontWheelsSlider.slider.onValueChanged.RemoveListener(OnPressureChange);
        rearWheelsSlider.slider.onValueChanged.RemoveListener(OnPressureChange);
        
        // The car's description at capture supplies the values that Reset restores.
        m_defaultFrontPressure = m_desc.frontTyre.pressure;
        m_defaultRearPressure = m_desc.rearTyre.pressure;

        var carId = m_prefs.globals.lastCarId;

        var pair = m_prefs.carSettings.GetTandemWheelPressure(carId);
        frontWheelsSlider.slider.onValueChanged.AddListener(OnPressureChange);
        rearWheelsSlider.slider.onValueChanged.AddListener(OnPressureChange);

        // Saved pressures are restored only when the same car id was captured last time; otherwise
        // both sliders go back to the car's values and those are saved.
        if (m_currentCarId == carId && pair != null)
        {
            frontWheelsSlider.slider.value = pair.frontPressure;
            rearWheelsSlider.slider.value = pair.rearPressure;
        }
        else
        {
            ResetToDefaultTyrePressure();
            m_prefs.carSettings.SetTandemPressure(carId, frontWheelsSlider.slider.value, rearWheelsSlider.slider.value);
        }

        // Called explicitly because assigning an unchanged slider value raises no change event,
        // and the car would otherwise keep stale pressures.
        OnPressureChange(0f);

        m_currentCarId = carId;
        
        frontPressure.value = Mathf.RoundToInt(frontWheelsSlider.slider.value * m_pressureFrontScaleInv).ToString();
        rearPressure.value = Mathf.RoundToInt(rearWheelsSlider.slider.value * m_pressureRearScaleInv).ToString();
    }

    /// <summary>
    /// The value argument is ignored: both sliders are read each time, so one handler serves either
    /// slider. The description is re-read first so its other fields stay current when it is written
    /// back.
    /// </summary>
    public void OnPressureChange(float value)
    {
        if (!(States.mainCurrent is BaseRaceState state))
            return;
        
        var car = m_car.pelvaLix;

        car.GetCarDesc(ref m_desc);
        
        m_desc.frontTyre.pressure = frontWheelsSlider.slider.value;
        m_desc.rearTyre.pressure = rearWheelsSlider.slider.value;

        m_prefs.carSettings.SetTandemPressure(m_prefs.globals.lastCarId, frontWheelsSlider.slider.value, rearWheelsSlider.slider.value);
        
        car.SetCarDesc(m_desc);

        frontPressure.value =  Mathf.RoundToInt(frontWheelsSlider.slider.value * m_pressureFrontScaleInv).ToString();
        rearPressure.value = Mathf.RoundToInt(rearWheelsSlider.slider.value * m_pressureRearScaleInv).ToString();
    }

    public void GotoGarage()
    {
        States.Change<GarageGUIState>();
    }
    
    protected override bool OnEscape()
    {
        GotoGarage();
        return true;
    }

    public void OnContinueClick()
    {
        Hide();
        HideBottomPanel();
        HideTopPanel();
        
        onComplete.SafeCall();
    }

    /// <summary>
    /// Assigning the sliders raises their change events when the values differ, which applies and
    /// saves them.
    /// </summary>
    private void ResetToDefaultTyrePressure()
    {
        frontWheelsSlider.slider.value = m_defaultFrontPressure;
        rearWheelsSlider.slider.value = m_defaultRearPressure;
    }

    /// <summary>
    /// Overrides the default ranges with the car profile's pressure changers: EvaluateValue at 0
    /// and 1 gives min and max, and multiplier becomes the display scale.
    /// </summary>
    private void ReadPressureInfo()
    {
        var profileId = m_prefs.carSettings.GetProfileIdForCar(m_car.metaInfo.id);

        var profile = m_prefs.carSettings.GetProfileInfo(profileId);
        if (profile == null)
            return; //no profile - no need for wheels

        var carId = m_car.metaInfo.id;
        var db = DependencyInjector.Resolve<BaseModel>();
        var records = db.QueryRecordsByColumnValue<PlayerCarProfile>("carId", carId, profileRecord => profileRecord.carId == carId);
        var profileRecord1 = records.Find(rec => rec.id == profile.id);

        var frontChanger = profileRecord1.dynoInfo.GetChanger(CarProfileControllerType.Wheels, DB.Meta.CarProfile.CarProfileParameterType.FrontTyrePressure);
        var rearChanger = profileRecord1.dynoInfo.GetChanger(CarProfileControllerType.Wheels, DB.Meta.CarProfile.CarProfileParameterType.RearTyrePressure);

		if (frontChanger != null)
		{
	        m_pressureFrontMin = frontChanger.EvaluateValue(0f);
	        m_pressureFrontMax = frontChanger.EvaluateValue(1f);
	        m_pressureFrontScaleInv = frontChanger.multiplier;
		}
		
		if (rearChanger != null)
		{
	        m_pressureRearMin = rearChanger.EvaluateValue(0f);
	        m_pressureRearMax = rearChanger.EvaluateValue(1f);
	        m_pressureRearScaleInv = rearChanger.multiplier;
		}
		
		// If either range spans less than 1, both axes fall back to the defaults together.
		if  (math.abs(m_pressureFrontMin - m_pressureFrontMax) < 1f || math.abs(m_pressureRearMin - m_pressureRearMax) < 1f)
		{
			InitiatePressureDefaults();
		}
    }
    
    /// <summary>
    /// Fallback range is 100000 to 300000 for both axes, displayed at 1e-3 as 100 to 300.
    /// </summary>
    private void InitiatePressureDefaults()
    {
        m_pressureFrontMin = 100000f;
        m_pressureFrontMax = 300000f;
        m_pressureFrontScaleInv = 1e-3f;
              
        m_pressureRearMin = 100000f;
        m_pressureRearMax = 300000f;
        m_pressureRearScaleInv = 1e-3f;
    }
}
