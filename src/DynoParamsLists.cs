/*
 * Builds the dyno tuning rows and keeps them in step with the car profile being edited. Each
 * DynoParamsItemViewModel wraps one car profile controller and stores its normalized value in the
 * context's profileInfoPreview.controllers dictionary, keyed by controller name. It turns that
 * stored value into display text, reverts it to the saved or default value, and converts typed
 * input back into the stored value. DynoParamsItemView binds a view model's title, units, value
 * and text to a Slider and a UISliderChangerContext, and sets the slider step from the
 * controller's value table. When the value text is wider than its frame, the view scrolls it back
 * and forth every frame. Slider moves flow back into the model through OnChangedValue and SetItem,
 * and each accepted change marks the context dirty.
 */
using System;
using System.Collections.Generic;
using Binding;
using Binding.Base;
using UnityEngine;
using UnityEngine.UI;

public class DynoParamsItemViewModel : BaseDynoParamsItemViewModel
{
    /// <summary>
    /// Stays false while the constructor assigns the first value, so that assignment neither writes
    /// to the preview dictionary nor dirties the context. It becomes true as the last step of
    /// construction.
    /// </summary>
    private bool m_initialized;
    /// <summary>
    /// Raised at the end of every value assignment that gets past the unchanged-value check,
    /// including the first one in the constructor. The view subscribes here for diff_type rows.
    /// </summary>
    public Action<DynoParamsItemViewModel> onValueChanged;
    private float m_value;

    public int id { get; private set; }
    public int sort { get; private set; }
    public bool isLocked { get; private set; }
    public string units { get; private set; }

    /// <summary>
    /// Stored as a normalized value. Rows whose parameter metadata is boolean read it through a 0.5
    /// threshold, so a stored 0.7 reads as 1 and 0.3 reads as 0.
    /// </summary>
    public override float value
    {
        get
        {
            if (!IsBoolDynoParameter(controller))
            {
                return m_value;
            }

            return m_value > 0.5f ? 1 : 0;
        }
        set
        {
            // After construction, assigning the same value again does nothing. This also ends the
            // slider-to-model-to-slider loop when the view writes the value back.
            if (m_value == value && m_initialized)
            {
                return;
            }

            m_value = value;
            if (controller != null)
            {
                // During construction the value is only cached and displayed. Later assignments
                // also write it into the preview dictionary before the text is rebuilt from it.
                if (m_initialized)
                {
                    SetControllerNormalizedValue(controller, value);
                }

                outputValue = GetControllerOutputValue(controller, false);
                if (m_initialized)
                {
                    m_value = value;
                    m_context.DirtyChanges();
                }
            }

            GeneralExtensions.SafeCall(onValueChanged, this);
        }
    }

    /// <summary>
    /// A null controller gives a locked row with no title, description or units. Its value stays 0.
    /// </summary>
    public DynoParamsItemViewModel(UIDynostandContext context, CarProfile.CarProfileController ctrl, int id, int sort)
    {
        m_context = context;
        controller = ctrl;
        this.id = id;
        this.sort = sort;
        if (ctrl != null)
        {
            title = GetControllerCaption(controller);
            description = GetControllerDescription(controller);
            units = GetControllerUnits(controller);
            // Takes the preview value if there is one, otherwise the default. It runs through the
            // setter while m_initialized is still false.
            value = GetControllerValue(controller);
        }
        else
        {
            isLocked = true;
        }

        m_initialized = true;
    }

    /// <summary>
    /// Restores the value from the saved profile (profileInfo), not from the preview, and falls
    /// back to the controller default. The setter then writes it to the preview and dirties the
    /// context. This method reads controller.name, so it needs a non-null controller.
    /// </summary>
    public override void RevertParameter()
    {
        float savedValue;
        if (!m_context.profileInfo.controllers.TryGetValue(controller.name, out savedValue))
        {
            savedValue = GetControllerDefValue(controller);
        }

        value = savedValue;
    }

    public override void RevertToDefualt()
    {
        if (controller != null)
        {
            // Writes the default straight into the preview first. If m_value already equals the
            // default, the setter below returns early and would skip that write.
            SetControllerNormalizedValue(controller, GetControllerDefValue(controller));
            value = GetControllerDefValue(controller);
        }
    }

