/*
 * Runs the garage paint screen. The player picks a category (body, interior, suspension, glass or
 * smoke), then a part in it, then sets a color with the HSB sliders, a hex code or a favorite
 * preset, and may also pick a material. Each edit writes into m_previewSettings, a working copy of
 * the car's saved visual settings, and is shown at once on the 3D car. Changed parts go into
 * m_cart, and the price of that cart sets cost. Leaving a category runs BuyPaints, which saves the
 * preview, restores the saved settings or stays in the category. Hotkey navigation depends on
 * modeIndex (-1 is the category list) and on m_navMode (the parts, colors or favorites row); the
 * nested BasePaintState classes own each category's part items and add its own behavior, such as
 * hiding the hood or revving the engine for smoke.
 */
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Binding;
using Binding.Base;
using DI;
using DB;
using DB.Meta;
using GameInput;
using JetBrains.Annotations;
using Utils.ColorExtensions;
using UnityEngine.UI;
using Action = System.Action;

public class UIPaintCustomizationContext : BaseBindingBehaviourTarget
{
    /// <summary>
    /// Matches an optional leading '#' followed by exactly 6 or 8 hex digits, so "#FF8800" and
    /// "FF8800CC" pass while a 7-digit string or one starting with "0x" fails; HexValidator applies
    /// it before HexToColor is allowed to parse.
    /// </summary>
    private const string HEX_PATTERN = "^[#]?([A-Fa-f0-9]{6}|[A-Fa-f0-9]{8})$";
    /// <summary>
    /// Smoothing time in seconds passed to Mathf.SmoothDamp in FixedUpdate as the front wheels turn
    /// toward m_targetSteer.
    /// </summary>
    private const float STEER_SMOOTH_TIME = 0.05f;
    /// <summary>
    /// Caps how many times NavigateToCategory steps over category buttons that cannot be painted,
    /// so the mutual recursion with NavigationLeft/Right ends even when no button in that direction
    /// is paintable.
    /// </summary>
    private const int MAX_CATEGORY_NAV_ITERATIONS = 5;
    /// <summary>
    /// Minimum unscaled seconds between two accepted left/right steps inside a category, checked by
    /// ShouldBeDelayed.
    /// </summary>
    private const float PRESS_DELAY_PERIOD = 0.1f;

    /// <summary>
    /// Row of the in-category screen that the hotkeys act on. NavigationUp/Down treat the values
    /// 0..2 as an ordered range, stepping by one and clamping, so the declaration order is the
    /// vertical order on screen.
    /// </summary>
    public enum CategoryNavMode
    {
        Parts,
        Colors,
        FavoriteColors
    }

    /// <summary>
    /// Paintable part identifiers. PartTypeToFlag, GetCameraPresetByType and PartPaintCost each
    /// switch on these values; a type missing from them falls to their default branches (None with
    /// an error log, the Chassis camera, and the Body price at full rate).
    /// </summary>
    public enum PartType
    {
        Chassis,
        Ramp,
        RollCage,
        FrontBumper,
        RearBumper,
        Skirts,
        Doors,
        Roof,
        SideMirrors,
        Hood,
        Trunk,
        Spoiler,
        Fenders,
        FrontLights,
        RearLights,
        SteeringWheelSpokes,
        SteeringWheelCover,
        Shifter,
        Handbrake,
        RightSeatBase,
        RightSeatCushion,
        LeftSeatBase,
        LeftSeatCushion,
        FrontRims,
        FrontSpokes,
        RearRims,
        RearSpokes,
        TireSticker1,
        TireSticker2,
        Arm,
        Spring,
        Strut,
        Calliper,
        FrontLightsGlass,
        RearLightsGlass,
        Windows,
        Smoke,
        RrEverything
    }

    /// <summary>
    /// Paint categories. Values 0..4 index both m_states and m_categories, which are built in the
    /// same order, and -1 marks the category list; modeIndex and navCategoryIndex store these as
    /// ints. Spokes and Rims have no state object, so as indexes they lie past the five entries of
    /// m_states.
    /// </summary>
    public enum StateType
    {
        Category = -1,
        Body = 0,
        Interior = 1,
        Suspension = 2,
        Glass = 3,
        Smoke = 4,
        Spokes = 5,
        Rims = 6
    };

    #region Properties

    [Dependency]
    private BaseModel m_db;

    /// <summary>
    /// Garage 3D view of the car; every preview change reaches the model through its
    /// ApplyCustomization.
    /// </summary>
    [ContextDependency]
    private GarageCar3dViewContext m_car3dView;

    [Dependency]
    private CarVisualManager m_carVisualManager;

    [SerializeField] private Sprite[] m_categorySprites;
    [SerializeField] private GameObject m_prefabCategory;
    [SerializeField] private RectTransform m_categoriesContainer;

    [SerializeField] private GameObject m_customizationCategoryPrefab;
    public GameObject customizationCategoryPrefab => m_customizationCategoryPrefab;
    [SerializeField] private RectTransform m_partsContainer;
    public RectTransform partsContainer => m_partsContainer;
    /// <summary>
    /// GetPartIcon searches this array in order, and every non-Smoke part type that a state creates
    /// needs a pair here, or an error is logged while the states are built in Awake.
    /// </summary>
    [SerializeField] private PartIconPair[] m_partIcons;
    public PartIconPair[] partIcons => m_partIcons;

    /// <summary>
    /// HSB slider values bound to the UI. Each change fires OnColorChanged (hooked in Awake), which
    /// repaints the parts being painted unless m_changePartColor or m_dialogActive suppresses it.
    /// </summary>
    public readonly Property<float> colorH = new FloatProperty();
    public readonly Property<float> colorS = new FloatProperty();
    public readonly Property<float> colorB = new FloatProperty();
    /// <summary>
    /// Eight uppercase hex digits in RRGGBBAA order, written by ColorToHex and used by HexApply as
    /// the starting text of the input dialog.
    /// </summary>
    public readonly Property<string> hexColor = new StringProperty();
    /// <summary>
    /// Current hue at full saturation and brightness, rebuilt by UpdateColorGradient whenever the
    /// sliders change.
    /// </summary>
    public readonly Property<Color> colorGradient = new ColorProperty(Color.white);
    /// <summary>
    /// Text form of cost, written only by the cost setter and inserted into the purchase question
    /// in BuyPaints.
    /// </summary>
    public readonly Property<string> formattedCost = new StringProperty();

    /// <summary>
    /// Current StateType as an int, with -1 for the category list. OnEnable hooks both panel
    /// refreshes and OnModeChanged to its change event.
    /// </summary>
    public readonly Property<int> modeIndex = new IntProperty();
    /// <summary>
    /// Index into m_categories of the highlighted or active category. GetCurrentCategory returns
    /// null when it lies outside 0..Count-1, and most callers return early on that null.
    /// </summary>
    public readonly Property<int> navCategoryIndex = new IntProperty();
    /// <summary>
    /// Index into m_colorPresets of the highlighted favorite slot, clamped to the array bounds by
    /// NavigationLeft/Right.
    /// </summary>
    public readonly Property<int> navFavColorsIndex = new IntProperty();
    /// <summary>
    /// Index into m_colorChangers of the highlighted slider; NavigationUp/Down move it and leave
    /// the row when it passes either end.
    /// </summary>
    public readonly Property<int> navColorSliderIndex = new IntProperty();
    /// <summary>
    /// Whether the selected part offers a material choice; set by UpdateMaterialSelector, which
    /// also fills materialSelected with the localized material name.
    /// </summary>
    public readonly Property<bool> materialAvailable = new BoolProperty();
    public readonly Property<string> materialSelected = new StringProperty();
    /// <summary>
    /// Set by ActivateCategory to false only for Smoke, whose single part needs no selector.
    /// </summary>
    public readonly Property<bool> displayPartSelector = new BoolProperty();
    /// <summary>
    /// Copied from the race car's vinylsNotSupport in OnActivate; while true, ActivateCategory
    /// refuses to enter Body.
    /// </summary>
    private  Property<bool> m_paintBodyNotSupport = new BoolProperty( false);
    /// <summary>
    /// Built once by InitStates, one state for each StateType value 0..4 in that order.
    /// </summary>
    private BasePaintState[] m_states;
    /// <summary>
    /// State of the active category, null while the category list is shown; FixedUpdate forwards to
    /// it only inside a category.
    /// </summary>
    private BasePaintState m_currentState;

    /// <summary>
    /// One button per state, in m_states order. The buttons are created on the first OnActivate and
    /// kept across later activations.
    /// </summary>
    private List<UIPaintCategory> m_categories = new List<UIPaintCategory>();

    [SerializeField] 
    protected ScrollRect m_scrollRect;
    /// <summary>
    /// Awake sets each changer's id to its array index, and SelectColorSlider and the navigation
    /// code index this array through navColorSliderIndex.
    /// </summary>
    [SerializeField] 
    protected UIColorChangerContext[] m_colorChangers;
    /// <summary>
    /// Current hotkey row inside a category; ActivateCategory starts it at Parts, or at Colors for
    /// Smoke.
    /// </summary>
    private CategoryNavMode m_navMode;
    /// <summary>
    /// Count of consecutive buttons skipped by NavigateToCategory; reset when a paintable button is
    /// reached or a category is entered.
    /// </summary>
    private int m_categoryNavIteration;
    /// <summary>
    /// Camera move that SmokePaintState performs on entry: the direction, elevation and duration
    /// passed to RotateToPositionResetCenterAndDistance.
    /// </summary>
    public bool rotateCameraOnSmokeSelection = true;
    public float directionToRotateToOnSmokeSelection = 30f;
    public float elevationToRotateToOnSmokeSelection = 5f;
    public float rotationDurationOnSmokeSelection = 1.5f;

    /// <summary>
    /// Favorite color slots found among the children in Awake; slot i matches a stored
    /// CarColorFavorite whose favoriteColorsIndex is i.
    /// </summary>
    private UIColorPresetContext[] m_colorPresets = new UIColorPresetContext[0];
    /// <summary>
    /// All CarColorMeta rows, searched by id in UpdateMaterialSelector to name the selected
    /// material.
    /// </summary>
    private List<CarColorMeta> m_materials = new List<CarColorMeta>();
    /// <summary>
    /// Hue at the last saturation check; ResetSaturationIfNeed compares it with the current hue.
    /// </summary>
    private float m_prevColorH;

    /// <summary>
    /// Inspector list of prefab names per car name that IsCarPartNeedSkipPaint excludes from
    /// painting; car names are matched case-insensitively against the race car's GameObject name.
    /// </summary>
    [SerializeField] 
    private List<CarPartsToSkip> m_carPartsToSkip;
    
    /// <summary>
    /// A struct, so when List.Find finds no match it returns a default value whose skipCarName is
    /// null; IsCarPartNeedSkipPaint tests exactly that.
    /// </summary>
    [System.Serializable]
    private struct CarPartsToSkip
    {
        public string skipCarName;
        public string[] skipPrefabNames;
    }
    
    /// <summary>
    /// Unscaled time of the last accepted left/right step inside a category, read and written by
    /// ShouldBeDelayed.
    /// </summary>
    private float m_time;

    /// <summary>
    /// True while a save or buy dialog is open. OnColorChanged ignores slider changes meanwhile,
    /// and EnableColorSliders clears it on every dialog exit path.
    /// </summary>
    private bool m_dialogActive;
    /// <summary>
    /// ResetColorSliders clears this while it loads a part's color into the sliders, so those
    /// writes update the UI without repainting parts or adding them to the cart.
    /// </summary>
    private bool m_changePartColor = true;

    /// <summary>
    /// Owner's camera rotation context, found or added in OnActivate; SmokePaintState rotates
    /// through its cameraRotation, and OnDeactivate re-enables it and drops the reference.
    /// </summary>
    private UI.UICameraRotationContext m_cameraRotationContext;
    private CameraRotation m_cameraRotation;
    private InputManager m_inputManager;

    /// <summary>
    /// Cleared by ActivateCategory, by the car's visual-load event and by Update on any frame in
    /// which the car model is not loading.
    /// </summary>
    public bool lockPartSelection { get; set; }
    /// <summary>
    /// When true, color and material edits go to every part flagged addedToPaint instead of only
    /// the selected one. ToggleMultiselect flips it and ActivateCategory resets it.
    /// </summary>
    public bool MultiselectMode { get; private set; }
    public GamePrefs prefs { get; private set; }

    #endregion


    /// <summary>
    /// Runs before any activation. It resolves the model and prefs, loads material metadata and
    /// builds the five paint states, each of which creates its part items. It then numbers the
    /// presets and sliders and ties slider changes to repainting. InitStates reads
    /// m_categorySprites[0..4], so the inspector array needs at least five sprites.
    /// </summary>
    private void Awake()
    {
        m_db = DependencyInjector.Resolve<BaseModel>();
        prefs = DependencyInjector.Resolve<GamePrefs>();

        m_materials = m_db.QueryAll<CarColorMeta>();
        m_missController = GetComponentInChildren<MissController>();
        m_colorPresets = GetComponentsInChildren<UIColorPresetContext>(true);
        InitStates();

        // presets init
        for (int i = 0; i < m_colorPresets.Length; ++i)
        {
            // Gives each preset its slot index, which LoadFavoriteColors matches against the
            // stored favoriteColorsIndex.
            m_colorPresets[i].SetData(this, i);
        }

        for (int i = 0; i < m_colorChangers.Length; ++i)
        {
            var changer = m_colorChangers[i];
            if (changer != null)
            {
                // The id comes back through clickAction, so a click on changer i selects slider i.
                changer.id = i;
                // The smooth slide trait reads the slider through the getter and writes through
                // the setter, which also calls OnColorChanged so each animated step repaints the
                // parts.
                changer.AddSmoothSlideTrait(
                    () => changer.slider.value,
                    // ReSharper disable once AccessToModifiedClosure
                    value =>
                    {
                        changer.slider.value = value;
                        OnColorChanged();
                    });
                // A click switches navigation to the colors row, clears other highlights,
                // highlights this slider and rebuilds the hint bar for the new row.
                changer.clickAction += (id) =>
                {
                    m_navMode = CategoryNavMode.Colors;
                    navColorSliderIndex.value = id;
                    ResetSelection();
                    SelectColorSlider(id);
                    UpdateBottomPanel();
                };
            }
        }

        // Each of the three properties repaints on change; see OnColorChanged for when repainting
        // is suppressed.
        colorH.OnValueChanged += OnColorChanged;
        colorS.OnValueChanged += OnColorChanged;
        colorB.OnValueChanged += OnColorChanged;            
    }

    private void OnEnable()
    {
        // Paired with the removals in OnDisable, so mode changes while the object is disabled do
        // not touch the panels or start the MissController coroutine.
        modeIndex.OnValueChanged += UpdateTopPanel;
        modeIndex.OnValueChanged += UpdateBottomPanel;
        modeIndex.OnValueChanged += OnModeChanged;
    }

    private void OnDisable()
    {
        modeIndex.OnValueChanged -= UpdateTopPanel;
        modeIndex.OnValueChanged -= UpdateBottomPanel;
        modeIndex.OnValueChanged -= OnModeChanged;
    }

    /// <summary>
    /// Prepares the screen each time it opens. It reads the last car from prefs, hooks the car's
    /// visual-load event, stops camera idle and zoom, and creates the category buttons on first
    /// use. It then checks which parts the loaded model supports, highlights Body while staying in
    /// the category list, applies the saved visuals and pulls the handbrake.
    /// ActivateCategory(Category) must come before DisplayOnlyAvailableParts, because it reloads
    /// m_previewSettings, whose tire logos that method reads.
    /// </summary>
    protected override void OnActivate()
    {
        base.OnActivate();
       
        m_car3dView.Set3DModelVisible(true);
        m_carId = prefs.globals.lastCarId;
        m_playerCar = m_db.GetById<PlayerCar>(m_carId);

        m_raceCar = m_car3dView.GetRaceCar();
        // Starting steer value; FixedUpdate then smooths from the live value toward m_targetSteer.
        m_currentSteer = m_raceCar.pelvaLix.GetSteer();
        m_raceCar.OnCarVisualLoadFinishEvent += OnCarVisualLoadFinishEventHandler;

        Singleton<CustomCameraPresets>.instance.CameraTo(CustomizationCameraPreset.Garage);
        if (m_inputManager == null)
        {
            m_inputManager = InputManager.instance;
        }

        m_cameraRotation = CameraRotation.instance;
        if (m_cameraRotation != null)
        {
            m_cameraRotation.useZoom = false;
            m_cameraRotation.canIdle = false;
            m_cameraRotation.Stop();
        }
       
        m_paintBodyNotSupport.value = m_raceCar.vinylsNotSupport;
        
        // Set to -1 so that ReloadVisualSettings, called inside ActivateCategory(Category) below,
        // returns before re-rendering any category's flags.
        navCategoryIndex.value = -1;

        // Buttons exist only after the first activation; later activations just refresh their lock
        // state.
        if (m_categories.Count == 0)
        {
            foreach (var state in m_states)
            {
                m_categories.Add(InstantiateCategory(state));
            }
        }
        foreach (var category in m_categories)
        {
            category.UpdateLockedState();
        }
        m_cameraRotationContext = this.owner.Get<UI.UICameraRotationContext>();

        if (m_cameraRotationContext == null)
        {
            m_cameraRotationContext = this.owner.Add<UI.UICameraRotationContext>();
        }

        // Each stored favorite must carry a favoriteColorsIndex inside m_colorPresets, since
        // LoadFavoriteColors indexes the array with it directly.
        LoadFavoriteColors();

        // Enters the category list: modeIndex becomes -1, m_currentState becomes null, and preview
        // and current settings are reloaded from prefs.
        ActivateCategory(StateType.Category);
        
        UpdateTopPanel();
        UpdateBottomPanel();
        DisplayOnlyAvailableParts();

        // Highlights the Body button; navCategoryIndex 0 is Body's position in m_categories.
        SelectCategory(StateType.Body);
        navCategoryIndex.value = 0;

        m_car3dView.SetGarageCarStatePhysAndHoldPosition(false, true);

        // Starts with an empty cart and a cost of 0.
        ClearCart();
        // Applies all saved colors to the model, saves them back and reloads, so preview and
        // current settings start out equal.
        ApplyVisuals(m_currentSettings);
        m_frontLeftWheel = null;
        if (m_raceCar != null)
        {
            // The front-left wheel spacer is found by name; SetWheelVisible hides it for the
            // Suspension and BrakeCaliper camera presets and is a no-op when it is missing.
            Transform wheel = UnityExtensions.FindChildDeph(m_raceCar.transform, "WheelFL_spacer");
            if (wheel != null && wheel.gameObject != null)
            {
                m_frontLeftWheel = wheel.gameObject;
            }
            // The handbrake is saved here and restored in OnDeactivate, and held at 1 while
            // customizing.
            m_currentHandBrake = m_raceCar.pelvaLix.handbrake;
            m_raceCar.pelvaLix.handbrake = 1f;
        }

        // Clears m_dialogActive and loads the selected part's color into the sliders.
        EnableColorSliders();
    }