    /// <summary>
    /// The four toe and camber rows show a hint string taken from the context in place of the
    /// computed output value. Every other row gets an empty string.
    /// </summary>
    public string GetToeCamberVal()
    {
        if (m_context == null || controller == null)
        {
            return string.Empty;
        }

        switch (controller.name)
        {
            case "front_toe":
                return m_context.frontToeHint.value;
            case "rear_toe":
                return m_context.rearToeHint.value;
            case "front_camber":
                return m_context.frontCamberHint.value;
            case "rear_camber":
                return m_context.rearCamberHint.value;
        }

        return string.Empty;
    }

    public bool IsToeCamberItem()
    {
        if (controller == null)
        {
            return false;
        }

        string controllerName = controller.name;
        return controllerName.Equals("front_toe") || controllerName.Equals("rear_toe") ||
               controllerName.Equals("front_camber") || controllerName.Equals("rear_camber");
    }

    /// <summary>
    /// Checks the controller passed in, not this row's own. A null argument gives false.
    /// </summary>
    public bool IsCtrlNameEqualsKeyDiffType(CarProfile.CarProfileController ctrl)
    {
        return ctrl?.name.Equals("diff_type") ?? false;
    }

    public override void OnClick()
    {
        m_context.OnClick(this);
    }

    /// <summary>
    /// Typed input is offered only for numeric rows. Locked, diff_type, toe/camber and boolean rows
    /// return without opening the dialog.
    /// </summary>
    public override void OnDoubleClick()
    {
        if (controller == null || IsCtrlNameEqualsKeyDiffType(controller) || IsToeCamberItem())
        {
            return;
        }

        if (IsBoolDynoParameter(controller))
        {
            return;
        }

        UIMessageBox.ShowInputDialog(
            LocalizationKeys.dyno_input_value_text.LocalizedFormat(new object[] {title, units}),
            GetControllerOutputValue(controller, true), null, null, LocalizationKeys.Cancel.Localized(),
            x =>
            {
                if (string.IsNullOrEmpty(x))
                {
                    return;
                }

                // Spaces are stripped before parsing, which lets group-separated text such as "2
                // 500" parse. float.TryParse here uses the current culture, and text that does not
                // parse is ignored.
                x = x.Replace(" ", "");
                float parsedValue;
                if (float.TryParse(x, out parsedValue))
                {
                    // The typed number is in display units. It is converted to a normalized value
                    // and stored, then read back through value so the cached value and the output
                    // text follow it.
                    SetControllerOriginalValue(controller, parsedValue);
                    value = GetControllerValue(controller);
                    SetValue(value);
                }
            }, LocalizationKeys.Ok.Localized(), -1);
        // Runs right after ShowInputDialog returns, outside the confirm callback.
        m_context.UpdateLists();
    }

    public override int CompareTo(BaseDynoParamsItemViewModel other)
    {
        // The other sort is passed as an int?, which boxes to null when other is not a
        // DynoParamsItemViewModel. Int32.CompareTo(object) returns a positive number for null, so
        // this row sorts after such items.
        return sort.CompareTo((other as DynoParamsItemViewModel)?.sort);
    }

    /// <summary>
    /// Same write-back as the initialized path of the value setter, but it does not check for an
    /// unchanged value and does not raise onValueChanged.
    /// </summary>
    private void SetValue(float newValue)
    {
        SetControllerNormalizedValue(controller, newValue);
        outputValue = GetControllerOutputValue(controller, false);
        m_context.DirtyChanges();
    }

    private string GetControllerCaption(CarProfile.CarProfileController profileController)
    {
        return LocalizationKeys.CarProfileParameterCaption.FormatLocalized(new object[] {profileController.name});
    }

    /// <summary>
    /// Gearbox transmission controllers get no description. Every other controller uses a
    /// localization key built from its name.
    /// </summary>
    private string GetControllerDescription(CarProfile.CarProfileController profileController)
    {
        if (profileController.type == CarProfile.CarProfileControllerType.Transmission &&
            profileController.name.StartsWith("gearbox"))
        {
            return string.Empty;
        }

        return LocalizationKeys.car_profile_prm_description_.FormatLocalized(new object[] {profileController.name});
    }

    /// <summary>
    /// Group and percent controllers show "%". Otherwise the units come from the first changer's
    /// parameter, and "none" means no units. Every controller that reaches here must have at least
    /// one changer.
    /// </summary>
    private string GetControllerUnits(CarProfile.CarProfileController profileController)
    {
        if (profileController.isGroup || profileController.isPercent)
        {
            return "%";
        }

        if (profileController.changers[0].parameter.units != "none")
        {
            return LocalizationKeys.car_profile_prm_units_.FormatLocalized(new object[]
                {profileController.changers[0].parameter.units});
        }

        return string.Empty;
    }