    /// <summary>
    /// Undoes OnActivate: returns the camera to the Garage preset with idle allowed, unhooks the
    /// visual-load event, hands the car back to physics, re-enables the rotation context, hides the
    /// top panel, recenters the steering and restores the saved handbrake.
    /// </summary>
    protected override void OnDeactivate()
    {
        Singleton<CustomCameraPresets>.instance.CameraTo(CustomizationCameraPreset.Garage);

        if (m_cameraRotation != null)
        {
            m_cameraRotation.useZoom = false;
            m_cameraRotation.canIdle = true;
            m_cameraRotation.SetIdle();
        }

        if (m_raceCar != null)
        {
            m_raceCar.OnCarVisualLoadFinishEvent -= OnCarVisualLoadFinishEventHandler;
        }

        m_car3dView.SetGarageCarStatePhysAndHoldPosition(true, false);
        if (m_cameraRotationContext != null)
        {
            m_cameraRotationContext.disabled = false;
        }

        m_cameraRotationContext = null;

        HideTopPanel();
        if (m_raceCar != null)
        {
            m_raceCar.ResetSteer();
            m_raceCar.pelvaLix.handbrake = m_currentHandBrake;
        }

        base.OnDeactivate();
    }

    private void FixedUpdate()
    {
        // velocity starts at zero on every step, so each SmoothDamp call smooths from rest toward
        // m_targetSteer instead of carrying a speed between steps.
        float velocity = 0;
        m_currentSteer = Mathf.SmoothDamp(m_raceCar.pelvaLix.GetSteer(), m_targetSteer, ref velocity, STEER_SMOOTH_TIME);
        m_raceCar.pelvaLix.SetSteer(m_currentSteer, false, Time.deltaTime);

        // Per-step state work, such as SmokePaintState ramping the rpm, runs only inside a
        // category.
        if (modeIndex.value != (int)StateType.Category)
        {
            m_currentState?.FixedUpdate();
        }
    }

    /// <summary>
    /// While a camera preset other than Garage is active, movement on 2D joystick axis 1, or a
    /// touch or held mouse button outside the UI, sends the camera back to Garage; the mouse case
    /// is skipped when the rotation says to skip mouse rotation. It then resets the repeat gate of
    /// any direction key pressed or released this frame, and unlocks part selection once the car
    /// model is not loading.
    /// </summary>
    private void Update()
    {
        var presetManager = Singleton<CustomCameraPresets>.instance;
        if (presetManager != null)
        {
            if (presetManager.currentPreset?.stateType != CustomizationCameraPreset.Garage)
            {

                if (m_cameraRotation != null)
                {
                    Vector2 dynamicsVector;
                    if (InputManager.instance.IsLastActiveJoystickAxis2D(1, out dynamicsVector) && dynamicsVector != Vector2.zero)
                    {
                        presetManager.CameraTo(CustomizationCameraPreset.Garage);
                    }

                    if (!UIUtils.IsPointerOverGameObject() && (Input.touchCount > 0 || Input.GetMouseButton(0)))
                    {
                        if (!m_cameraRotation.skipToRotateByMouse)
                        {
                            presetManager.CameraTo(CustomizationCameraPreset.Garage);
                        }
                    }
                }
            }
        }

        UpdateHotkeyDelay(m_upDelay);
        UpdateHotkeyDelay(m_downDelay);
        UpdateHotkeyDelay(m_leftDelay);
        UpdateHotkeyDelay(m_rightDelay);
        if (!m_raceCar.carModel.IsLoading())
        {
            lockPartSelection = false;
        }
    }

    /// <summary>
    /// Auto-repeat gate for a held navigation key. After Reset, the first Delay() call passes and
    /// arms a 0.3 s wait; calls during the wait are blocked; after it, each call that passes arms
    /// 0.08 s. Held from t=0, steps pass at 0, about 0.3, 0.38, 0.46 and so on.
    /// </summary>
    class HotkeyDelay
    {
        private bool m_firstPress;
        private float m_delayTime;

        public ActionType actionType { get; }

        public HotkeyDelay(ActionType action)
        {
            this.actionType = action;
            Reset();
        }

        public bool Delay()
        {
            float now = Time.unscaledTime;
            if (m_firstPress)
            {
                m_delayTime = now + 0.3f;
                m_firstPress = false;
                return false;
            }
            if (m_delayTime > now)
            {
                return true;
            }
            m_delayTime = now + 0.08f;
            return false;
        }

        public void Reset()
        {
            m_firstPress = true;
        }
    }

    private void UpdateHotkeyDelay(HotkeyDelay delay)
    {
        // A press or release edge resets the gate, so every fresh press passes at once, and only
        // holding the key triggers the repeat timing.
        if (m_inputManager.IsActionPressed(delay.actionType) || m_inputManager.IsActionReleased(delay.actionType))
        {
            delay.Reset();
        }
    }

    /// <summary>
    /// Marks as selected only the button whose stateType matches and points navCategoryIndex at it.
    /// When none matches (for example Category, -1), every button is cleared and the index is left
    /// as it was.
    /// </summary>
    public void SelectCategory(StateType stateType)
    {
        for (int i = 0; i < m_categories.Count; ++i)
        {
            var category = m_categories[i];
            if (category == null)
            {
                continue;
            }
            
            bool isCurrent = category.stateType == stateType;
            category.selected.value = isCurrent;
            
            if (isCurrent)
            {
                navCategoryIndex.value = i;
            }
        }
    }