    /// <summary>
    /// The default is the first changer's defaultValue plus its shift, mapped through EvaluatePhase
    /// into the normalized value space kept in the preview dictionary.
    /// </summary>
    private float GetControllerDefValue(CarProfile.CarProfileController profileController)
    {
        var changer = profileController.changers[0];
        return changer.EvaluatePhase(changer.defaultValue + changer.shift, false);
    }

    private float GetControllerValue(CarProfile.CarProfileController profileController)
    {
        float storedValue;
        if (!m_context.profileInfoPreview.controllers.TryGetValue(profileController.name, out storedValue))
        {
            return GetControllerDefValue(profileController);
        }

        return storedValue;
    }

    /// <summary>
    /// Adds the key on first write and overwrites it afterwards, so each controller name has at
    /// most one entry.
    /// </summary>
    public void SetControllerNormalizedValue(CarProfile.CarProfileController profileController, float normalizedValue)
    {
        if (!m_context.profileInfoPreview.controllers.ContainsKey(profileController.name))
        {
            m_context.profileInfoPreview.controllers.Add(profileController.name, normalizedValue);
            return;
        }

        m_context.profileInfoPreview.controllers[profileController.name] = normalizedValue;
    }

    /// <summary>
    /// Does the reverse of GetControllerOutputValue. Percent input is divided by 100, so 45 is
    /// stored as 0.45. Other input is divided by the first changer's multiplier and offset by its
    /// shift before EvaluatePhase. For example, 30 with multiplier 10 and shift 0.5 gives phase
    /// 3.5.
    /// </summary>
    private void SetControllerOriginalValue(CarProfile.CarProfileController profileController, float newValue)
    {
        if (profileController.isGroup || profileController.isPercent)
        {
            SetControllerNormalizedValue(profileController, newValue * 0.01f);
            return;
        }

        float phase = newValue / controller.changers[0].multiplier + controller.changers[0].shift;
        SetControllerNormalizedValue(controller, controller.changers[0].EvaluatePhase(phase, false));
    }

    /// <summary>
    /// The order of checks matters: diff_type first, then group/percent, then boolean, then the
    /// general numeric case. A controller matching more than one takes the earlier branch.
    /// </summary>
    public string GetControllerOutputValue(CarProfile.CarProfileController profileController, bool forceTrimOutput = false)
    {
        if (profileController == null)
        {
            return string.Empty;
        }

        if (IsCtrlNameEqualsKeyDiffType(profileController))
        {
            // The evaluated value is truncated to an int and cast to DiffType. The lower-case enum
            // name then fills the car_profile_diff_type key pattern.
            var diffType = (PelvaLix.DiffType) (int) profileController.changers[0]
                .EvaluateValue(GetControllerValue(profileController), false);
            return LocalizationService.Localize(string.Format(LocalizationKeys.car_profile_diff_type.KeyValue,
                diffType.ToString().ToLower()));
        }

        if (profileController.isGroup || profileController.isPercent)
        {
            // Normalized 0.456 becomes 45.6 and is formatted with "#,0" as "46".
            float percent = GetControllerValue(profileController) * 100f;
            return percent.ToString("#,0", UIUtils.numbersFormatter);
        }

        // Uses the same 0.5 threshold as the value getter, so the Yes/No text always matches what
        // value reports.
        if (IsBoolDynoParameter(profileController))
        {
            if (!(GetControllerValue(profileController) > 0.5f))
            {
                return LocalizationKeys.car_profile_prm_units_no.Localized();
            }

            return LocalizationKeys.car_profile_prm_units_yes.Localized();
        }

        var changer = profileController.changers[0];
        // Maps the normalized value through the first changer, scales it by the multiplier, and
        // formats it with the parameter's own format string.
        float evaluated = changer.EvaluateValue(GetControllerValue(profileController), false);
        string format = changer.parameter.format;
        float scaled = evaluated * changer.multiplier;
        string output = scaled.ToString(format, UIUtils.numbersFormatter);
        if (!forceTrimOutput)
        {
            return output;
        }

        // Trimming is used only for the input dialog pre-fill. If numbersFormatter uses spaces as
        // group separators, "2 500" becomes "2500".
        return output?.Replace(" ", "");
    }

    /// <summary>
    /// Looks up the parameter metadata by the first changer's parameterId in the context model.
    /// Returns false while this row has no controller.
    /// </summary>
    private bool IsBoolDynoParameter(CarProfile.CarProfileController profileController)
    {
        if (controller == null)
        {
            return false;
        }

        return m_context.model
            .GetById<DB.Meta.CarProfile.CarProfileParameterMeta>(profileController.changers[0].parameterId).isBool;
    }
}

public class DynoParamsItemView : BaseItemController<BaseDynoParamsItemViewModel>
{
    /// <summary>
    /// Scroll speed for overflowing value text, in anchored-position units per second of unscaled
    /// time. It is multiplied by Time.unscaledDeltaTime each frame.
    /// </summary>
    public const float AUTO_SCROLL_SPEED = 17f;

    [SerializeField] private Slider m_slider;
    [SerializeField] private RectTransform m_valueBorders;
    [SerializeField] private RectTransform m_outputValueRect;

    /// <summary>
    /// Set when scrolling starts, after the text has been moved so its left edge meets the frame's
    /// left edge. It is cleared again when the text fits.
    /// </summary>
    private bool m_isLeftSideAlignmentSetted;
    private UISliderChangerContext m_sliderChanger;
    /// <summary>
    /// Value table of the bound controller's first changer. It is used only to work out the slider
    /// step.
    /// </summary>
    private List<float> m_values;
    private ContextOwner m_contextOwner;

    public Property<string> title = new StringProperty();
    public Property<string> description = new StringProperty();
    public Property<string> units = new StringProperty();
    public Property<float> value = new FloatProperty();
    public Property<string> outputValue = new StringProperty();
    public Property<bool> isLocked = new BoolProperty();

    public bool enableAutoScrollValue { get; private set; }

    public ScrollDirection currentScrollDirection { get; private set; }

    /// <summary>
    /// The slider starts non-interactable. Its disabled colour is copied from the normal colour so
    /// that state does not look greyed out. The smooth-slide trait reads the child slider's value
    /// and reports changes through the same OnChangedValue as direct slider drags.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (m_slider != null)
        {
            m_slider.onValueChanged.AddListener(OnChangedValue);
            m_slider.interactable = false;
            var colors = m_slider.colors;
            colors.disabledColor = colors.normalColor;
            m_slider.colors = colors;
        }

        m_sliderChanger = GetComponentInChildren<UISliderChangerContext>();
        if (m_sliderChanger != null && m_sliderChanger.slider != null)
        {
            m_sliderChanger.AddSmoothSlideTrait(() => m_sliderChanger.slider.value, OnChangedValue);
        }