    /// <summary>
    /// Deactivates the GameObjects of part items that m_skipPartsRules lists for the current car.
    /// ActivateCategory calls it last, after the category's items are shown.
    /// </summary>
    private void HidePartIfNeed(UIPaintCategory cat)
    {
        if (cat == null)
        {
            return;
        }

        foreach (UIBodyPartPaintItem partItem in cat.paintState.parts)
        {
            if (partItem == null)
            {
                continue;
            }

            if (NeedSkipPartByRule(partItem.partType))
            {
                partItem.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Per-car rule keyed by m_playerCar.id; false when the car has no entry.
    /// </summary>
    public bool NeedSkipPartByRule(PartType partType)
    {
        List<PartType> ruleParts;
        return m_skipPartsRules.TryGetValue(m_playerCar.id, out ruleParts)
            && (ruleParts.Exists(el => el == partType));
    }

    /// <summary>
    /// Same lookup in m_forbiddenPaintRules, but for whole categories, so ActivateCategory can
    /// refuse them.
    /// </summary>
    private bool CheckIsForbiddenToPaint(StateType stateType)
    {
        List<StateType> forbiddenParts;
        return m_forbiddenPaintRules.TryGetValue(m_playerCar.id, out forbiddenParts)
            && forbiddenParts.Exists(el => el == stateType);
    }

    /// <summary>
    /// Enters a category, or the list when given Category. It always reloads preview and current
    /// settings from prefs first, then refuses Body when the car does not support it, and any
    /// category forbidden for this car, with an on-screen message. Otherwise it switches mode,
    /// deactivates the old state, opens the chosen button and state, selects the first enabled
    /// part, and syncs sliders, material labels and hints. It ends with an empty cart. Smoke starts
    /// in the colors row on slider 0.
    /// </summary>
    public void ActivateCategory(StateType stateType)
    {
        ReloadVisualSettings();
        m_categoryNavIteration = 0;
        if (stateType == StateType.Body && m_paintBodyNotSupport.value 
            || CheckIsForbiddenToPaint(stateType))
        {
            GUICommonGodVoice.ShowText(LocalizationKeys.paint_not_support.Localized(), 3f);
            return;
        }
        lockPartSelection = false;

        int index = (int) stateType;
        // Changing modeIndex runs the handlers hooked in OnEnable here, before the new state is
        // set up below.
        modeIndex.value = (int) stateType;
        m_currentState?.Deactivate();

        // Also moves navCategoryIndex to the button's index, which the next lines set again
        // explicitly.
        SelectCategory(stateType);

        // Closes every category panel; only the chosen one is reopened below.
        foreach (var category in m_categories)
        {
            category.SetCategoryActive(false);
        }

        navCategoryIndex.value = index;
        // Category list: no state is active and nothing more needs setting up.
        if (index == (int) StateType.Category)
        {
            m_currentState = null;
            return;
        }

        displayPartSelector.value = (stateType != StateType.Smoke);
        MultiselectMode = false;
        m_categories[index].SetCategoryActive(true);
        m_currentState = m_states[index];
        m_navMode = CategoryNavMode.Parts;
        m_categories[index].SelectFirstEnabledPart();
        EnsurePartItemVisibility();
        ResetColorSliders();
        navFavColorsIndex.value = 0;
        // -1 clears all favorite and slider highlights, so only the part row shows a selection.
        SelectFavoriteColor(-1);
        SelectColorSlider(-1);
        // Loads each part item's material from the preview before UpdateMaterialSelector reads it
        // for the label.
        UpdateCategoryPartsMaterial();
        UpdateMaterialSelector();

        if (stateType == StateType.Smoke)
        {
            m_navMode = CategoryNavMode.Colors;
            navColorSliderIndex.value = 0;
            SelectColorSlider(0);
        }

        // Runs after the Smoke override of m_navMode, so the hint bar matches the final row.
        UpdateBottomPanel();
        m_currentState.Activate();
        // The cart is cleared without recalculating cost; it starts empty because the preview was
        // just reloaded from the saved settings.
        m_cart.Clear();
        // The wheel may still be hidden by a suspension or caliper camera preset from an earlier
        // category.
        SetWheelVisible(true);
        // Outside multiselect, makes the selected part the only one flagged addedToPaint.
        MarkSelectedPart();
        ResetHotkeysDelay();
        HidePartIfNeed(m_categories[index]);
    }

    /// <summary>
    /// Returns null for Smoke, which has no icon, and also, after logging an error, for a type with
    /// no PartIconPair.
    /// </summary>
    public Sprite GetPartIcon(PartType type)
    {
        if (type == PartType.Smoke)
        {
            return null;
        }
        foreach (var iconPair in partIcons)
        {
            if (iconPair.type == type)
            {
                return iconPair.sprite;
            }
        }
        Debug.LogError($"Unable to find part icon with type '{type}'");
        return null;
    }

    /// <summary>
    /// Builds the five states once, in StateType order; each constructor creates its part items
    /// under partsContainer and leaves them inactive. Sprite i goes to the state whose StateType
    /// value is i.
    /// </summary>
    private void InitStates()
    {
        if (m_states != null)
        {
            return;
        }

        m_states = new BasePaintState[]
        {
            new BodyPaintState(this, m_categorySprites[0]),
            new InteriorPaintState(this, m_categorySprites[1]),
            new SuspensionPaintState(this, m_categorySprites[2]),
            new GlassBasePaintState(this, m_categorySprites[3]),
            new SmokePaintState(this, m_categorySprites[4])
        };
    }

    /// <summary>
    /// Creates the button under m_categoriesContainer and binds it to its state; buttons are
    /// created in m_states order, which keeps the two lists aligned by index.
    /// </summary>
    private UIPaintCategory InstantiateCategory(BasePaintState basePaintState)
    {
        var categoryBtn = Instantiate(m_prefabCategory, m_categoriesContainer)
            .GetComponent<UIPaintCategory>();
        categoryBtn.SetData(this, basePaintState);
        return categoryBtn;
    }

    /// <summary>
    /// Sets the title for the current mode; Spokes and Rims leave the panel text unchanged, but it
    /// is still brought forward.
    /// </summary>
    private void UpdateTopPanel()
    {
        var stateType = (StateType) modeIndex.value;
        switch (stateType)
        {
            case StateType.Category:
                ShowTopPanel(ETopPanelState.Title, LocalizationKeys.customization_paint.Localized());
                break;
            case StateType.Body:
                ShowTopPanel(ETopPanelState.Title, LocalizationKeys.lvlup_paintcar.Localized());
                break;
            case StateType.Interior:
                ShowTopPanel(ETopPanelState.Title, LocalizationKeys.paint_interior_title.Localized());
                break;
            case StateType.Suspension:
                ShowTopPanel(ETopPanelState.Title, LocalizationKeys.paint_suspension_title.Localized());
                break;
            case StateType.Glass:
                ShowTopPanel(ETopPanelState.Title, LocalizationKeys.lvlup_paintglass.Localized());
                break;
            case StateType.Smoke:
                ShowTopPanel(ETopPanelState.Title, LocalizationKeys.lvlup_paintsmoke.Localized());
                break;
            default:
                break;
        }
        BringForwardByDepth();
    }

    /// <summary>
    /// Rebuilds the action hint bar from the mode and the row. In the list it offers back and
    /// select. Inside a category it always offers back. The parts row adds the multiselect toggle
    /// (not for Smoke), an add/remove toggle while multiselecting, and reset color. The favorites
    /// row adds overwrite and, for a slot that is not empty, apply. The colors row adds reset color
    /// only in Smoke.
    /// </summary>
    private void UpdateBottomPanel()
    {
        var cat = GetCurrentCategory();

        List<ActionHintData> buttons = new List<ActionHintData>();

        if (modeIndex.value == (int)StateType.Category)
        {
            buttons.AddRange(new[]
            {
                new ActionHintData()
                {
                    hint = LocalizationKeys.nav_hint_goto_back.Localized(),
                    type = ActionType.NavCancelBtnB,
                    action = NavigationCancel
                },
                new ActionHintData()
                {
                    hint = LocalizationKeys.nav_hint_select.Localized(), 
                    type = ActionType.NavSelectBtnA,
                    action = NavigationSubmit
                },
            });
        }
        else
        {
            buttons.Add(new ActionHintData()
            {
                hint = LocalizationKeys.nav_hint_goto_back.Localized(),
                type = ActionType.NavCancelBtnB,
                action = NavigationCancel
            });

            if (m_navMode == CategoryNavMode.Parts)
            {
                if (cat != null)
                {
                    var selectedPart = cat.GetSelectedPart();
                    if (selectedPart != null && selectedPart.partType != PartType.Smoke)
                    {
                        LocalizationKeys.Key key = MultiselectMode
                            ? LocalizationKeys.part_multiselect_set_off
                            : LocalizationKeys.part_multiselect_set_on;
                        buttons.Add(new ActionHintData
                        {
                            hint = key.Localized(),
                            type = ActionType.NavBtnExpand,
                            action = NavigationMultiselectToggle
                        });
                    }

                    // In multiselect the A button adds the selected part to the paint set or
                    // removes it, and its label follows the part's current flag.
                    if (MultiselectMode)
                    {
                        var key = selectedPart.addedToPaint.value
                            ? LocalizationKeys.part_to_paint_remove
                            : LocalizationKeys.part_to_paint_add;
                        buttons.Add(new ActionHintData
                        {
                            hint = key.Localized(),
                            type = ActionType.NavSelectBtnA,
                            action = NavigationTogglePart
                        });
                    }
                }

                buttons.Add(new ActionHintData
                {
                    hint = LocalizationKeys.part_reset_color.Localized(),
                    type = ActionType.NavBtnExpandRight,
                    action = ResetSelectPartColor
                });
            }
            else if (m_navMode == CategoryNavMode.FavoriteColors)
            {
                buttons.Add(new ActionHintData
                {
                    hint = LocalizationKeys.nav_hint_override.Localized(),
                    type = ActionType.NavAdditionalPrevBtnL2,
                    action = SaveSelectFavoriteColor
                });

                // navFavColorsIndex is kept inside 0..Length-1 by the left/right handlers, and
                // apply is offered only for a slot that holds a color.
                if (!m_colorPresets[navFavColorsIndex.value].isEmpty.value)
                {
                    buttons.Add(new ActionHintData
                    {
                        hint = LocalizationKeys.nav_hint_apply.Localized(),
                        type = ActionType.NavAdditionalNextBtnR2,
                        action = ApplySelectFavoriteColor
                    });
                }
            }
            else if (m_navMode == CategoryNavMode.Colors &&
                     cat != null &&
                     cat.stateType == StateType.Smoke)
            {
                buttons.Add(new ActionHintData
                {
                    hint = LocalizationKeys.part_reset_color.Localized(),
                    type = ActionType.NavBtnExpandRight,
                    action = ResetSelectPartColor
                });
            }
        }

        ShowBottomPanel(buttons.ToArray());
        BringForwardByDepth();
    }

    private void OnCarVisualLoadFinishEventHandler(RaceCar loadedCar)
    {
        lockPartSelection = false;
    }

    /// <summary>
    /// On return to the category list, starts a one-frame coroutine that clears MissController's
    /// last button; the stored handle stops a second coroutine from starting while one is pending.
    /// </summary>
    private void OnModeChanged()
    {
        if (m_missController != null)
        {
            if (modeIndex.value == (int) StateType.Category
                && m_catSelectCoroutine == null)
            {
                m_catSelectCoroutine = TimeController.StartNow(CatButtonCoroutine());
            }
        }
    }
    
    private IEnumerator CatButtonCoroutine()
    {
        // delay needed to avoid movement check on deactivation
        yield return null;
        m_missController.SetLastButton(null);
        // Clearing the handle lets the next return to the list start the coroutine again.
        m_catSelectCoroutine = null;
    }

    /// <summary>
    /// Scrolls the part strip only when the selected item is not already horizontally visible; 9 is
    /// passed to HorizontalSnapScrollTo as is.
    /// </summary>
    private void EnsurePartItemVisibility()
    {
        if (navCategoryIndex.value < 0 || navCategoryIndex.value >= m_categories.Count)
        {
            return;
        }

        var cat = GetCurrentCategory();
        if (cat != null)
        {
            UIBodyPartPaintItem part = cat.GetSelectedPart();
            if (part != null)
            {
                if (!m_scrollRect.IsScrollItemHorizontallyVisible(part.rectTransform))
                {
                    m_scrollRect.HorizontalSnapScrollTo(part.rectTransform, 9f);
                }
            }
        }
    }

    /// <summary>
    /// Pointer entry point for picking a part or favorite slot. It clears all highlights, switches
    /// the row to the given mode and then selects. For parts it loads the part's color into the
    /// sliders, updates the material label and, in multiselect, copies the part's material to the
    /// rest of the paint set. For Colors only the highlights are cleared.
    /// </summary>
    public void SelectItemInCategory(int index, CategoryNavMode category)
    {
        ResetSelection();
        m_navMode = category;
        if (m_navMode == CategoryNavMode.Parts)
        {
            var cat = GetCurrentCategory();
            if (cat != null)
            {
                cat.SelectPart(index);
            }

            EnsurePartItemVisibility();
            ResetColorSliders();
            UpdateMaterialSelector();
            SetMaterialToMultiselect();

            UpdateBottomPanel();
        }
        else if (m_navMode == CategoryNavMode.FavoriteColors)
        {
            navFavColorsIndex.value = index;
            SelectFavoriteColor(navFavColorsIndex.value);
        }

        InputManager.PlayClickSound();
    }

    /// <summary>
    /// Null while in the list (index -1) or when the index is past the last button.
    /// </summary>
    private UIPaintCategory GetCurrentCategory()
    {
        if (navCategoryIndex.value < 0 || navCategoryIndex.value >= m_categories.Count)
        {
            return null;
        }

        return m_categories[navCategoryIndex.value];
    }

    #region Data

    /// <summary>
    /// Set by EnsurePartAddedToPaint when, on leaving the parts row in multiselect, the selected
    /// part is the only one in the paint set; on the next return to the parts row,
    /// UnselectPartIfNeeded then removes that part from the set.
    /// </summary>
    private bool m_multiEmptyPaint;

    private int m_cost;
    /// <summary>
    /// Always assign through this setter, because it also refreshes formattedCost.
    /// </summary>
    public int cost
    {
        get { return m_cost; }
        set
        {
            m_cost = value;
            formattedCost.value = m_cost.DigitsWithSeparate();
        }
    }

    private int m_carId;

    /// <summary>
    /// Slot layout of the car's equipped parts, rebuilt from the preview part list on every reload;
    /// BodyPaintState equips the empty hood through it.
    /// </summary>
    private Customization.CarPartDatabase.SlotScheme m_slotScheme;
    /// <summary>
    /// Working copy changed by sliders, materials, resets and hood toggling; it is shown on the
    /// model at once but saved only by ApplyVisuals.
    /// </summary>
    private CarVisualManager.VisualSettings m_previewSettings;
    /// <summary>
    /// Copy of the saved settings; BuyPaints compares the preview with it and restores it when the
    /// player declines.
    /// </summary>
    private CarVisualManager.VisualSettings m_currentSettings;
    private PlayerCar m_playerCar;

    /// <summary>
    /// Set when selecting Ramp hid the hood, so the next selection that shows the hood also waits
    /// for the car to reload before moving the camera.
    /// </summary>
    private bool m_isHoodDetached;

    /// <summary>
    /// Categories that ActivateCategory refuses, listed per PlayerCar id.
    /// </summary>
    private readonly Dictionary<int, List<StateType>> m_forbiddenPaintRules = new Dictionary<int, List<StateType>>
    {
        { 108, new List<StateType> { StateType.Body, StateType.Interior } }
    };

    /// <summary>
    /// Part items that HidePartIfNeed deactivates, listed per PlayerCar id.
    /// </summary>
    private readonly Dictionary<int, List<PartType>> m_skipPartsRules = new Dictionary<int, List<PartType>>
    {
        { 108, new List<PartType> { PartType.Windows } }
    };

    /// <summary>
    /// Price ladders. PartPaintCost indexes them with the car's coinsFactor minus one, clamped at
    /// 0, so coinsFactor 1..5 selects entries 0..4. Interior has no ladder; its parts use the Body
    /// ladder with a smaller modifier.
    /// </summary>
    private readonly Dictionary<StateType, int[]> m_costs = new Dictionary<StateType, int[]>
    {
        { StateType.Body, new[] { 3000, 8000, 15000, 50000, 85000 } },
        { StateType.Suspension, new[] { 2500, 6500, 13500, 35000, 65000 } },
        { StateType.Glass, new[] { 2500, 6500, 13500, 35000, 65000 } },
        { StateType.Smoke, new[] { 2500, 6500, 13500, 35000, 65000 } }
    };

    /// <summary>
    /// Parts changed since the category was entered, keyed by type. A part's first change adds its
    /// paint holder and later changes keep the entry; CalculatePaintCost prices what is in it.
    /// </summary>
    private readonly Dictionary<PartType, CarVisualManager.CarPaintHolder> m_cart =
        new Dictionary<PartType, CarVisualManager.CarPaintHolder>();

    /// <summary>
    /// Replaces preview and current with fresh copies of the saved settings, rebuilds the slot
    /// scheme, and fills in default colors when the saved set has none. When a category is active,
    /// it re-renders that category's flags from the preview, which drops unsaved edits from the
    /// model.
    /// </summary>
    private void ReloadVisualSettings()
    {
        CarVisualManager.VisualSettings settings = prefs.carSettings.GetVisualForCar(m_carId);
        m_previewSettings = settings.Copy();
        m_currentSettings = settings.Copy();
        m_slotScheme = new Customization.CarPartDatabase.SlotScheme(m_carId, m_previewSettings.parts);
        SetDefaultVisualIfNeeded();
        if (navCategoryIndex.value < 0)
        {
            return;
        }

        var cat = GetCurrentCategory();
        if (cat != null)
        {
            ApplyPreviewSettings(GetApplyFlags(cat.stateType));
        }
    }

    private void SetDefaultVisualIfNeeded()
    {
        // A saved set with colors is used as is; only an empty one gets the car's defaults.
        if (m_currentSettings.colors.Count > 0)
        {
            return;
        }

        m_previewSettings.ResetColors(m_playerCar, false);
        // Current becomes a copy of the defaulted preview, so both start with the same colors.
        m_currentSettings = m_previewSettings.Copy();
    }

    /// <summary>
    /// Shows every color of the given settings, saves them for the car and, by default, reloads so
    /// preview and current match what was saved. BuyPaintsAction passes reload false after a
    /// purchase.
    /// </summary>
    private void ApplyVisuals(CarVisualManager.VisualSettings visuals, bool reload = true)
    {
        m_car3dView.ApplyCustomization(CarVisualManager.CustomizationFlags.AllColors, visuals);
        m_carVisualManager.SaveVisualSettingsForCar(m_carId, visuals);
        if (reload)
        {
            ReloadVisualSettings();
        }
    }

    /// <summary>
    /// Renders only the given flags from the preview, leaving the other parts as they are shown.
    /// </summary>
    private void ApplyPreviewSettings(CarVisualManager.CustomizationFlags flags)
    {
        m_car3dView.ApplyCustomization(flags, m_previewSettings);
    }

    /// <summary>
    /// Loads the selected part's color, or the smoke color in the Smoke category, into the HSB
    /// sliders with repainting off, records the hue for the saturation rule, then refreshes the
    /// gradient and the hex text. Without a selected part the sliders keep their values.
    /// </summary>
    private void ResetColorSliders()
    {
        var cat = GetCurrentCategory();
        if (cat == null)
        {
            return;
        }

        Color? partColor = null;
        if (cat.stateType != StateType.Smoke)
        {
            var selectedPart = cat.GetSelectedPart();
            if (selectedPart != null)
            {
                partColor = GetPartColorByType(selectedPart.partType);
            }
        }
        else
        {
            // for smoke category take settings from smoke position
            partColor = GetPartColorByType(PartType.Smoke);
        }

        if (partColor != null)
        {
            m_changePartColor = false;
            var hsb = new HSBColor(partColor.Value);
            colorH.value = hsb.h;
            colorS.value = hsb.s;
            colorB.value = hsb.b;
            m_changePartColor = true;
            m_prevColorH = colorH.value;
        }

        UpdateColorGradient();
        ColorToHex();
    }

    /// <summary>
    /// Falls back to white when the preview has no paint or no color for the part.
    /// </summary>
    private Color GetPartColorByType(PartType type)
    {
        var paint = GetPartPaintByType(type);
        if (paint != null && paint.color != null)
        {
            return (Color) paint.color;
        }

        return Color.white;
    }

    /// <summary>
    /// Returns the preview paint for the part's flag, or logs an error and returns null when there
    /// is none.
    /// </summary>
    private CarVisualManager.CarPaintHolder GetPartPaintByType(PartType type)
    {
        if (m_previewSettings.colors.Count < 0)
        {
            GameLog.LogError(
                $"Unable to get paint from settings for type '{type}', colors is empty");
            return null;
        }

        CarVisualManager.CustomizationFlags flag = PartTypeToFlag(type);
        var paint = m_previewSettings.GetPaint(flag);
        if (paint != null)
        {
            return paint;
        }


        GameLog.LogError(
            $"Unable to get paint from settings for type '{type}'");
        return null;
    }

    /// <summary>
    /// Flags covering all parts of one category; ReloadVisualSettings uses them to re-render only
    /// the active category.
    /// </summary>
    private static CarVisualManager.CustomizationFlags GetApplyFlags(StateType stateType)
    {
        switch (stateType)
        {
            case StateType.Body:
                return CarVisualManager.CustomizationFlags.AllBodyColors;
            case StateType.Interior:
                return CarVisualManager.CustomizationFlags.AllInteriorColors;
            case StateType.Suspension:
                return CarVisualManager.CustomizationFlags.AllSuspensionAndWheelsColors;
            case StateType.Glass:
                return CarVisualManager.CustomizationFlags.AllGlassColors;
            case StateType.Smoke:
                return CarVisualManager.CustomizationFlags.SmokeColor;
            default:
                return CarVisualManager.CustomizationFlags.None;
        }
    }

    /// <summary>
    /// One flag per part type; RrEverything and any value not listed log an error and return None.
    /// </summary>
    private static CarVisualManager.CustomizationFlags PartTypeToFlag(PartType partType)
    {
        switch (partType)
        {
            case PartType.Chassis:
                return CarVisualManager.CustomizationFlags.ChassisColor;
            case PartType.Ramp:
                return CarVisualManager.CustomizationFlags.RampColor;
            case PartType.RollCage:
                return CarVisualManager.CustomizationFlags.RollCageColor;
            case PartType.FrontBumper:
                return CarVisualManager.CustomizationFlags.FrontBumperColor;
            case PartType.RearBumper:
                return CarVisualManager.CustomizationFlags.RearBumperColor;
            case PartType.Skirts:
                return CarVisualManager.CustomizationFlags.SkirtsColor;
            case PartType.Doors:
                return CarVisualManager.CustomizationFlags.DoorsColor;
            case PartType.Roof:
                return CarVisualManager.CustomizationFlags.RoofColor;
            case PartType.SideMirrors:
                return CarVisualManager.CustomizationFlags.SideMirrorsColor;
            case PartType.Hood:
                return CarVisualManager.CustomizationFlags.HoodColor;
            case PartType.Trunk:
                return CarVisualManager.CustomizationFlags.TrunkColor;
            case PartType.Spoiler:
                return CarVisualManager.CustomizationFlags.SpoilerColor;
            case PartType.Fenders:
                return CarVisualManager.CustomizationFlags.FendersColor;
            case PartType.FrontLights:
                return CarVisualManager.CustomizationFlags.FrontLightsColor;
            case PartType.RearLights:
                return CarVisualManager.CustomizationFlags.RearLightsColor;
            case PartType.SteeringWheelSpokes:
                return CarVisualManager.CustomizationFlags.SteeringWheelSpokesColor;
            case PartType.SteeringWheelCover:
                return CarVisualManager.CustomizationFlags.SteeringWheelCoverColor;
            case PartType.Shifter:
                return CarVisualManager.CustomizationFlags.ShifterColor;
            case PartType.Handbrake:
                return CarVisualManager.CustomizationFlags.HandbrakeColor;
            case PartType.RightSeatBase:
                return CarVisualManager.CustomizationFlags.RightSeatBaseColor;
            case PartType.RightSeatCushion:
                return CarVisualManager.CustomizationFlags.RightSeatCushionColor;
            case PartType.LeftSeatBase:
                return CarVisualManager.CustomizationFlags.LeftSeatBaseColor;
            case PartType.LeftSeatCushion:
                return CarVisualManager.CustomizationFlags.LeftSeatCushionColor;
            case PartType.FrontRims:
                return CarVisualManager.CustomizationFlags.FrontWheelRimsColor;
            case PartType.FrontSpokes:
                return CarVisualManager.CustomizationFlags.FrontWheelSpokesColor;
            case PartType.RearRims:
                return CarVisualManager.CustomizationFlags.RearWheelRimsColor;
            case PartType.RearSpokes:
                return CarVisualManager.CustomizationFlags.RearWheelSpokesColor;
            case PartType.TireSticker1:
                return CarVisualManager.CustomizationFlags.TireSticker1;
            case PartType.TireSticker2:
                return CarVisualManager.CustomizationFlags.TireSticker2;
            case PartType.Arm:
                return CarVisualManager.CustomizationFlags.ArmColor;
            case PartType.Spring:
                return CarVisualManager.CustomizationFlags.SpringColor;
            case PartType.Strut:
                return CarVisualManager.CustomizationFlags.StrutColor;
            case PartType.Calliper:
                return CarVisualManager.CustomizationFlags.CalliperColor;
            case PartType.FrontLightsGlass:
                return CarVisualManager.CustomizationFlags.FrontLightsGlassColor;
            case PartType.RearLightsGlass:
                return CarVisualManager.CustomizationFlags.RearLightsGlassColor;
            case PartType.Windows:
                return CarVisualManager.CustomizationFlags.WindowsColor;
            case PartType.Smoke:
                return CarVisualManager.CustomizationFlags.SmokeColor;
            default:
                GameLog.LogError($"Unable to get color for part type '{partType}'");
                return CarVisualManager.CustomizationFlags.None;
        }
    }

    #endregion


    #region Navigation

    /// <summary>
    /// Clears the highlights of the parts, favorite slots and sliders. The category keeps
    /// selectedPartIndex, which UpdateCategorySelection uses to highlight the same part again.
    /// </summary>
    private void ResetSelection()
    {
        var cat = GetCurrentCategory();
        if (cat != null)
        {
            cat.paintState.SelectPart(-1);
        }

        SelectFavoriteColor(-1);
        SelectColorSlider(-1);
    }

    /// <summary>
    /// After an up/down row change, highlights the right item in the new row: the part kept in
    /// selectedPartIndex (and its color in the sliders), the last slider when arriving from below
    /// (navigatedUp) or the first when arriving from above, or the stored favorite slot.
    /// </summary>
    private void UpdateCategorySelection(bool navigatedUp)
    {
        var cat = GetCurrentCategory();
        if (cat == null)
        {
            return;
        }

        ResetSelection();
        if (m_navMode == CategoryNavMode.Parts)
        {
            cat.SelectPart(cat.selectedPartIndex);
            ResetColorSliders();
        }
        else if (m_navMode == CategoryNavMode.Colors)
        {
            navColorSliderIndex.value = navigatedUp ? m_colorChangers.Length - 1 : 0;
            SelectColorSlider(navColorSliderIndex.value);
        }
        else if (m_navMode == CategoryNavMode.FavoriteColors)
        {
            SelectFavoriteColor(navFavColorsIndex.value);
        }

        MarkSelectedPart();
        UpdateBottomPanel();
    }

    /// <summary>
    /// Single-select only: makes the selected part the only one flagged addedToPaint, so the paint
    /// set follows the selection. In multiselect the flags are left to the player.
    /// </summary>
    private void MarkSelectedPart()
    {
        if (MultiselectMode)
        {
            return;
        }

        var cat = GetCurrentCategory();
        if (cat == null)
        {
            return;
        }

        var selectedPartItem = cat.GetSelectedPart();
        if (selectedPartItem == null)
        {
            return;
        }

        foreach (var partItem in cat.paintState.parts)
        {
            if (partItem != null)
            {
                partItem.addedToPaint.value = false;
            }
        }

        selectedPartItem.addedToPaint.value = true;
    }

    private void SelectColorSlider(int index)
    {
        // Detaches the shared key listener first, so that afterwards only the slider at index
        // listens for NavLeft/NavRight; -1 leaves no slider listening.
        UIColorChangerContext.DetachListener();
        for (int i = 0; i < m_colorChangers.Length; i++)
        {
            m_colorChangers[i].selected.value = (i == index);
            if (i == index)
            {
                m_colorChangers[i].StartListenKeys(ActionType.NavLeft, ActionType.NavRight, false);
            }
        }
    }
    
    #endregion
    

    #region Color calculations

    /// <summary>
    /// When the hue has moved since the last check while saturation is below 0.01, sets saturation
    /// to 0.5, because at zero saturation every hue gives the same grey. For example s=0 and hue
    /// 0.2 moved to 0.6 gives s=0.5. Writing satValue fires OnColorChanged again, but that inner
    /// call finds prevColor already updated and goes on normally.
    /// </summary>
    private void ResetSaturationIfNeed(ref float prevColor, Property<float> currentColor, Property<float> satValue)
    {
        if (!Mathf.Approximately(prevColor, currentColor.value) && satValue.value < 0.01f)
        {
            prevColor = currentColor.value;
            satValue.value = 0.5f;
        }
    }

    private void OnColorChanged()
    {
        // A dialog is open; slider changes made by dialog callbacks must not repaint or fill the
        // cart.
        if (m_dialogActive)
        {
            return;
        }

        ResetSaturationIfNeed(ref m_prevColorH, colorH, colorS);
        
        var hsb = new HSBColor(colorH.value, colorS.value, colorB.value);
        // False while ResetColorSliders loads a part's own color, so that load does not count as
        // an edit; the gradient is still refreshed.
        if (m_changePartColor)
        {
            ChangeColor(hsb.ToColor());
        }

        UpdateColorGradient();
    }

    /// <summary>
    /// Writes the color into the preview paint of every part in the paint set, adds the changed
    /// ones to the cart and ORs their flags, then renders only those flags and recalculates cost.
    /// Parts with no paint or color entry are skipped. The hex text is refreshed even when nothing
    /// changed.
    /// </summary>
    private void ChangeColor(Color color)
    {
        var cat = GetCurrentCategory();
        if (cat == null)
        {
            return;
        }

        var partsToPaint = cat.GetAddedToPaintParts();
        CarVisualManager.CustomizationFlags flags = CarVisualManager.CustomizationFlags.None;
        foreach (var partItem in partsToPaint)
        {
            CarVisualManager.CustomizationFlags flag = PartTypeToFlag(partItem.partType);
            var paint = m_previewSettings.GetPaint(flag);
            if (paint != null && paint.color != null)
            { 
                var prevColor = paint.color;
                // Only a real change adds the part to the cart and to the render flags; the same
                // color costs nothing and triggers no render.
                if (prevColor != color)
                {
                    paint.color = color;
                    AddPartToCart(paint, partItem.partType);
                    flags |= flag;
                }
                paint.color = color;
            }
        }

        if (flags != CarVisualManager.CustomizationFlags.None)
        {
            ApplyPreviewSettings(flags);
            CalculatePaintCost();
        }
        ColorToHex();
    }

    /// <summary>
    /// True when the preview paint differs from the car's default in color, or in material id for
    /// any part other than Arm, Spring, Strut and Calliper, whose material is not compared here.
    /// </summary>
    private bool IsPartChanged(UIBodyPartPaintItem partItem)
    {
        if (partItem == null)
        {
            return false;
        }

        CarVisualManager.CustomizationFlags flag = PartTypeToFlag(partItem.partType);
        var paint = m_previewSettings.GetPaint(flag);
        var defaultPaint = m_previewSettings.GetDefaultPaint(m_playerCar, flag);
        if (paint.color != defaultPaint.color)
        {
            return true;   
        }
        
        if (partItem.partType != PartType.Arm &&
            partItem.partType != PartType.Spring &&
            partItem.partType != PartType.Strut &&
            partItem.partType != PartType.Calliper &&
            paint.id != defaultPaint.id)
        {
            return true; 
        }
        return false;
    }

    /// <summary>
    /// Moves each paint-set item's chosen material (PaintTypeToMaterialIndex) into the preview
    /// paint ids; Ramp is skipped. Changed parts go into the cart, their flags are rendered and the
    /// cost is recalculated.
    /// </summary>
    private void UpdatePartsMaterial()
    {
        var cat = GetCurrentCategory();
        if (cat == null)
        {
            return;
        }

        var partsToPaint = cat.GetAddedToPaintParts();
        CarVisualManager.CustomizationFlags flags = CarVisualManager.CustomizationFlags.None;
        foreach (var partItem in partsToPaint)
        {
            if (partItem.partType == PartType.Ramp)
            {
                continue;
            }
            CarVisualManager.CustomizationFlags flag = PartTypeToFlag(partItem.partType);
            var paint = m_previewSettings.GetPaint(flag);
            if (paint != null && paint.id != null)
            {
                int newMaterial = partItem.PaintTypeToMaterialIndex();
                if (paint.id.Value != newMaterial)
                {
                    paint.id = newMaterial;
                    AddPartToCart(paint, partItem.partType);
                    flags |= flag;
                }
            }
        }

        if (flags != CarVisualManager.CustomizationFlags.None)
        {
            ApplyPreviewSettings(flags);
            CalculatePaintCost();
        }
    }

    /// <summary>
    /// The opposite direction to UpdatePartsMaterial: sets every item of the category to the
    /// material id stored in the preview, skipping parts without an id.
    /// </summary>
    private void UpdateCategoryPartsMaterial()
    {
        UIPaintCategory category = GetCurrentCategory();
        if (category == null)
        {
            return;
        }

        foreach (var partItem in category.paintState.parts)
        {
            CarVisualManager.CustomizationFlags flag = PartTypeToFlag(partItem.partType);
            var paint = m_previewSettings.GetPaint(flag);
            if (paint != null && paint.id != null)
            {
                partItem.SetPartMaterial((int) paint.id);
            }
        }
    }

    /// <summary>
    /// In multiselect, copies the selected part's material to the other parts in the paint set,
    /// then commits them through UpdatePartsMaterial. It does nothing when the selected part cannot
    /// change material.
    /// </summary>
    private void SetMaterialToMultiselect()
    {
        if (!MultiselectMode)
        {
            return;
        }

        UIPaintCategory cat = GetCurrentCategory();
        if (cat == null)
        {
            return;
        }

        var selectedPart = cat.GetSelectedPart();
        if (selectedPart == null)
        {
            return;
        }

        if (!selectedPart.canChangeMaterial)
        {
            return;
        }

        var opennedParts = cat.GetAddedToPaintParts();
        foreach (var partItem in opennedParts)
        {
            if (partItem.partType == selectedPart.partType)
            {
                continue;
            }
            partItem.SetPartMaterial(selectedPart.materialId);
        }
        UpdatePartsMaterial();
    }

    #endregion


    #region Favorite Color

    /// <summary>
    /// Puts each stored favorite into the slot named by its favoriteColorsIndex.
    /// </summary>
    private void LoadFavoriteColors()
    {
        foreach (var item in prefs.globals.favoriteColors)
        {
            m_colorPresets[item.favoriteColorsIndex].SetColor(item);
        }
    }

    /// <summary>
    /// Highlights one slot; -1 or an index out of range clears them all without rebuilding the
    /// hints.
    /// </summary>
    private void SelectFavoriteColor(int index)
    {
        for (int i = 0; i < m_colorPresets.Length; ++i)
        {
            m_colorPresets[i].selected.value = (i == index);
        }

        if (index >= 0 && index < m_colorPresets.Length)
        {
            UpdateBottomPanel();
        }
    }

    /// <summary>
    /// Material choice exists only in Body and Suspension; in the other categories, or with no
    /// category, the selector is hidden. The label is the localized name of the CarColorMeta whose
    /// id equals the selected part's material index.
    /// </summary>
    private void UpdateMaterialSelector()
    {
        var cat = GetCurrentCategory();
        if (cat == null
            || cat.stateType == StateType.Smoke
            || cat.stateType == StateType.Interior
            || cat.stateType == StateType.Glass)
        {
            materialAvailable.value = false;
            return;
        }

        var part = cat.GetSelectedPart();
        materialAvailable.value = part.canChangeMaterial;
        if (materialAvailable.value)
        {
            materialSelected.value =
                LocalizationService.Localize(m_materials.Find(x => x.id == part.selectedMaterialIndex).name);
        }
    }

    /// <summary>
    /// Builds a favorite from the current slider HSB at alpha 1. Its other two colors are black in
    /// Body and white elsewhere. Returns null without a preview or a category.
    /// </summary>
    CarColorFavorite MakeFavoriteColor()
    {
        if (m_previewSettings == null)
        {
            return null;
        }

        var category = GetCurrentCategory();
        if (category == null)
        {
            return null;
        }

        Color newColor = new HSBColor(colorH.value, colorS.value, colorB.value, 1f).ToColor();
        Color colorPrimary =
            category.stateType == StateType.Body
            ? Color.black : Color.white;
        return new CarColorFavorite(newColor, colorPrimary, colorPrimary);
    }

    /// <summary>
    /// Overwrites the highlighted slot with the current slider color. Prefs get the new entry and
    /// are saved only when the list does not already Contain it.
    /// </summary>
    private void SaveSelectFavoriteColor()
    {
        List<CarColorFavorite> favoriteColorList = prefs.globals.favoriteColors;
        var favIndex = navFavColorsIndex.value;
        CarColorFavorite color = MakeFavoriteColor();
        if (color == null)
        {
            return;
        }

        color.favoriteColorsIndex = favIndex;
        m_colorPresets[favIndex].SetColor(color);
        if (!favoriteColorList.Contains(color))
        {
            prefs.globals.favoriteColors.Add(color);
            prefs.globals.Save();
            UpdateBottomPanel();
        }
    }

    /// <summary>
    /// Pointer entry point: moves the highlight index to the slot, then applies its color.
    /// </summary>
    public void ApplyFavoriteColor(int index)
    {
        navFavColorsIndex.value = index;
        ApplySelectFavoriteColor();
    }

    /// <summary>
    /// Paints the paint set with the slot's main color through ChangeColor, which updates the cart
    /// and cost, then loads the resulting color back into the sliders.
    /// </summary>
    private void ApplySelectFavoriteColor()
    {
        if (navFavColorsIndex.value < 0 || navFavColorsIndex.value >= m_colorPresets.Length)
        {
            return;
        }

        var favCol = m_colorPresets[navFavColorsIndex.value].color.colorMain;
        ChangeColor(favCol);
        ResetColorSliders();
    }

    /// <summary>
    /// Asks whether to restore defaults for the paint set. The question appears only when the
    /// selected part is Chassis or differs from its default. On OK every part in the set gets its
    /// default color and material, and parts with a default material id leave the cart. When
    /// anything changed it re-renders, syncs sliders and materials, and recalculates cost.
    /// </summary>
    private void ResetSelectPartColor()
    {
        if (m_previewSettings == null
            || m_playerCar == null)
        {
            return;
        }
        
        UIPaintCategory category = GetCurrentCategory();
        if (category == null)
        {
            return;
        }

        UIBodyPartPaintItem partItem = category.GetSelectedPart();
        if (partItem == null)
        {
            return;
        }

        // Chassis always asks: in single-select, a highlighted Chassis makes GetAddedToPaintParts
        // return every part of the category.
        if (partItem.partType != PartType.Chassis && !IsPartChanged(partItem))
        {
            return;
        }

        UIMessageBox.ShowQuestion(
            LocalizationKeys.dyno_ask_reset_single_to_default.Localized(), null,
            LocalizationKeys.Cancel.Localized(),
            () =>
            {
                // The paint set is read when OK is pressed, not when the question opened.
                List<UIBodyPartPaintItem> partsToReset = GetCurrentCategory().GetAddedToPaintParts();
                CarVisualManager.CustomizationFlags flags = CarVisualManager.CustomizationFlags.None;
                foreach(UIBodyPartPaintItem part in partsToReset)
                {
                    CarVisualManager.CustomizationFlags flag = PartTypeToFlag(part.partType);
                    var paint = m_previewSettings.GetPaint(flag);
                    
                    var defaultPaint = m_previewSettings.GetDefaultPaint(m_playerCar, flag);
                    if (paint.color != defaultPaint.color || paint.id != defaultPaint.id)
                    {
                        if (defaultPaint.id != null)
                        {
                            part.SetPartMaterial((int) defaultPaint.id);
                            RemovePartFromCart(part.partType);
                        }

                        flags |= flag;
                    }

                    // Every part in the set is written back to its default, including those
                    // already at it.
                    paint.color = defaultPaint.color;
                    paint.id = defaultPaint.id;
                }

                if (flags != CarVisualManager.CustomizationFlags.None)
                {
                    ApplyPreviewSettings(flags);
                    ResetColorSliders();
                    SetMaterialToMultiselect();
                    UpdateMaterialSelector();
                    CalculatePaintCost();
                }
            },
            LocalizationKeys.Ok.Localized());
    }

    #endregion


    /// <summary>
    /// Moves the camera to the part's preset. In Suspension, arm, spring and strut turn the wheels
    /// fully (steer 1); other parts center them. In Body, Ramp hides the hood; the next part with
    /// the hood shown restores it, and in both cases the camera move waits for the car visuals to
    /// load. Tire stickers pick front or rear rims by the front tire logo. The wheel is hidden for
    /// the Suspension and BrakeCaliper presets.
    /// </summary>
    public void FocusCameraOnPart(PartType partType)
    {
        UIPaintCategory category = GetCurrentCategory();
        if(category == null)
        {
            return;
        }

        if(category.paintState is SuspensionPaintState)
        {
            var partMatch = (partType == PartType.Arm || partType == PartType.Spring || partType == PartType.Strut);
            m_targetSteer = partMatch ? 1f : 0f;
        }

        BodyPaintState bodyState = category.paintState as BodyPaintState;
        if (bodyState != null)
        {
            bool hoodVisible = (partType != PartType.Ramp);
            bodyState.SetHoodVisible(hoodVisible);

            if (!hoodVisible)
            {
                m_isHoodDetached = true;
                TimeController.StartNow(DelayedApplyCameraPresetByPart(partType));
                return;
            }
            else if (m_isHoodDetached)
            {
                TimeController.StartNow(DelayedApplyCameraPresetByPart(partType));
                m_isHoodDetached = false;
                return;
            }
        }

        var preset = 
            partType == PartType.TireSticker1 || partType == PartType.TireSticker2
            ? GetCameraPresetForTireSticker() 
            : GetCameraPresetByType(partType);
        // Nothing happens when the camera is already on the preset, and then wheel visibility is
        // left as it is.
        if (Singleton<CustomCameraPresets>.instance.currentPreset.stateType != preset)
        {
            Singleton<CustomCameraPresets>.instance.CameraTo(preset);
            SetWheelVisible(preset != CustomizationCameraPreset.Suspension 
                && preset != CustomizationCameraPreset.BrakeCaliper);
        }
    }

    /// <summary>
    /// Ends without moving when there is no current car; otherwise it waits for IsVisualLoaded,
    /// then moves to the part's preset.
    /// </summary>
    private IEnumerator DelayedApplyCameraPresetByPart(PartType partType)
    {
        RaceCar car = m_car3dView.currentCar;
        if (car == null)
        {
            yield break;
        }

        yield return new WaitUntil(() => car.IsVisualLoaded);
        CustomizationCameraPreset stateType = GetCameraPresetByType(partType);
        Singleton<CustomCameraPresets>.instance.CameraTo(stateType);
    }

    /// <summary>
    /// Several parts share a preset; types not listed fall to Chassis.
    /// </summary>
    private CustomizationCameraPreset GetCameraPresetByType(PartType partType)
    {
        switch (partType)
        {
            case PartType.Arm:
            case PartType.Spring:
            case PartType.Strut:
                return CustomizationCameraPreset.Suspension;
            case PartType.Ramp:
                return CustomizationCameraPreset.Bonnet;
            case PartType.RollCage:
                return CustomizationCameraPreset.Cage;
            case PartType.FrontBumper:
                return CustomizationCameraPreset.BumperFront;
            case PartType.RearBumper:
                return CustomizationCameraPreset.BumperRear;
            case PartType.Skirts:
                return CustomizationCameraPreset.Skirts;
            case PartType.Doors:
                return CustomizationCameraPreset.Doors;
            case PartType.Roof:
                return CustomizationCameraPreset.Roof;
            case PartType.SideMirrors:
                return CustomizationCameraPreset.Mirrors;
            case PartType.Hood:
                return CustomizationCameraPreset.Bonnet;
            case PartType.Trunk:
                return CustomizationCameraPreset.Trunk;
            case PartType.Spoiler:
                return CustomizationCameraPreset.Spoiler;
            case PartType.FrontLights:
                return CustomizationCameraPreset.LightsFront;
            case PartType.RearLights:
                return CustomizationCameraPreset.LightsRear;
            case PartType.SteeringWheelSpokes:
            case PartType.SteeringWheelCover:
                return CustomizationCameraPreset.SteeringWheel;
            case PartType.Shifter:
                return CustomizationCameraPreset.Shifter;
            case PartType.Handbrake:
                return CustomizationCameraPreset.Handbrake;
            case PartType.RightSeatBase:
            case PartType.RightSeatCushion:
                return CustomizationCameraPreset.SeatRight;
            case PartType.LeftSeatBase:
            case PartType.LeftSeatCushion:
                return CustomizationCameraPreset.SeatLeft;
            case PartType.Calliper:
                return CustomizationCameraPreset.BrakeCaliper;
            case PartType.FrontLightsGlass:
                return CustomizationCameraPreset.LightsFront;
            case PartType.RearLightsGlass:
                return CustomizationCameraPreset.LightsRear;
            case PartType.Smoke:
                return CustomizationCameraPreset.Smoke;
            case PartType.RearRims:
            case PartType.RearSpokes:
                return CustomizationCameraPreset.RearRims;
            case PartType.FrontRims:
            case PartType.FrontSpokes:
            case PartType.TireSticker1:
            case PartType.TireSticker2:
                return CustomizationCameraPreset.FrontRims;
            case PartType.Chassis:
            case PartType.Fenders:
            case PartType.Windows:
                return CustomizationCameraPreset.Chassis;
            default:
                return CustomizationCameraPreset.Chassis;
        }
    }

    /// <summary>
    /// A front tire with no logo means only the rear can carry the sticker view, so the rear rims
    /// are shown; otherwise the front rims.
    /// </summary>
    private CustomizationCameraPreset GetCameraPresetForTireSticker()
    {
        if (m_previewSettings.frontTire.logo == CarVisualManager.TireLogos.None)
        {
            return CustomizationCameraPreset.RearRims;
        }
        return CustomizationCameraPreset.FrontRims;
    }

    /// <summary>
    /// Makes every Body item unpaintable except Chassis, Ramp and Fenders; the skeleton scan
    /// afterwards enables the parts the model actually has.
    /// </summary>
    private void DisableBodyAllParts()
    {
        foreach (UIBodyPartPaintItem partItem in m_states[(int) StateType.Body].parts)
        {
            if (partItem == null)
            {
                continue;
            }
            bool canPaint = partItem.partType == PartType.Chassis ||
                            partItem.partType == PartType.Ramp ||
                            partItem.partType == PartType.Fenders;
            partItem.ableToPaint.value = canPaint;
        }
    }

    /// <summary>
    /// Works out from the loaded model's hierarchy which part items can be painted. Under
    /// Model/Skeleton (or its single "root" child), each "&lt;part&gt;_root" enables its Body item
    /// when AbleToPaint finds body meshes, and each light root enables its glass item when a
    /// "glass_lights" node exists. The first "interior*" node does the same for interior items and
    /// decides whether the Interior button is paintable. Cars with ids 43 and 44 keep only Chassis
    /// plus light glass. Tire sticker items follow whether either tire has a logo.
    /// </summary>
    private void DisplayOnlyAvailableParts()
    {
        var raceCar = m_car3dView.GetRaceCar();
        if (raceCar == null)
        {
            return;
        }
        bool isDemioOrCelica = raceCar.carId == 43 || raceCar.carId == 44;

        Transform partTransform = raceCar.gameObject.transform.Find("Model");
        if (partTransform != null)
        {
            Transform skeletonTransform = partTransform.Find("Skeleton");
            if (skeletonTransform != null)
            {
                DisableBodyAllParts();
                // When Skeleton has a single child named "root" (any case), the scan goes down one
                // level to it.
                if (skeletonTransform.transform.childCount == 1)
                {
                    if (skeletonTransform.GetChild(0).name.ToLower() == "root")
                    {
                        skeletonTransform = skeletonTransform.GetChild(0);
                    }
                }
            }

            if (!isDemioOrCelica)
            {
                if (skeletonTransform != null)
                {
                    DisableBodyAllParts();
                    // all parts
                    foreach (Transform carPart in skeletonTransform)
                    {
                        // A root with no children can never be painted.
                        bool ableToPaint =
                            carPart.childCount > 0 &&
                            AbleToPaint(StateType.Body, raceCar.name, carPart);
                        var rootName = carPart.name.ToLower();

                        switch (rootName)
                        {
                            // chassis_root enables Fenders and Ramp whatever meshes it holds.
                            case "chassis_root":
                                EnablePart(StateType.Body, PartType.Fenders, true);
                                EnablePart(StateType.Body, PartType.Ramp, true);
                                break;
                            case "bonnet_root":
                                EnablePart(StateType.Body, PartType.Hood, ableToPaint);
                                break;
                            case "bumperfront_root":
                                EnablePart(StateType.Body, PartType.FrontBumper, ableToPaint);
                                break;
                            case "bumperrear_root":
                                EnablePart(StateType.Body, PartType.RearBumper, ableToPaint);
                                break;
                            case "doors_root":
                                EnablePart(StateType.Body, PartType.Doors, ableToPaint);
                                break;
                            case "cage_root":
                                EnablePart(StateType.Body, PartType.RollCage, ableToPaint);
                                break;
                            case "lightsfront_root":
                                EnablePart(StateType.Body, PartType.FrontLights, ableToPaint);
                                EnablePart(StateType.Glass, PartType.FrontLightsGlass, AbleToPaintLights(carPart));
                                break;
                            case "lightsrear_root":
                                EnablePart(StateType.Body, PartType.RearLights, ableToPaint);
                                EnablePart(StateType.Glass, PartType.RearLightsGlass, AbleToPaintLights(carPart));
                                break;
                            case "mirrors_root":
                                EnablePart(StateType.Body, PartType.SideMirrors, ableToPaint);
                                break;
                            case "skirts_root":
                                EnablePart(StateType.Body, PartType.Skirts, ableToPaint);
                                break;
                            case "spoiler_root":
                                EnablePart(StateType.Body, PartType.Spoiler, ableToPaint);
                                break;
                            case "trunk_root":
                                EnablePart(StateType.Body, PartType.Trunk, ableToPaint);
                                break;
                            case "roof_root":
                                EnablePart(StateType.Body, PartType.Roof, ableToPaint);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            else
            {
                // For these two car ids only Chassis stays paintable; both light glass items start
                // off and only matching light roots turn them back on.
                foreach (UIBodyPartPaintItem partItem in m_states[(int) StateType.Body].parts)
                {
                    if (partItem == null)
                    {
                        continue;
                    }
                    partItem.ableToPaint.value = partItem.partType == PartType.Chassis;
                }

                EnablePart(StateType.Glass, PartType.FrontLightsGlass, false);
                EnablePart(StateType.Glass, PartType.RearLightsGlass, false);
                foreach (Transform carPart in skeletonTransform)
                {
                    var rootName = carPart.name.ToLower();
                    switch (rootName)
                    {
                        case "lightsfront_root":
                            EnablePart(StateType.Glass, PartType.FrontLightsGlass, AbleToPaintLights(carPart));
                            break;
                        case "lightsrear_root":
                            EnablePart(StateType.Glass, PartType.RearLightsGlass, AbleToPaintLights(carPart));
                            break;
                        default:
                            break;
                    }
                }
            }

            // interior
            bool canChangeInterior = false;
            if (!isDemioOrCelica)
            {
                foreach (Transform partRoot in partTransform)
                {
                    // Only the first child whose name starts with "interior" (any case) is
                    // scanned; the break below stops at it.
                    if (partRoot.name.StartsWith("interior", StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (Transform carInteriorPart in partRoot)
                        {
                            bool ableToPaint = AbleToPaint(StateType.Interior, raceCar.name, carInteriorPart);
                            if (ableToPaint)
                            {
                                canChangeInterior = true;
                            }

                            // Interior root names are compared case-sensitively, unlike body
                            // roots, which are lowercased first.
                            switch (carInteriorPart.name)
                            {
                                case "steeringWheel_root":
                                    EnablePart(StateType.Interior, PartType.SteeringWheelCover, ableToPaint);
                                    EnablePart(StateType.Interior, PartType.SteeringWheelSpokes, ableToPaint);
                                    break;
                                case "seatleft_root":
                                    EnablePart(StateType.Interior, PartType.LeftSeatBase, ableToPaint);
                                    EnablePart(StateType.Interior, PartType.LeftSeatCushion, ableToPaint);
                                    break;
                                case "seatright_root":
                                    EnablePart(StateType.Interior, PartType.RightSeatBase, ableToPaint);
                                    EnablePart(StateType.Interior, PartType.RightSeatCushion, ableToPaint);
                                    break;
                                case "shifter_root":
                                    EnablePart(StateType.Interior, PartType.Shifter, ableToPaint);
                                    break;
                                case "handbrake_root":
                                    EnablePart(StateType.Interior, PartType.Handbrake, ableToPaint);
                                    break;
                                default:
                                    break;
                            }
                        }

                        break;
                    }
                }
            }
            // The Interior button can be painted only when at least one interior root passed
            // AbleToPaint; it stays false for the two excluded ids and for models without an
            // interior node.
            foreach (UIPaintCategory category in m_categories)
            {
                if (category.stateType == StateType.Interior)
                {
                    category.ableToPaint.value = canChangeInterior;
                    break;
                }
            }
        }

        // suspension            

        bool tireChanged = m_previewSettings.frontTire.logo != CarVisualManager.TireLogos.None ||
                           m_previewSettings.rearTire.logo != CarVisualManager.TireLogos.None;
        // Tire sticker items are offered only while the front or rear tire shows a logo in the
        // preview.
        EnablePart(StateType.Suspension, PartType.TireSticker1, tireChanged);
        EnablePart(StateType.Suspension, PartType.TireSticker2, tireChanged);
    }

    /// <summary>
    /// Sets ableToPaint on the first item of that type in the state, and does nothing when the
    /// state has no such item.
    /// </summary>
    private void EnablePart(StateType stateType, PartType partType, bool partEnabled)
    {
        foreach (UIBodyPartPaintItem partItem in m_states[(int) stateType].parts)
        {
            if (partItem == null)
            {
                continue;
            }

            if (partItem.partType == partType)
            {
                if (partItem == null)
                {
                    continue;
                }
                partItem.ableToPaint.value = partEnabled;
                return;
            }
        }
    }

    /// <summary>
    /// True when either name is empty, or when the car has an m_carPartsToSkip entry listing this
    /// prefab, compared without "(Clone)" and ignoring case. A car with no entry returns false.
    /// </summary>
    private bool IsCarPartNeedSkipPaint(string carName, string prefabName)
    {
        if (string.IsNullOrEmpty(carName) || string.IsNullOrEmpty(prefabName))
        {
            return true;
        }

        prefabName = prefabName.Replace("(Clone)", string.Empty);

        var skipPart = m_carPartsToSkip.Find(item => !string.IsNullOrEmpty(item.skipCarName) 
                                                     && item.skipCarName.Equals(carName, StringComparison.OrdinalIgnoreCase));
        if (string.IsNullOrEmpty(skipPart.skipCarName))
        {
            return false;
        }

        return Array.Exists(skipPart.skipPrefabNames, 
            prName => !string.IsNullOrEmpty(prName) && prName.Equals(prefabName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Examines the root's first child (the part prefab) and that prefab's children. Body: true
    /// when any child is named "body" or "body_nolivery". Interior: false for prefab names starting
    /// with any listed prefix; otherwise true when the prefab has children and its name does not
    /// start with modelName. Every other state, a prefab listed for skipping and an empty root all
    /// return false.
    /// </summary>
    private bool AbleToPaint(StateType stateType, string modelName, Transform partRoot)
    {
        if (partRoot == null || partRoot.childCount <= 0)
        {
            return false;
        }

        var partNode = partRoot.GetChild(0);
        if (partNode == null)
        {
            return false;
        }

        if (IsCarPartNeedSkipPaint(modelName, partNode.name))
        {
            return false;
        }

        var prefabName = partNode.name.ToLower();
        foreach (Transform partType in partNode)
        {                
            if (stateType == StateType.Body)
            {
                if (partType.name == "body" || partType.name == "body_nolivery")
                {
                    return true;
                }
            }
            if (stateType == StateType.Interior)
            {
                // hack: dont paint specific cars interior until geometry will be fixed
                if (prefabName.StartsWith("mx5", StringComparison.OrdinalIgnoreCase)
                    || prefabName.StartsWith("m3e30", StringComparison.OrdinalIgnoreCase)
                    || prefabName.StartsWith("ae86", StringComparison.OrdinalIgnoreCase)
                    || prefabName.StartsWith("bmw", StringComparison.OrdinalIgnoreCase)
                    || prefabName.StartsWith("altezza", StringComparison.OrdinalIgnoreCase) 
                    || prefabName.StartsWith("laurel", StringComparison.OrdinalIgnoreCase) 
                    || prefabName.StartsWith("vfcommodore", StringComparison.OrdinalIgnoreCase)
                    || prefabName.StartsWith("vipersrt", StringComparison.OrdinalIgnoreCase)    
                    || prefabName.StartsWith("nissan", StringComparison.OrdinalIgnoreCase)    
                    || prefabName.StartsWith("toyota", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                // Prefabs whose name starts with the car's own model name are not offered for
                // interior painting.
                if (!prefabName.StartsWith(modelName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// True when the root's first child has a direct child GameObject named exactly "glass_lights".
    /// </summary>
    private bool AbleToPaintLights(Transform partRoot)
    {
        if (partRoot == null || partRoot.childCount <= 0)
        {
            return false;
        }

        var partNode = partRoot.GetChild(0);
        foreach (Transform partType in partNode)
        {
            if (partType.gameObject.name == "glass_lights")
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Compares the two lists pair by pair with IsColorHexMatch; different counts count as
    /// different, and material ids are not compared.
    /// </summary>
    private bool IsColorsDiffer(List<CarVisualManager.CarPaintHolder> colorsLeft,
        List<CarVisualManager.CarPaintHolder> colorRight)
    {
        if (colorsLeft.Count != colorRight.Count)
        {
            return true;
        }

        for (int i = 0; i < colorsLeft.Count; ++i)
        {
            var left = colorsLeft[i].color;
            var right = colorRight[i].color;
            if (!ColorExtensions.IsColorHexMatch(left, right))
            {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Ends a category edit. At zero cost with changed colors, it asks: Yes saves the preview, No
    /// restores the saved settings, Cancel only re-enables the sliders and stays without calling
    /// onDone. At zero cost with no change it goes straight on. When the cost exceeds the coins, it
    /// shows a hint and reverts. Otherwise it asks to buy: Buy runs the coin transaction and saves
    /// on success, No reverts, Cancel stays. m_dialogActive blocks slider repainting while a dialog
    /// is up.
    /// </summary>
    private void BuyPaints(Action onDone)
    {
        if (cost <= 0)
        {
            if (IsColorsDiffer(m_currentSettings.colors, m_previewSettings.colors))
            {
                m_dialogActive = true;
                UIMessageBox.ShowComplexDialog(
                    LocalizationKeys.car_profile_window_save_changes_text.Localized(),
                    EnableColorSliders,
                    LocalizationKeys.Cancel.Localized(),
                    () =>
                    {
                        EnableColorSliders();
                        ApplyVisuals(m_previewSettings);
                        onDone.SafeCall();
                    },
                    LocalizationKeys.Yes.Localized(),
                    () =>
                    {
                        EnableColorSliders();
                        ApplyVisuals(m_currentSettings, true);
                        onDone.SafeCall();
                    },
                    LocalizationKeys.No.Localized());
            }
            else
            {
                EnableColorSliders();
                onDone.SafeCall();
            }
        }
        else
        {
            if (cost > prefs.money.coins)
            {
                UIMessageBox.ShowHint(LocalizationKeys.not_enough_money.Localized(), "", null, owner);
                BuyPaintsAction(false, onDone);
            }
            else
            {
                m_dialogActive = true;
                var buttons = new List<DialogButtonData>()
                {
                    new DialogButtonData()
                    {
                        action = () =>
                        {
                            EnableColorSliders();
                            TransactionManager transactionManager = DependencyInjector.Resolve<TransactionManager>();
                            if (transactionManager.TryToPerformUnlockTransaction(
                                TransactionManager.UnlockType.CarColor, 0, cost, ECurrencyType.Coins))
                            {
                                // onDone runs only when the transaction succeeds; on failure the
                                // sliders are re-enabled and the player stays in the category.
                                BuyPaintsAction(true, onDone);
                            }
                        },
                        text = LocalizationKeys.ShopBuy.Localized()
                    },
                    new DialogButtonData()
                    {
                        action = () =>
                        {
                            EnableColorSliders();
                            BuyPaintsAction(false, onDone);
                        },
                        text = LocalizationKeys.No.Localized()
                    },
                    new DialogButtonData()
                    {
                        action = EnableColorSliders,
                        text = LocalizationKeys.Cancel.Localized()
                    }
                };

                // Cancel's action, taken from the last button, is also passed to ShowDialog as its
                // own argument.
                UIMessageBox.ShowDialog(
                    LocalizationKeys.message_buy.LocalizedFormat(formattedCost.value),
                    buttons.Last()?.action,
                    buttons.ToArray());
            }
        }
    }

    /// <summary>
    /// Every dialog exit path comes here: it clears m_dialogActive and loads the selected part's
    /// color back into the sliders.
    /// </summary>
    private void EnableColorSliders()
    {
        m_dialogActive = false;
        ResetColorSliders();
    }

    /// <summary>
    /// Buying plays a sound and saves the preview without reloading, so m_currentSettings keeps the
    /// older values until the next ActivateCategory reloads both. Declining saves and reloads the
    /// previous settings, which also puts the old colors back on the model. Both paths empty the
    /// cart before onDone.
    /// </summary>
    private void BuyPaintsAction(bool buy, Action onDone)
    {
        if (buy)
        {
            SoundController.Play2DUISound(SoundSample.ColorCustomize, 0.1f, 1f);
            ApplyVisuals(m_previewSettings, false);
        }
        else
        {
            ApplyVisuals(m_currentSettings);
        }

        ClearCart();
        onDone.SafeCall();
    }

    /// <summary>
    /// Only a part's first change is recorded; later changes keep the existing entry.
    /// </summary>
    private void AddPartToCart(CarVisualManager.CarPaintHolder newPaint, PartType partType)
    {
        if (!m_cart.ContainsKey(partType))
        {
            m_cart.Add(partType, newPaint);
        }
    }

    private void RemovePartFromCart(PartType partType)
    {
        if (m_cart.ContainsKey(partType))
        {
            m_cart.Remove(partType);
        }
    }

    /// <summary>
    /// True when the paint differs from the saved settings in material id or in hex color.
    /// </summary>
    private bool ColorChanged(CarVisualManager.CarPaintHolder newPaint, PartType partType)
    {
        CarVisualManager.CustomizationFlags flag = PartTypeToFlag(partType);
        var oldPaint = m_currentSettings.GetPaint(flag);
        if (newPaint.id != oldPaint.id || !ColorExtensions.IsColorHexMatch(newPaint.color, oldPaint.color))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True when the paint equals the car's default from the race car's metaInfo in material id and
    /// hex color.
    /// </summary>
    private bool IsDefaultColor(CarVisualManager.CarPaintHolder newPaint, PartType partType)
    {
        CarVisualManager.CustomizationFlags flag = PartTypeToFlag(partType);
        var oldPaint = m_currentSettings.GetDefaultPaint(m_raceCar.metaInfo, flag);

        if (newPaint.id == oldPaint.id && ColorExtensions.IsColorHexMatch(newPaint.color, oldPaint.color))
        {
            return true;
        }

        return false;
    }

    private void ClearCart()
    {
        m_cart.Clear();
        CalculatePaintCost();
    }

    /// <summary>
    /// Sums PartPaintCost over cart entries that are neither back at the default nor equal to the
    /// saved paint, so painting a part back to either of those makes it free. For example two
    /// changed doors-type panels at coinsFactor 2 cost 8000/15 = 533 each, 1066 in total. Each +=
    /// goes through the cost setter.
    /// </summary>
    private void CalculatePaintCost()
    {
        cost = 0;
        foreach (var item in m_cart)
        {
            if (!IsDefaultColor(item.Value, item.Key))
            {
                if (ColorChanged(item.Value, item.Key))
                {
                    cost += PartPaintCost(item.Key);
                }
            }
        }
    }

    /// <summary>
    /// Picks a ladder and a modifier by part type, then truncates. Chassis at coinsFactor 3 costs
    /// Body[2] = 15000; Shifter at coinsFactor 1 costs 3000/8 = 375; front lights glass at
    /// coinsFactor 4 costs 35000 × 0.5 = 17500. Types not listed use the Body ladder at full rate.
    /// </summary>
    private int PartPaintCost(PartType partType)
    {
        float costModifier = 1f;
        StateType category = StateType.Body;
        switch (partType)
        {
            
            case PartType.Chassis:
                category = StateType.Body;
                break;
            case PartType.Ramp:
            case PartType.RollCage:
            case PartType.FrontBumper:
            case PartType.RearBumper:
            case PartType.Skirts:
            case PartType.Doors:
            case PartType.Roof:
            case PartType.SideMirrors:
            case PartType.Hood:
            case PartType.Trunk:
            case PartType.Spoiler:
            case PartType.Fenders:
            case PartType.FrontLights:
            case PartType.RearLights:
                category = StateType.Body;
                costModifier = 1.0f / 15f;
                break;
            case PartType.SteeringWheelSpokes:
            case PartType.SteeringWheelCover:
            case PartType.Shifter:
            case PartType.Handbrake:
            case PartType.RightSeatBase:
            case PartType.RightSeatCushion:
            case PartType.LeftSeatBase:
            case PartType.LeftSeatCushion:
                category = StateType.Body;
                costModifier = 1.0f / 8f;
                break;
            case PartType.FrontRims:
            case PartType.FrontSpokes:
            case PartType.RearRims:
            case PartType.RearSpokes:
                category = StateType.Suspension;
                break;
            case PartType.TireSticker1:
            case PartType.TireSticker2:
            case PartType.Arm:
            case PartType.Spring:
            case PartType.Strut:
            case PartType.Calliper:
                category = StateType.Suspension;
                costModifier = 1.0f / 6f;
                break;
            case PartType.FrontLightsGlass:
            case PartType.RearLightsGlass:
                category = StateType.Glass;
                costModifier = 0.5f;
                break;
            case PartType.Windows:
                category = StateType.Glass;
                break;
            case PartType.Smoke:
                category = StateType.Smoke;
                break;
        }

        var costs = m_costs[category];
        // coinsFactor 1 or below uses entry 0.
        int coinsFactor = (int) m_playerCar.coinsFactor - 1;
        if (coinsFactor < 0)
        {
            coinsFactor = 0;
        }

        return (int) (costs[coinsFactor] * costModifier);
    }

    /// <summary>
    /// Clears m_multiEmptyPaint, then sets it again only in multiselect when the paint set holds
    /// just the selected part. Called when leaving the parts row.
    /// </summary>
    private void EnsurePartAddedToPaint()
    {
        m_multiEmptyPaint = false;
        if (!MultiselectMode)
        {
            return;
        }

        var cat = GetCurrentCategory();
        if (cat == null)
        {
            return;
        }

        var selectedPart = cat.GetSelectedPart();
        if (selectedPart == null)
        {
            return;
        }

        var parts = cat.GetAddedToPaintParts();
        if (parts.Count == 1 && parts[0].partType == selectedPart.partType)
        {
            selectedPart.addedToPaint.value = true;
            m_multiEmptyPaint = true;
        }
    }

    /// <summary>
    /// Removes the selected part from the paint set when EnsurePartAddedToPaint set
    /// m_multiEmptyPaint; called when entering the parts row.
    /// </summary>
    private void UnselectPartIfNeeded()
    {
        if (!m_multiEmptyPaint)
        {
            return;
        }

        var cat = GetCurrentCategory();
        if (cat == null)
        {
            return;
        }

        var selectedPart = cat.GetSelectedPart();
        if (selectedPart == null)
        {
            return;
        }

        selectedPart.addedToPaint.value = false;
    }

    /// <summary>
    /// Runs the BuyPaints flow and, only when it completes, returns to the list: mode -1, state
    /// deactivated, camera on Chassis, wheel shown. Cancel leaves the player in the category.
    /// </summary>
    private void GoToCategorySelect()
    {
        BuyPaints(() =>
        {
            modeIndex.value = -1;
            m_currentState?.Deactivate();
            ResetCameraOnExitCategory();
            SetWheelVisible(true);
        });
    }

    /// <summary>
    /// Moves the camera only when it is not already on the Chassis preset.
    /// </summary>
    private void ResetCameraOnExitCategory()
    {
        var presetManager = Singleton<CustomCameraPresets>.instance;
        var presetType = CustomizationCameraPreset.Chassis;
        if (presetManager.currentPreset.stateType != presetType)
        {
            presetManager.CameraTo(presetType);
        }
    }

    private void SetWheelVisible(bool visible)
    {
        if (m_frontLeftWheel != null)
        {
            m_frontLeftWheel.SetActive(visible);
        }
    }

    /// <summary>
    /// Flips multiselect and clears every paint-set flag. When leaving multiselect the selected
    /// part is flagged again, so single-select painting still has a target.
    /// </summary>
    private void ToggleMultiselect()
    {
        MultiselectMode = !MultiselectMode;

        var cat = GetCurrentCategory();
        if (cat != null)
        {
            cat.ResetMultiselect();
            if (!MultiselectMode)
            {
                var partItem = cat.GetSelectedPart();
                if (partItem != null)
                {
                    partItem.addedToPaint.value = true;
                }
            }
        }

        UpdateBottomPanel();
    }

    #region Events

    /// <summary>
    /// Found among the children in Awake; OnModeChanged acts only when it exists.
    /// </summary>
    private MissController m_missController;
    private Coroutine m_catSelectCoroutine;

    /// <summary>
    /// Acts only in the list. An unlocked category is entered, the hints are refreshed and
    /// analytics are sent; a locked one shows its lock level for 10 seconds.
    /// </summary>
    private void NavigationSubmit()
    {
        if (modeIndex.value == (int) StateType.Category)
        {
            var cat = GetCurrentCategory();
            if (cat != null)
            {
                //check for locking
                if (!cat.isLocked)
                {
                    var state = cat.stateType;
                    ActivateCategory(state);
                    UpdateBottomPanel();
                    SendAnalytics(state);
                }
                else
                {
                    GUICommonGodVoice.ShowText(
                        LocalizationKeys.locked_level_message_track.LocalizedFormat(cat.locklevel.value), 10f);
                }
            }
        }
    }

    /// <summary>
    /// Inside a category, leaves through the purchase flow. In the list, shows the wheel, hides
    /// this screen and pushes the design menu.
    /// </summary>
    private void NavigationCancel()
    {
        if (modeIndex.value > (int) StateType.Category)
        {
            GoToCategorySelect();
        }
        else
        {
            SetWheelVisible(true);
            Hide();
            owner.Push<UIDesignMenuContext>();
        }
    }

    /// <summary>
    /// Multiselect only: toggles the selected part in the paint set, and toggling Chassis toggles
    /// every part.
    /// </summary>
    private void NavigationTogglePart()
    {
        if (!MultiselectMode)
        {
            return;
        }

        var cat = GetCurrentCategory();
        if (cat != null)
        {
            cat.TogglePart(cat.selectedPartIndex);
        }
    }

    private void NavigationMultiselectToggle()
    {
        ToggleMultiselect();

        string phrase = MultiselectMode
            ? LocalizationKeys.part_multiselect_on.Localized()
            : LocalizationKeys.part_multiselect_off.Localized();

        GUICommonGodVoice.ShowText(phrase, 5f);
    }

    /// <summary>
    /// After the list index has moved, accepts the button when it is paintable; otherwise it keeps
    /// stepping in the same direction up to MAX_CATEGORY_NAV_ITERATIONS times. At either end the
    /// index is clamped, so the steps repeat on the same button until the limit and the highlight
    /// stays where it was.
    /// </summary>
    private void NavigateToCategory(bool rightDirection)
    {
        if (modeIndex.value != (int) StateType.Category)
        {
            return;
        }

        UIPaintCategory category = GetCurrentCategory();
        if (category != null && category.ableToPaint.value)
        {
            SelectCategory(category.stateType);
            m_categoryNavIteration = 0;
        }
        else if (++m_categoryNavIteration < MAX_CATEGORY_NAV_ITERATIONS)
        {
            if (rightDirection)
            {
                NavigationRight();
            }
            else
            {
                NavigationLeft();
            }
        }
    }

    /// <summary>
    /// Rejects a call within 0.1 s of the last accepted one; a rejected call leaves m_time
    /// unchanged.
    /// </summary>
    private bool ShouldBeDelayed()
    {
        if (Time.unscaledTime - m_time < PRESS_DELAY_PERIOD)
        {
            return true;
        }                
        m_time = Time.unscaledTime;
        return false;
    }

    /// <summary>
    /// One repeat gate per direction; each accepted horizontal step resets the opposite gate, so
    /// reversing direction passes at once.
    /// </summary>
    private readonly HotkeyDelay m_upDelay = new HotkeyDelay(ActionType.NavUp);
    private readonly HotkeyDelay m_downDelay = new HotkeyDelay(ActionType.NavDown);
    private readonly HotkeyDelay m_rightDelay = new HotkeyDelay(ActionType.NavRight);
    private readonly HotkeyDelay m_leftDelay = new HotkeyDelay(ActionType.NavLeft);

    /// <summary>
    /// In the list, moves the button index right, clamped at the last state, and lets
    /// NavigateToCategory skip unpaintable buttons. Inside a category, both the 0.1 s gate and the
    /// held-key repeat must pass. In the parts row it steps the part, syncs sliders, scrolls,
    /// updates the material label and re-marks the paint set. In the favorites row it moves the
    /// slot, clamped at the last. In the colors row the selected slider reacts to the key through
    /// its own listener.
    /// </summary>
    [GameHotkey(ActionType.NavRight)]
    public void NavigationRight()
    {
        if (modeIndex.value == (int) StateType.Category)
        {
            if (++navCategoryIndex.value > m_states.Length - 1)
            {
                navCategoryIndex.value = m_states.Length - 1;
            }
            NavigateToCategory(true);
        }
        else if (!ShouldBeDelayed())
        {
            if (m_navMode == CategoryNavMode.Parts && !m_rightDelay.Delay())
            {
                m_leftDelay.Reset();
                var cat = GetCurrentCategory();
                if (cat != null)
                {
                    cat.NavigateThroughParts(true);
                    ResetColorSliders();
                }

                EnsurePartItemVisibility();
                UpdateMaterialSelector();
                MarkSelectedPart();
            }
            else if (m_navMode == CategoryNavMode.FavoriteColors && !m_rightDelay.Delay())
            {
                m_leftDelay.Reset();
                ++navFavColorsIndex.value;
                if (navFavColorsIndex.value > m_colorPresets.Length - 1)
                {
                    navFavColorsIndex.value = m_colorPresets.Length - 1;
                }

                SelectFavoriteColor(navFavColorsIndex.value);
            }
        }
    }

    /// <summary>
    /// Mirror of NavigationRight, with the indexes clamped at 0.
    /// </summary>
    [GameHotkey(ActionType.NavLeft)]
    public void NavigationLeft()
    {
        if (modeIndex.value == (int) StateType.Category)
        {
            if (--navCategoryIndex.value < 0)
            {
                navCategoryIndex.value = 0;
            }
            NavigateToCategory(false);
        }
        else if (!ShouldBeDelayed())
        {
            if (m_navMode == CategoryNavMode.Parts && !m_leftDelay.Delay())
            {
                m_rightDelay.Reset();
                var cat = GetCurrentCategory();
                if (cat != null)
                {
                    cat.NavigateThroughParts(false);
                    ResetColorSliders();
                }
                EnsurePartItemVisibility();
                UpdateMaterialSelector();
                MarkSelectedPart();
            }
            else if (m_navMode == CategoryNavMode.FavoriteColors && !m_leftDelay.Delay())
            {
                m_rightDelay.Reset();
                --navFavColorsIndex.value;
                if (navFavColorsIndex.value < 0)
                {
                    navFavColorsIndex.value = 0;
                }

                SelectFavoriteColor(navFavColorsIndex.value);
            }
        }
    }

    /// <summary>
    /// Ignored while Down is held, in the list, or when the repeat gate blocks. In the colors row
    /// it moves to the previous slider; passing the first one moves to the parts row, except in
    /// Smoke, which stays. Other rows step the mode down by one, clamped at Parts (Colors for
    /// Smoke). Arriving in the parts row undoes a forced paint-set flag; UpdateCategorySelection
    /// then highlights the right item.
    /// </summary>
    [GameHotkey(ActionType.NavUp)]
    public void NavigationUp()
    {
        if (m_inputManager.IsActionHold(ActionType.NavDown))
        {
            return;
        }

        if (modeIndex.value == (int) StateType.Category)
        {
            return;
        }

        if (m_upDelay.Delay())
        {
            return;
        }

        m_downDelay.Reset();

        if (m_navMode == CategoryNavMode.Parts)
        {
            EnsurePartAddedToPaint();
        }

        if (m_navMode == CategoryNavMode.Colors)
        {
            navColorSliderIndex.value--;

            if (navColorSliderIndex.value < 0)
            {
                navColorSliderIndex.value = 0;
                if (modeIndex.value == (int) StateType.Smoke)
                {
                    return;
                }
            }
            else
            {
                SelectColorSlider(navColorSliderIndex.value);
                return;
            }
        }

        int index = (int) m_navMode;
        index--;

        var navMin = CategoryNavMode.Parts;
        if (modeIndex.value == (int) StateType.Smoke)
        {
            navMin = CategoryNavMode.Colors;
        }

        if (index < (int) navMin)
        {
            index = (int) navMin;
        }

        m_navMode = (CategoryNavMode) index;
        if (m_navMode == CategoryNavMode.Parts)
        {
            UnselectPartIfNeeded();
        }

        UpdateCategorySelection(true);
    }

    /// <summary>
    /// Mirror of NavigationUp. In the colors row it moves to the next slider, and passing the last
    /// one moves to favorites. From parts it enters colors on slider 0. The mode is clamped at
    /// FavoriteColors (2).
    /// </summary>
    [GameHotkey(ActionType.NavDown)]
    public void NavigationDown()
    {
        if (m_inputManager.IsActionHold(ActionType.NavUp))
        {
            return;
        }

        if (modeIndex.value == (int) StateType.Category)
        {
            return;
        }

        if (m_downDelay.Delay())
        {
            return;
        }

        m_upDelay.Reset();

        if (m_navMode == CategoryNavMode.Parts)
        {
            EnsurePartAddedToPaint();
        }

        if (m_navMode == CategoryNavMode.Colors)
        {
            navColorSliderIndex.value++;

            if (navColorSliderIndex.value > m_colorChangers.Length - 1)
            {
                navColorSliderIndex.value = m_colorChangers.Length - 1;
            }
            else
            {
                SelectColorSlider(navColorSliderIndex.value);
                return;
            }
        }

        int index = (int) m_navMode;
        index++;

        // 0 - parts nav, 1 - colors nav, 2 - fav colors nav
        const int navMax = 2;

        if (index > navMax)
        {
            index = navMax;
        }

        m_navMode = (CategoryNavMode) index;
        if (m_navMode == CategoryNavMode.Parts)
        {
            UnselectPartIfNeeded();
        }

        UpdateCategorySelection(false);
    }

    /// <summary>
    /// Advances the selected part's material, copies it to the other parts in the paint set,
    /// updates the label, then commits through UpdatePartsMaterial, which fills the cart and
    /// recalculates cost.
    /// </summary>
    public void NavigationNextMaterial()
    {
        var cat = GetCurrentCategory();
        if (cat == null)
        {
            return;
        }

        var part = cat.GetSelectedPart();
        part.NextMaterial();
        var itemsToChangeMaterial = cat.GetAddedToPaintParts();
        foreach (var partItem in itemsToChangeMaterial)
        {
            if (partItem.partType == part.partType)
            {
                continue;
            }
            partItem.SetPartMaterial(part.materialId);
        }

        UpdateMaterialSelector();
        UpdatePartsMaterial();
    }
    
    /// <summary>
    /// Same as NavigationNextMaterial, stepping to the previous material.
    /// </summary>
    public void NavigationPrevMaterial()
    {
        var cat = GetCurrentCategory();
        if (cat == null)
        {
            return;
        }

        var part = cat.GetSelectedPart();
        part.PrevMaterial();
        var itemsToChangeMaterial = cat.GetAddedToPaintParts();
        foreach (var partItem in itemsToChangeMaterial)
        {
            if (partItem.partType == part.partType)
            {
                continue;
            }
            partItem.SetPartMaterial(part.materialId);
        }

        UpdateMaterialSelector();
        UpdatePartsMaterial();
    }

    /// <summary>
    /// Resets all four gates, so the first press after entering a category passes at once.
    /// </summary>
    private void ResetHotkeysDelay()
    {
        m_upDelay.Reset();
        m_downDelay.Reset();
        m_rightDelay.Reset();
        m_leftDelay.Reset();
    }

    #endregion


    #region HexCode

    private static bool HexValidator(string hex)
    {
        return Regex.IsMatch(hex, HEX_PATTERN);
    }

    /// <summary>
    /// Opens an input dialog filled with hex. On OK, a valid non-empty entry runs actionOk and then
    /// rewrites the hex text from the sliders, which always gives 8 digits; empty or invalid input
    /// is ignored.
    /// </summary>
    private void ApplyHex(string hex, Action<string> actionOk)
    {
        UIMessageBox.ShowInputDialog(LocalizationKeys.input_hex_code.Localized(), hex,
            null, null,
            LocalizationKeys.Cancel.Localized(), hexStr =>
            {
                if (!string.IsNullOrEmpty(hexStr) && HexValidator(hexStr))
                {
                    // ReSharper disable once AccessToModifiedClosure
                    actionOk.SafeCall(hexStr);
                    ColorToHex();
                }
            }, LocalizationKeys.Ok.Localized(), -1);
    }

    /// <summary>
    /// Parses the entered code into the sliders; each of the three slider writes fires
    /// OnColorChanged, so the paint set is repainted after each, the last with the full color.
    /// </summary>
    public void HexApply()
    {
        ApplyHex(hexColor.value,
            hexStr =>
            {
                var color = HexToColor(hexStr);
                SetColorToSliders(color);
            });
    }

    private void SetColorToSliders(Color color)
    {
        var hsb = new HSBColor(color);
        colorH.value = hsb.h;
        colorS.value = hsb.s;
        colorB.value = hsb.b;
    }

    /// <summary>
    /// Saturation and brightness are fixed at 1, so only the hue shows.
    /// </summary>
    private void UpdateColorGradient()
    {
        colorGradient.value = new HSBColor(colorH.value, 1f, 1f, 1).ToColor();
    }

    /// <summary>
    /// Converting Color to Color32 turns each 0..1 channel into a byte; the channels are written as
    /// RGBA, two uppercase digits each, and alpha is always FF because the color is built with
    /// alpha 1. Pure red gives "FF0000FF".
    /// </summary>
    private void ColorToHex()
    {
        Color32 color32 = new HSBColor(colorH.value, colorS.value, colorB.value, 1f).ToColor();

        hexColor.value =
            color32.r.ToString("X2") +
            color32.g.ToString("X2") +
            color32.b.ToString("X2") +
            color32.a.ToString("X2");
    }

    /// <summary>
    /// Strips "0x" and "#", reads three byte pairs as red, green and blue, and reads a fourth pair
    /// as alpha when the string is 8 long, else uses 255. "#FF8000" gives (255, 128, 0, 255). Fewer
    /// than 6 digits make Substring throw; HexApply calls it only after HexValidator.
    /// </summary>
    public static Color HexToColor(string hex)
    {
        hex = hex.Replace("0x", "");
        hex = hex.Replace("#", "");
        byte a = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte c = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        byte d = 255;
        if (hex.Length == 8)
        {
            d = byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
        }

        return new Color32(a, b, c, d);
    }

    #endregion


    /// <summary>
    /// Reports which category was entered; Category, Spokes and Rims send nothing.
    /// </summary>
    public void SendAnalytics(StateType state)
    {
        switch (state)
        {
            case StateType.Body:
                AnalyticsService.OnBodyPaintClick();
                break;
            case StateType.Interior:
                AnalyticsService.OnInteriorPaintClick();
                break;
            case StateType.Suspension:
                AnalyticsService.OnSuspensionPaintClick();
                break;
            case StateType.Glass:
                AnalyticsService.OnGlassPaintClick();
                break;
            case StateType.Smoke:
                AnalyticsService.OnSmokePaintClick();
                break;
        }
    }

    /// <summary>
    /// Inspector pairing of a part type with its icon, searched by GetPartIcon.
    /// </summary>
    [Serializable]
    public class PartIconPair
    {
        public PartType type;
        public Sprite sprite;
    }

    /// <summary>
    /// One paint category: owns its part items (an item's position in parts is the index given to
    /// its SetData), their highlight and paint-set flags, and lifecycle hooks. The context calls
    /// Activate from ActivateCategory, Deactivate on leaving or switching categories, and
    /// FixedUpdate from its own FixedUpdate while inside a category.
    /// </summary>
    public abstract class BasePaintState
    {
        public Sprite spriteIcon { get; }
        public UIPaintCustomizationContext context { get; }
        public UIPaintCategory category { get; set; }
        public StateType type { get; }

        public List<UIBodyPartPaintItem> parts { get; } = new List<UIBodyPartPaintItem>();

        protected BasePaintState(UIPaintCustomizationContext context, Sprite spriteIcon, StateType type)
        {
            this.spriteIcon = spriteIcon;
            this.context = context;
            this.type = type;
        }

        /// <summary>
        /// Creates an item under partsContainer with its index, icon, type, allowed materials and
        /// caption, and leaves it inactive.
        /// </summary>
        protected void InstantiatePart(PartType partType, UIBodyPartPaintItem.PaintMaterial materials, string partDesc)
        {
            var partItemObj = UnityEngine.Object
                .Instantiate(context.customizationCategoryPrefab, context.partsContainer, false);
            var icon = context.GetPartIcon(partType);
            var partItem = partItemObj.GetOrAddComponent<UIBodyPartPaintItem>();
            partItem.SetData(this, parts.Count, icon, partType, materials, partDesc);
            partItemObj.SetActive(false);
            parts.Add(partItem);
        }

        /// <summary>
        /// Highlights the item at index; -1 or any index out of range clears all. In multiselect
        /// the hints are rebuilt because the A button label depends on the selected part.
        /// </summary>
        public void SelectPart(int index)
        {
            if (parts.Count <= 0)
            {
                return;
            }

            for (int i = 0; i < parts.Count; ++i)
            {
                parts[i].selected.value = (i == index);
            }

            if (context.MultiselectMode)
            {
                context.UpdateBottomPanel();
            }
        }

        /// <summary>
        /// Flips one item's paint-set flag. Toggling Chassis copies its new flag to every item,
        /// selecting or clearing them all; removing any other item also clears Chassis.
        /// </summary>
        public void TogglePart(int index)
        {
            if (index < 0 || index >= parts.Count)
            {
                return;
            }

            var part = parts[index];
            part.addedToPaint.value = !part.addedToPaint.value;

            if (part.partType == PartType.Chassis)
            {
                foreach (var partItem in parts)
                {
                    partItem.addedToPaint.value = part.addedToPaint.value;
                }
            }
            else
            {
                // validate wheather chassis can be open
                if (!part.addedToPaint.value)
                {
                    foreach (var partItem in parts)
                    {
                        if (partItem.partType == PartType.Chassis)
                        {
                            partItem.addedToPaint.value = false;
                            break;
                        }
                    }
                }
            }

            if (context.MultiselectMode)
            {
                context.UpdateBottomPanel();
            }
        }

        /// <summary>
        /// Clears every paint-set flag in the category.
        /// </summary>
        public void ResetMultiselect()
        {
            foreach (var partItem in parts)
            {
                partItem.addedToPaint.value = false;
            }
        }

        /// <summary>
        /// Returns the item at index, or null outside the list.
        /// </summary>
        public UIBodyPartPaintItem GetSelectedPart(int index)
        {
            if (index >= 0 && index < parts.Count)
            {
                return parts[index];
            }

            return null;
        }

        /// <summary>
        /// In multiselect, returns every flagged item. Otherwise it returns every item when Chassis
        /// is highlighted, or else just the first highlighted item; with Doors highlighted the
        /// result is [Doors], with Chassis highlighted it is every item of the state, and with
        /// nothing highlighted it is empty.
        /// </summary>
        public List<UIBodyPartPaintItem> GetAddedToPaintParts()
        {
            bool paintChassis = false;
            foreach (var partItem in parts)
            {
                if (partItem.partType == PartType.Chassis)
                {
                    paintChassis = partItem.selected.value;
                    break;
                }
            }

            var partsToPaint = new List<UIBodyPartPaintItem>();
            if (context.MultiselectMode)
            {
                foreach (var partItem in parts)
                {
                    if (partItem.addedToPaint.value)
                    {
                        partsToPaint.Add(partItem);
                    }
                }
            }
            else
            {
                foreach (var partItem in parts)
                {
                    if (paintChassis || partItem.selected.value)
                    {
                        partsToPaint.Add(partItem);

                        if (!paintChassis)
                        {
                            break;
                        }
                    }
                }
            }

            return partsToPaint;
        }

        public virtual void Activate()
        {
        }

        public virtual void Deactivate()
        {
        }

        public virtual void Update()
        {
        }

        public virtual void FixedUpdate()
        {
        }
    }

    /// <summary>
    /// Body items plus hood handling. Activate finds the car's equipped hood part and its
    /// empty-hood part, and SetHoodVisible swaps to the empty hood while Ramp is selected and
    /// restores the remembered part list afterwards.
    /// </summary>
    public class BodyPaintState : BasePaintState
    {
        /// <summary>
        /// Activate also accepts a hood whose nativeid equals emptyBonnetId plus this value as the
        /// empty hood.
        /// </summary>
        private const int PARTS_ID_SHIFT = 20;
        public BodyPaintState(UIPaintCustomizationContext context, Sprite spriteIcon)
            : base(context, spriteIcon, StateType.Body)
        {
            InstantiatePart(PartType.Chassis, UIBodyPartPaintItem.PaintMaterial.AllBody, LocalizationKeys.part_all_body.Localized());
            InstantiatePart(PartType.FrontBumper, UIBodyPartPaintItem.PaintMaterial.AllBody,
                LocalizationKeys.car_castomize_category_caption.FormatLocalized("bumperfront"));
            InstantiatePart(PartType.RearBumper, UIBodyPartPaintItem.PaintMaterial.AllBody,
                LocalizationKeys.car_castomize_category_caption.FormatLocalized("bumperrear"));
            InstantiatePart(PartType.Skirts, UIBodyPartPaintItem.PaintMaterial.AllBody,
                LocalizationKeys.car_castomize_category_caption.FormatLocalized("skirts"));
            InstantiatePart(PartType.Doors, UIBodyPartPaintItem.PaintMaterial.AllBody,
                LocalizationKeys.car_castomize_category_caption.FormatLocalized("doors"));
            InstantiatePart(PartType.Roof, UIBodyPartPaintItem.PaintMaterial.AllBody,
                LocalizationKeys.car_castomize_category_caption.FormatLocalized("roof"));
            InstantiatePart(PartType.Hood, UIBodyPartPaintItem.PaintMaterial.AllBody,
                LocalizationKeys.car_castomize_category_caption.FormatLocalized("bonnet"));
            InstantiatePart(PartType.Trunk, UIBodyPartPaintItem.PaintMaterial.AllBody,
                LocalizationKeys.car_castomize_category_caption.FormatLocalized("trunk"));
            InstantiatePart(PartType.SideMirrors, UIBodyPartPaintItem.PaintMaterial.AllBody,
                LocalizationKeys.car_castomize_category_caption.FormatLocalized("mirrors"));
            InstantiatePart(PartType.Spoiler, UIBodyPartPaintItem.PaintMaterial.AllBody,
                LocalizationKeys.car_castomize_category_caption.FormatLocalized("spoiler"));
            InstantiatePart(PartType.Fenders, UIBodyPartPaintItem.PaintMaterial.AllBody,
                LocalizationKeys.car_castomize_category_caption.FormatLocalized("chassis"));
            InstantiatePart(PartType.FrontLights, UIBodyPartPaintItem.PaintMaterial.AllBody,
                LocalizationKeys.car_castomize_category_caption.FormatLocalized("lightsfront"));
            InstantiatePart(PartType.RearLights, UIBodyPartPaintItem.PaintMaterial.AllBody,
                LocalizationKeys.car_castomize_category_caption.FormatLocalized("lightsrear"));
            InstantiatePart(PartType.Ramp, UIBodyPartPaintItem.PaintMaterial.Gloss, LocalizationKeys.part_ramp.Localized());
            InstantiatePart(PartType.RollCage, UIBodyPartPaintItem.PaintMaterial.AllBody,
                LocalizationKeys.car_castomize_category_caption.FormatLocalized("cage"));
        }

        /// <summary>
        /// Preview part ids taken when the state is activated and restored when the hood is shown
        /// again.
        /// </summary>
        private readonly HashSet<int> m_prevParts = new HashSet<int>();
        /// <summary>
        /// Part ids found by Activate; -1 means none found, and SetHoodVisible does nothing then.
        /// </summary>
        private int m_currentHoodId;
        private int m_emptyHoodId;
        private bool m_prevHoodVisible;

        /// <summary>
        /// Finds m_currentHoodId, the first hood of this car present in the preview parts, and
        /// m_emptyHoodId, the hood whose nativeid is emptyBonnetId or emptyBonnetId plus
        /// PARTS_ID_SHIFT. The equipped chassis replaces the latter when its overrideEmptyBonnetId
        /// is not -1. A car whose emptyBonnetId is -1 gets no hood handling. The hood counts as
        /// visible unless the empty hood is already equipped.
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            m_currentHoodId = -1;
            if (context.m_playerCar.emptyBonnetId == -1)
            {
                m_emptyHoodId = -1;
                return;
            }

            m_prevParts.Clear();

            foreach (int part in context.m_previewSettings.parts)
            {
                m_prevParts.Add(part);
            }

            int nativeId = context.m_playerCar.emptyBonnetId;
            int nativeId2 = PARTS_ID_SHIFT + context.m_playerCar.emptyBonnetId;

            var slots = context.m_slotScheme;
            var hoods = Customization.CarPartDatabase.GetParts(slots, "bonnet", "", true);

            bool emptyHoodFound = false;
            bool currentHoodFound = false;

            foreach (var part in hoods)
            {
                if (context.m_carId == part.carId)
                {
                    if (!emptyHoodFound)
                    {
                        if ((part.nativeid == nativeId) || (part.nativeid == nativeId2))
                        {
                            m_emptyHoodId = part.id;
                            emptyHoodFound = true;
                        }
                    }

                    if (!currentHoodFound)
                    {
                        if (context.m_previewSettings.parts.Contains(part.id))
                        {
                            m_currentHoodId = part.id;
                            currentHoodFound = true;
                        }
                    }

                    // Both ids found; no further hood needs checking.
                    if (emptyHoodFound & currentHoodFound)
                    {
                        break;
                    }
                }
            }
            
            var currentChassis = Customization.CarPartDatabase.GetParts(slots, "chassis", "", true)
                .Find(part => context.m_previewSettings.parts.Contains(part.id));
			// A chassis can name its own empty hood; a matching hood replaces the one found above.
			foreach (var part in hoods)
            {
                if (currentChassis == null)
                {
                    break;
                }
                
                if (currentChassis.overrideEmptyBonnetId == -1)
                {
                    break;
                }

                if (part != null && context.m_carId == part.carId)
                {
                    if (part.nativeid == currentChassis.overrideEmptyBonnetId)
                    {
                        m_emptyHoodId = part.id;
                        break;
                    }
                }
            }

            m_prevHoodVisible = (m_currentHoodId != m_emptyHoodId);
        }

        /// <summary>
        /// Puts the hood back before leaving Body, so the swap never outlives the category.
        /// </summary>
        public override void Deactivate()
        {
            SetHoodVisible(true);
            base.Deactivate();
        }

        /// <summary>
        /// Does nothing without a hood, or when the empty hood is already the equipped one. When
        /// the visibility changes, hiding equips the empty hood in the slot scheme and rewrites the
        /// preview part list (only if that part's take list is not empty), and showing restores the
        /// snapshot; body parts are then re-rendered. The new value is recorded even when nothing
        /// changed.
        /// </summary>
        public void SetHoodVisible(bool hoodVisible)
        {
            if (m_currentHoodId == -1 || m_emptyHoodId == m_currentHoodId)
            {
                return;
            }
            if (m_prevHoodVisible != hoodVisible)
            {
                if (!hoodVisible)
                {
                    if (Customization.CarPartDatabase.GetPartById(m_emptyHoodId).take.Count > 0)
                    {
                        context.m_slotScheme.Equip(m_emptyHoodId, true);
                        context.m_slotScheme.ToPartList(context.m_previewSettings.parts, true);
                    }
                }
                else
                {
                    context.m_previewSettings.parts.Clear();
                    foreach (int part in m_prevParts)
                    {
                        context.m_previewSettings.parts.Add(part);
                    }
                }

                DelayedApplyPreviewSettings();
            }

            m_prevHoodVisible = hoodVisible;
        }

        /// <summary>
        /// If the car is loading visuals, applies BodyParts once when the load-finish event fires
        /// and unsubscribes itself; otherwise it applies at once.
        /// </summary>
        private void DelayedApplyPreviewSettings()
        {
            RaceCar car = context?.m_car3dView?.currentCar;
            if (car == null)
            {
                GameLog.LogError("Unable to set delayed ApplyPreviewSettings: current car is NULL");
                return;
            }

            if (car.IsLoadingVisualInProgress)
            {
                // Declared before assignment so the lambda can refer to itself when unsubscribing.
                Action<RaceCar> delayedApplyVisuals = null;
                delayedApplyVisuals = userCar =>
                {
                    if (context == null || car == null)
                    {
                        GameLog.LogError("Unable to execute delayed ApplyPreviewSettings: context or car is NULL");
                        return;
                    }

                    context.ApplyPreviewSettings(CarVisualManager.CustomizationFlags.BodyParts);
                    car.OnCarVisualLoadFinishEvent -= delayedApplyVisuals;
                };

                car.OnCarVisualLoadFinishEvent += delayedApplyVisuals;
            }
            else
            {
                context.ApplyPreviewSettings(CarVisualManager.CustomizationFlags.BodyParts);
            }
        }
    }

    /// <summary>
    /// Interior items; no behavior beyond the base state.
    /// </summary>
    public class InteriorPaintState : BasePaintState
    {
        public InteriorPaintState(UIPaintCustomizationContext context, Sprite spriteIcon)
            : base(context, spriteIcon, StateType.Interior)
        {
            InstantiatePart(PartType.SteeringWheelSpokes, UIBodyPartPaintItem.PaintMaterial.Gloss, LocalizationKeys.part_steering_wheel_spokes.Localized());
            InstantiatePart(PartType.SteeringWheelCover, UIBodyPartPaintItem.PaintMaterial.Gloss, LocalizationKeys.part_steering_wheel_cover.Localized());
            InstantiatePart(PartType.Shifter, UIBodyPartPaintItem.PaintMaterial.Gloss,
                LocalizationKeys.car_castomize_category_caption.FormatLocalized("shifter"));
            InstantiatePart(PartType.Handbrake, UIBodyPartPaintItem.PaintMaterial.Gloss,
                LocalizationKeys.car_castomize_category_caption.FormatLocalized("handbrake"));
            InstantiatePart(PartType.RightSeatBase, UIBodyPartPaintItem.PaintMaterial.Gloss, LocalizationKeys.part_right_seat_base.Localized());
            InstantiatePart(PartType.RightSeatCushion, UIBodyPartPaintItem.PaintMaterial.Gloss, LocalizationKeys.part_right_seat_cushion.Localized());
            InstantiatePart(PartType.LeftSeatBase, UIBodyPartPaintItem.PaintMaterial.Gloss, LocalizationKeys.part_left_seat_base.Localized());
            InstantiatePart(PartType.LeftSeatCushion, UIBodyPartPaintItem.PaintMaterial.Gloss, LocalizationKeys.part_left_seat_cushion.Localized());
        }
    }

    /// <summary>
    /// Suspension and wheel items; leaving recenters the wheels that FocusCameraOnPart turned for
    /// arm, spring and strut.
    /// </summary>
    public class SuspensionPaintState : BasePaintState
    {
        public SuspensionPaintState(UIPaintCustomizationContext context, Sprite spriteIcon)
            : base(context, spriteIcon, StateType.Suspension)
        {
            InstantiatePart(PartType.FrontRims, UIBodyPartPaintItem.PaintMaterial.AllBody, LocalizationKeys.part_front_rim.Localized());
            InstantiatePart(PartType.FrontSpokes, UIBodyPartPaintItem.PaintMaterial.AllBody, LocalizationKeys.part_front_spokes.Localized());
            InstantiatePart(PartType.RearRims, UIBodyPartPaintItem.PaintMaterial.AllBody, LocalizationKeys.part_rear_rim.Localized());
            InstantiatePart(PartType.RearSpokes, UIBodyPartPaintItem.PaintMaterial.AllBody, LocalizationKeys.part_rear_spokes.Localized());
            InstantiatePart(PartType.Arm, UIBodyPartPaintItem.PaintMaterial.Gloss, LocalizationKeys.part_arm.Localized());
            InstantiatePart(PartType.Spring, UIBodyPartPaintItem.PaintMaterial.Gloss, LocalizationKeys.part_spring.Localized());
            InstantiatePart(PartType.Strut, UIBodyPartPaintItem.PaintMaterial.Gloss, LocalizationKeys.part_strut.Localized());
            InstantiatePart(PartType.Calliper, UIBodyPartPaintItem.PaintMaterial.Gloss, LocalizationKeys.part_calliper.Localized());
            InstantiatePart(PartType.TireSticker1, UIBodyPartPaintItem.PaintMaterial.Gloss, LocalizationKeys.part_tiresticker1.Localized());
            InstantiatePart(PartType.TireSticker2, UIBodyPartPaintItem.PaintMaterial.Gloss, LocalizationKeys.part_tiresticker2.Localized());
        }

        public override void Deactivate()
        {
            context.m_targetSteer = 0f;
            base.Deactivate();
        }
    }

    /// <summary>
    /// Light glass and window items; no behavior beyond the base state.
    /// </summary>
    public class GlassBasePaintState : BasePaintState
    {
        public GlassBasePaintState(UIPaintCustomizationContext context, Sprite spriteIcon)
            : base(context, spriteIcon, StateType.Glass)
        {
            InstantiatePart(PartType.FrontLightsGlass, UIBodyPartPaintItem.PaintMaterial.Gloss,
                LocalizationKeys.car_castomize_category_caption.FormatLocalized("lightsfront"));
            InstantiatePart(PartType.RearLightsGlass, UIBodyPartPaintItem.PaintMaterial.Gloss,
                LocalizationKeys.car_castomize_category_caption.FormatLocalized("lightsrear"));
            InstantiatePart(PartType.Windows, UIBodyPartPaintItem.PaintMaterial.Gloss, LocalizationKeys.part_glass.Localized());
        }
    }

    /// <summary>
    /// Smoke category, with its single Smoke item. Activation turns smoke effects on in the
    /// graphics settings, starts the engine held on the brakes in first gear with changed drive
    /// settings, and FixedUpdate then raises the rpm. Deactivate stops the engine and puts the
    /// controls back to rest; if smoke had been off before, it is switched off again 2 seconds
    /// later unless the state was entered again.
    /// </summary>
    public class SmokePaintState : BasePaintState
    {
        /// <summary>
        /// Fraction of the rpm ramp gained per second of unscaled fixed time; from the 0.2 start
        /// the ramp takes (1 − 0.2) / 0.064 = 12.5 s to reach the target.
        /// </summary>
        private const float RPM_CHANGE_SPEED = 0.064f;
        /// <summary>
        /// Target rpm as a percent of the engine's rpm at maximum torque.
        /// </summary>
        private const byte ADDITIONAL_RPM_PERCENT = 105;
        /// <summary>
        /// Starting ramp fraction; the lowest rpm of the ramp is this share of the target.
        /// </summary>
        private const float RPM_FIRST_STEP = 0.2f;

        public SmokePaintState(UIPaintCustomizationContext context, Sprite spriteIcon)
            : base(context, spriteIcon, StateType.Smoke)
        {
            InstantiatePart(PartType.Smoke, UIBodyPartPaintItem.PaintMaterial.Gloss, null);
        }

        /// <summary>
        /// For an engine with 4000 rpm at maximum torque, the target is 4200 and m_minRPM is 840.
        /// </summary>
        private float m_targetCarRPM;
        private float m_prmLerpStep;
        private float m_minRPM;

        /// <summary>
        /// Front brake balance saved on entry and restored in Deactivate.
        /// </summary>
        private float m_brakeFrontBalance;
        private RaceCar m_raceCar;
        private GraphicsQuality m_graphicsQuality;
        /// <summary>
        /// True when smoke was off in the graphics settings before entry, so Deactivate knows to
        /// switch it back off.
        /// </summary>
        private bool m_smokeDisabled;
        /// <summary>
        /// Read by SwitchOffSmokeCoroutine to skip turning smoke off when the state was entered
        /// again during its wait.
        /// </summary>
        private bool m_inState;
        private Coroutine m_switchOffSmokeCoroutine;

        private FMODCarTurbo m_turboComponent;

        /// <summary>
        /// Starts the car setup now, or once the car view reports it has loaded. A switch-off still
        /// pending from an earlier exit is stopped, and smoke is set off first, so the next lines
        /// record it as originally off instead of reading the forced value.
        /// </summary>
        public override void Activate()
        {
            base.Activate();

            if (context.m_car3dView.IsCarViewCreated())
            {
                ActivateOnCarViewLoaded();
            }
            else
            {
                context.m_car3dView.CarViewLoadedEvent += ActivateOnCarViewLoaded;
            }

            m_graphicsQuality = DI.DependencyInjector.Resolve<GraphicsQuality>();
            m_inState = true;
            if (m_switchOffSmokeCoroutine != null)
            {
                TimeController.StopNow(m_switchOffSmokeCoroutine);
                m_graphicsQuality.smokeEnabled = false;
            }

            m_smokeDisabled = !m_graphicsQuality.smokeEnabled;
            if (m_smokeDisabled)
            {
                m_graphicsQuality.smokeEnabled = true;
            }
        }

        /// <summary>
        /// Unsubscribes a pending load handler and schedules smoke off when it was forced on. It
        /// then stops the engine, puts rpm, clutch mode, handbrake, throttle, gear, brake and
        /// starter back to rest, restores the front brake balance and turns the turbo component
        /// off. m_raceCar becomes null, which stops FixedUpdate's work.
        /// </summary>
        public override void Deactivate()
        {
            context.m_car3dView.CarViewLoadedEvent -= ActivateOnCarViewLoaded;
            if (m_smokeDisabled && m_graphicsQuality.smokeEnabled)
            {
                m_switchOffSmokeCoroutine = TimeController.StartNow(SwitchOffSmokeCoroutine());
            }

            if (m_raceCar != null)
            {
                m_raceCar.engineController.SetIgnition(false);
                m_raceCar.pelvaLix.rpm = 0f;
                m_prmLerpStep = 0f;
                m_minRPM = 0f;
                m_raceCar.pelvaLix.autoClutch = true;
                m_raceCar.pelvaLix.handbrake = 1f;
                m_raceCar.pelvaLix.accelerate = 0f;
                m_raceCar.pelvaLix.gear = 0;
                m_raceCar.pelvaLix.brake = 0f;
                m_raceCar.pelvaLix.brakeFrontBalance = m_brakeFrontBalance;
                m_raceCar.pelvaLix.starter = 0;
                if (m_turboComponent != null)
                {
                    m_turboComponent.enabled = false;
                }

                m_raceCar = null;
            }

            m_inState = false;
            base.Deactivate();
        }

        /// <summary>
        /// While the engine runs, moves the ramp fraction toward 1, sets the rpm between m_minRPM
        /// and the target, and keeps first gear with the clutch at 0. If the engine has stopped, it
        /// restarts it.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (m_raceCar != null)
            {
                PelvaLix.Car pelvaLix = m_raceCar.pelvaLix;
                if (pelvaLix.isEngineWorks)
                {
                    m_prmLerpStep = Mathf.Clamp01(m_prmLerpStep + RPM_CHANGE_SPEED * Time.fixedUnscaledDeltaTime);
                    pelvaLix.rpm = Mathf.Lerp(m_minRPM, m_targetCarRPM, m_prmLerpStep);
                    if (m_raceCar.pelvaLix.gear != 1)
                    {
                        m_raceCar.pelvaLix.gear = 1;
                    }

                    if (m_raceCar.pelvaLix.clutch != 0f)
                    {
                        m_raceCar.pelvaLix.clutch = 0f;
                    }
                }
                else
                {
                    m_raceCar.engineController.SetIgnition(true);
                    m_raceCar.engineController.ForceStartEngineGarage();
                }
            }
        }

        /// <summary>
        /// Turns the camera, then starts the engine with auto clutch off, full brake, front brake
        /// balance 100, clutch 1, first gear and full throttle, and enables the turbo component
        /// when there is one. It sets the target rpm and the ramp start, then changes torque, final
        /// drive, first gear ratio and rear tyre friction in the car description.
        /// </summary>
        private void ActivateOnCarViewLoaded()
        {
            StartCameraRotationBySmoke();
            
            m_raceCar = context.m_car3dView.GetRaceCar();

            m_turboComponent = m_raceCar.GetComponentInChildren<FMODCarTurbo>();

            m_raceCar.engineController.SetIgnition(true);
            m_raceCar.engineController.ForceStartEngineGarage();
            m_raceCar.pelvaLix.autoClutch = false;
            m_raceCar.pelvaLix.brake = 1f;
            m_brakeFrontBalance = m_raceCar.pelvaLix.brakeFrontBalance;
            m_raceCar.pelvaLix.brakeFrontBalance = 100;
            m_raceCar.pelvaLix.clutch = 1f;
            m_raceCar.pelvaLix.viscoDiffCoef = 30;
            m_raceCar.pelvaLix.clutchMaxTorque = 10000;
            m_raceCar.pelvaLix.gear = 1;
            m_raceCar.pelvaLix.accelerate = 1f;

            m_targetCarRPM = (m_raceCar.pelvaLix.engineRPMAtMaxTorque / 100f) * ADDITIONAL_RPM_PERCENT;
            m_prmLerpStep = RPM_FIRST_STEP;
            m_minRPM = m_targetCarRPM * m_prmLerpStep;

            if (m_turboComponent != null)
            {
                m_turboComponent.enabled = true;
            }

            // The car description is read into a struct, changed and written back with SetCarDesc.
            PelvaLix.CarDesc desc = new PelvaLix.CarDesc();
            m_raceCar.pelvaLix.GetCarDesc(ref desc);
            desc.engine.maxTorque = 600;
            desc.gearBox.finalDrive = 4f;
            if (desc.gearBox.gears.Length >= 1)
            {
                desc.gearBox.gears[0] = 5f;
            }
            desc.rearTyre.frictionMultiplier = 0.5f;
            m_raceCar.pelvaLix.SetCarDesc(desc, true);
        }

        /// <summary>
        /// After 2 real seconds turns smoke off, unless the smoke state was entered again
        /// meanwhile.
        /// </summary>
        private IEnumerator SwitchOffSmokeCoroutine()
        {
            yield return new WaitForSecondsRealtime(2f);
            if (m_inState)
            {
                yield break;
            }

            m_graphicsQuality.smokeEnabled = false;
        }

        /// <summary>
        /// Uses the direction, elevation and duration set on the context's inspector fields, and
        /// only when rotateCameraOnSmokeSelection is on.
        /// </summary>
        private void StartCameraRotationBySmoke()
        {
            if (context.rotateCameraOnSmokeSelection)
            {
                context.m_cameraRotationContext.cameraRotation.RotateToPositionResetCenterAndDistance(new CameraRotation.SphCoord()
                {
                    direction = context.directionToRotateToOnSmokeSelection,
                    elevation = context.elevationToRotateToOnSmokeSelection
                }, context.rotationDurationOnSmokeSelection, false);
            }
        }
    }

    #region HotkeyNavigation

    /// <summary>
    /// Car shown in the garage view, set in OnActivate and used by FixedUpdate, Update and
    /// OnDeactivate.
    /// </summary>
    [CanBeNull] private RaceCar m_raceCar;
    /// <summary>
    /// Handbrake value before activation, restored in OnDeactivate.
    /// </summary>
    private float m_currentHandBrake;
    /// <summary>
    /// Steer value FixedUpdate last wrote to the car.
    /// </summary>
    private float m_currentSteer;
    /// <summary>
    /// Steer the wheels move toward; set by FocusCameraOnPart and reset to 0 when the Suspension
    /// state is left.
    /// </summary>
    private float m_targetSteer;
    /// <summary>
    /// Front-left wheel spacer found in OnActivate; SetWheelVisible hides it for the Suspension and
    /// BrakeCaliper camera presets.
    /// </summary>
    private GameObject m_frontLeftWheel;

    #endregion
}