        var gameState = States.current as BaseGameState;
        if (gameState != null)
        {
            m_contextOwner = gameState.contextOwner;
        }
    }

    protected override void OnEnable()
    {
        selected.OnValueChanged += OnSliderValueChangeHandler;
        if (m_contextOwner != null)
        {
            m_contextOwner.onTopContextChanged += HandleSlidersInteractable;
        }
    }

    private void Update()
    {
        if (enableAutoScrollValue)
        {
            HandleMovingText();
        }
    }

    private void HandleMovingText()
    {
        TrySetLeftAlignment();
        ScrollToAndChangeDirectionIfNeed(currentScrollDirection);
    }

    /// <summary>
    /// Moves the text one frame and reverses direction at the extremes. With a 100-wide frame and
    /// 160-wide text, the half-widths are 50 and 80. Moving right reverses once x - 80 &gt; -50 (x
    /// &gt; 30), and moving left reverses once x + 80 &lt; 50 (x &lt; -30). The text therefore
    /// swings between about ±30 and always covers the frame.
    /// </summary>
    private void ScrollToAndChangeDirectionIfNeed(ScrollDirection direction)
    {
        if (direction == ScrollDirection.None)
        {
            return;
        }

        int sign = direction == ScrollDirection.Right ? 1 : -1;
        float previousX = m_outputValueRect.anchoredPosition.x;
        m_outputValueRect.anchoredPosition += sign * new Vector2(Time.unscaledDeltaTime * AUTO_SCROLL_SPEED, 0f);
        if (direction == ScrollDirection.Right)
        {
            // The test uses the position from before this frame's move, so the text can go one
            // step past the turning point.
            if (previousX - m_outputValueRect.rect.width / 2f > -m_valueBorders.rect.width / 2f)
            {
                currentScrollDirection = ScrollDirection.Left;
            }
        }
        else if (previousX + m_outputValueRect.rect.width / 2f < m_valueBorders.rect.width / 2f)
        {
            currentScrollDirection = ScrollDirection.Right;
        }
    }

    /// <summary>
    /// Runs once per scroll session. With x = 0, text width 160 and frame width 100 it sets x = |0
    /// - 80 + 50| = 30, which puts the text's left edge on the frame's left edge. It then starts
    /// moving left.
    /// </summary>
    private void TrySetLeftAlignment()
    {
        if (m_isLeftSideAlignmentSetted)
        {
            return;
        }

        float leftX = Mathf.Abs(m_outputValueRect.anchoredPosition.x - m_outputValueRect.rect.width / 2f -
                                -m_valueBorders.rect.width / 2f);
        m_outputValueRect.anchoredPosition = new Vector2(leftX, m_outputValueRect.anchoredPosition.y);
        m_isLeftSideAlignmentSetted = true;
        currentScrollDirection = ScrollDirection.Left;
    }

    /// <summary>
    /// Scrolling is needed only when the text rect is wider than the frame. When text that was
    /// scrolling stops overflowing, it is re-centred and the alignment flag is cleared, so the next
    /// overflow realigns from the left.
    /// </summary>
    private void InitIfNeedValueBlockMoving()
    {
        float bordersWidth = m_valueBorders.rect.width;
        bool needMoving = m_outputValueRect.rect.width > bordersWidth;
        if (enableAutoScrollValue && !needMoving)
        {
            m_outputValueRect.anchoredPosition = new Vector2(0f, m_outputValueRect.anchoredPosition.y);
            currentScrollDirection = ScrollDirection.None;
            m_isLeftSideAlignmentSetted = false;
        }

        enableAutoScrollValue = needMoving;
    }

    /// <summary>
    /// Despite its name, this runs when the row's selected state changes. Only a selected row
    /// listens for the L2/R2 hotkeys and has an interactable slider.
    /// </summary>
    private void OnSliderValueChangeHandler()
    {
        if (selected.value)
        {
            StartListenerHotKeys();
        }

        m_slider.interactable = selected.value;
    }

    /// <summary>
    /// While a dialog context is on top, every row's slider is locked, for example while the dyno
    /// input dialog is open.
    /// </summary>
    private void HandleSlidersInteractable(BaseContext context)
    {
        if (m_contextOwner == null)
        {
            return;
        }

        m_slider.interactable = !(m_contextOwner.topContext is UIBaseDialogContext);
    }

    /// <summary>
    /// Removes the two handlers added in OnEnable, so a disabled row gets no selection or context
    /// events.
    /// </summary>
    protected override void OnDisable()
    {
        selected.OnValueChanged -= OnSliderValueChangeHandler;
        if (m_contextOwner != null)
        {
            m_contextOwner.onTopContextChanged -= HandleSlidersInteractable;
        }
    }

    /// <summary>
    /// Called both when a row is bound and after every slider change through OnChangedValue.
    /// Everything here must therefore be safe to repeat.
    /// </summary>
    public override void SetItem(BaseDynoParamsItemViewModel newItem)
    {
        base.SetItem(newItem);
        if (newItem == null)
        {
            return;
        }

        var paramsItem = newItem as DynoParamsItemViewModel;
        if (paramsItem != null)
        {
            value.value = paramsItem.value;
            // Toe and camber rows show the context hint instead of the formatted value.
            outputValue.value = paramsItem.IsToeCamberItem() ? paramsItem.GetToeCamberVal() : paramsItem.outputValue;
            if (paramsItem.IsCtrlNameEqualsKeyDiffType(paramsItem.controller))
            {
                // The handler is removed before it is added, so repeated SetItem calls leave
                // exactly one subscription.
                paramsItem.onValueChanged -= SliderDiscretization;
                paramsItem.onValueChanged += SliderDiscretization;
            }

            if (m_slider != null)
            {
                // Setting the slider can raise onValueChanged and re-enter OnChangedValue. Unity's
                // Slider does not re-broadcast a value it already holds, and the model ignores
                // unchanged values, so the loop stops.
                m_slider.value = paramsItem.value;
            }

            title.value = paramsItem.title;
            description.value = paramsItem.description;
            units.value = paramsItem.units;
            isLocked.value = paramsItem.isLocked;

            // The step is recalculated only for the selected row, because only that row responds
            // to the hotkeys.
            if (selected.value && m_sliderChanger != null)
            {
                // Fallback step when the controller has fewer than two table values.
                float step = 0.008f;
                m_values = paramsItem.controller?.changers[0]?.values;
                if (m_values != null && m_values.Count >= 2)
                {
                    var changer = paramsItem.controller.changers[0];
                    float minValue = m_values[0] * changer.multiplier;
                    float maxValue = m_values[m_values.Count - 1] * changer.multiplier;
                    float changerStep = changer.step * changer.multiplier;
                    if (changerStep != 0f)
                    {
                        // Converts the changer's own step to a fraction of the displayed range.
                        // For values 0..10, multiplier 1 and step 0.5, the step is 0.5 / 10 =
                        // 0.05.
                        step = changerStep / (maxValue - minValue);
                    }
                    else if (m_values.Count > 2 || paramsItem.controller.name == "turbo_charged")
                    {
                        // A step of 0 with more than two table values, or a turbo_charged row,
                        // moves one table entry per step. Five values give a step of 0.25.
                        step = 1f / (m_values.Count - 1);
                    }
                    else
                    {
                        // For a two-value table with no step, one step is one unit of the last
                        // shown decimal place. A range of 2 with format F2 gives 200 units and a
                        // step of 0.005.
                        float range = maxValue - minValue;
                        if (changer.parameter.format == "F2")
                        {
                            range *= 100f;
                        }
                        else if (changer.parameter.format == "F1")
                        {
                            range *= 10f;
                        }

                        step = 1f / range;
                    }
                }

                if (m_sliderChanger.smoothSlideTrait != null)
                {
                    m_sliderChanger.smoothSlideTrait.step = step;
                }
            }
        }
        else
        {
            // Toggle rows have no units and a step of 1, so one step goes across the whole range.
            var toggleItem = newItem as CustomToggleDynoParamsItemViewModel;
            if (toggleItem != null)
            {
                title.value = toggleItem.title;
                description.value = toggleItem.description;
                units.value = string.Empty;
                if (selected.value && m_sliderChanger != null && m_sliderChanger.smoothSlideTrait != null)
                {
                    m_sliderChanger.smoothSlideTrait.step = 1f;
                }

                outputValue.value = toggleItem.outputValue;
                if (m_slider != null)
                {
                    m_slider.value = toggleItem.value;
                }
            }
        }

        // Run last, after the new text is bound, so the overflow check measures the current value
        // text.
        InitIfNeedValueBlockMoving();
    }

    public void StartListenerHotKeys()
    {
        m_sliderChanger?.StartListenKeys(GameInput.ActionType.NavAdditionalPrevBtnL2,
            GameInput.ActionType.NavAdditionalNextBtnR2, false);
    }

    /// <summary>
    /// Both IncValue and DecValue need m_sliderChanger and its smoothSlideTrait to exist.
    /// </summary>
    public void IncValue()
    {
        m_sliderChanger.smoothSlideTrait.IncValue();
    }

    public void DecValue()
    {
        m_sliderChanger.smoothSlideTrait.DecValue();
    }

    public override void OnClick()
    {
        m_item?.OnClick();
    }

    public override void OnUpMouse()
    {
        m_item?.OnUpMouse();
    }

    /// <summary>
    /// Ignored unless the row is selected, so slider writes made while binding unselected rows do
    /// not reach the model. The model is updated and then re-bound, which refreshes the text, the
    /// step and the scrolling state.
    /// </summary>
    public void OnChangedValue(float newValue)
    {
        if (!selected.value)
        {
            return;
        }

        if (m_item != null && m_slider != null)
        {
            m_item.value = newValue;
            SetItem(m_item);
        }
    }

    /// <summary>
    /// Snaps the slider to multiples of 1/values[1]. With values[1] = 3, a value of 0.4 becomes
    /// round(1.2) / 3 ≈ 0.333. Setting the slider feeds the snapped value back through
    /// OnChangedValue.
    /// </summary>
    private void SliderDiscretization(DynoParamsItemViewModel dynoParamsItemViewModel)
    {
        float divisions = dynoParamsItemViewModel.controller.changers[0].values[1];
        float discreteValue = Mathf.RoundToInt(dynoParamsItemViewModel.value * divisions) / divisions;
        m_slider.value = discreteValue;
    }

    public enum ScrollDirection
    {
        None = 0,
        Left = 1,
        Right = 2,
    }
}

public class DynoParamsList : ListView<BaseDynoParamsItemViewModel, DynoParamsItemView>
{
    public override int selectedIndex
    {
        // The getter returns the stored index directly, and the setter still goes through the base
        // class logic.
        get => m_selectedIndex;
        set => base.selectedIndex = value;
    }
}
