/*
 * Drives the rows of the input bindings settings screen. Each InputSettingsListItem wraps one
 * GameInput.Action and picks the first active bind that matches the device being edited. It copies
 * that bind into a BindData, which also tracks axis range, inversion, calibration and a row index
 * for navigation. InputSettingsItemController shows the item's title, element name and sprite. It
 * passes polling, clearing, calibration and axis choice on to the item, and the item passes them
 * to UIInputBindsSettingsContext. After a bind changes, the context's UpdateItems refreshes the
 * rows.
 */
using Binding;
using Binding.Base;
using Rewired;
using GameInput;
using Rewired.Interfaces;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class BindData
{
    public GameInput.Action action;
    public GameInput.BindElement baseElement;
    public GameInput.BindButtonElement elementButton;
    public GameInput.BindAxisElement elementAxis;

    public bool invert;
    public float minAxis;
    public float maxAxis;
    public float currentAxis;
    public float currentNormalizedAxis;
    public bool calibrationMode;
    public bool setPropsMode;

    /// <summary>
    /// Starts at -1. NavigateDown and NavigateUp move it through the sub-rows of one binding and
    /// report when focus leaves the block.
    /// </summary>
    public int indexNavigate = -1;

    /// <summary>
    /// Writes the edited range into the axis element scaled by 0.001, so 500 becomes 0.5. It does
    /// nothing in setPropsMode or for a button bind.
    /// </summary>
    public void UpdateAxisMinMax()
    {
        if (setPropsMode) return;
        if (elementAxis != null)
        {
            elementAxis.minValue = minAxis * .001f;
            elementAxis.maxValue = maxAxis * .001f;
        }
    }

    public void OnActionInvertAxisPressDown()
    {
        if (setPropsMode) return;
        if (elementAxis != null)
        {
            invert = !invert;
            elementAxis.invert = invert;
        }
    }

    /// <summary>
    /// An axis bind has three sub-rows. Starting from -1, the calls return false at 0, 1 and 2 and
    /// true at 3. A button bind has one sub-row: false at 0 and true at 1.
    /// </summary>
    public bool NavigateDown()
    {
        if (elementAxis != null)
        {
            indexNavigate++;
            if (indexNavigate > 2)
            {
                return true;
            }
        }
        else
        {
            indexNavigate++;
            if (indexNavigate >= 1)
            {
                return true;
            }
        }

        return false;
    }

    public bool NavigateUp()
    {
        indexNavigate--;
        return indexNavigate < 0;
    }
}

public class InputSettingsItemController : BaseItemController<InputSettingsListItem>
{
    public Property<string> title = new StringProperty();

    public Property<string> bindingName = new StringProperty();

    public Property<Sprite> bindingSprite = new SpriteProperty();

    public Property<int> selectedIndex = new IntProperty(-1);

    public Property<bool> mouseAdditional = new BoolProperty(false);
    public Property<bool> standaloneBuild = new BoolProperty(false);

    public Property<bool> showBindingSprite = new BoolProperty(false);

    public readonly Property<bool> isAxisBind = new BoolProperty();

    private SettingsInputList m_controllerInput;

    /// <summary>
    /// Cast from the owning list once and then cached. It stays null if the owner is not a
    /// SettingsInputList.
    /// </summary>
    public SettingsInputList controllerInput
    {
        get
        {
            if (m_controllerInput == null && m_controller != null)
                m_controllerInput = m_controller as SettingsInputList;
            return m_controllerInput;
        }
    }


    protected override void Start()
    {
        base.Start();
        standaloneBuild.value = true;
    }

    public override void SetItem(InputSettingsListItem newItem)
    {
        base.SetItem(newItem);
        if (newItem == null) return;
        this.title.value = newItem.title;
        this.bindingName.value = newItem.GetElementName();
        var foundBindSprite = Binding.Components.ActionElementBinding.GetSpriteBindElement(newItem.GetElement());
        this.bindingSprite.value = foundBindSprite;
        showBindingSprite.value = foundBindSprite != null;
        // Marks the row as extra mouse binding when the device being edited is the mouse.
        mouseAdditional.value = m_item.context.controller.type == ControllerType.Mouse;
        isAxisBind.value = m_item.bind?.elementAxis != null;
    }

    /// <summary>
    /// Points the list's selection at this row before polling starts.
    /// </summary>
    public void PollBind()
    {
        if (m_item != null)
        {
            if (controllerInput != null)
            {
                controllerInput.selectedIndex = this.index;
            }
            m_item.PollBind();
        }
    }

    public void ShowCalibration()
    {
        m_item?.ShowCalibration();
    }

    public void ClearBind()
    {
        m_item?.ClearBind();
    }

    public override void OnClick()
    {
        base.OnClick();
    }

    public override void OnDoubleClick()
    {
        base.OnDoubleClick();
        PollBind();
    }

    public void ShowAxis()
    {
        m_item?.ShowAxis();
    }
}

public class InputSettingsListItem : BaseListItem

{
    public UIInputBindsSettingsContext context;
    public GameInput.Action action;

    public string title;

    public ButtonDisplayMode m_flags;

    public BindData bind;

    public bool updatedNames;

    /// <summary>
    /// The title is localized from the input_action_ key with the lower-cased action title added.
    /// The matching bind is resolved straight away.
    /// </summary>
    public InputSettingsListItem(UIInputBindsSettingsContext context, GameInput.Action action, string title,
        ButtonDisplayMode displayMode = ButtonDisplayMode.ALL)
    {
        this.context = context;
        this.action = action;
        this.title = LocalizationKeys.input_action_.AddLocalized(title.ToLower());
        m_flags = displayMode;
        UpdateBindsName();
    }

    public GameInput.BindElement GetElement()
    {
        return bind?.baseElement;
    }

    public string GetElementName()
    {
        GameInput.BindElement bindElement = GetElement();
        if (bindElement == null)
        {
            return "";
        }

        string bindName = bindElement.elementId;
        return bindName;
    }

    /// <summary>
    /// Clears the current bind, then takes the first displayable active bind on a matching device.
    /// A non-keyboard context needs the same controller type and hardware identifier, while the
    /// keyboard context accepts keyboard or mouse binds. If nothing matches, bind stays null.
    /// updatedNames is set only when the action has at least one active bind.
    /// </summary>
    public void UpdateBindsName()
    {
        bind = null;
        if (action.activeBinds.Count == 0)
        {
            return;
        }

        foreach (GameInput.BindElement bind in action.activeBinds)
        {
            if (!IsBindDisplayable(bind))
            {
                continue;
            }

            var controller = bind.deviceInfo.rewiredController;

            if (context.controller.type != ControllerType.Keyboard)
            {
                if (controller.type != context.controller.type)
                {
                    continue;
                }

                if (controller.hardwareIdentifier != context.controller.hardwareIdentifier)
                {
                    continue;
                }
            }
            else
            {
                if (controller.type != ControllerType.Mouse && controller.type != ControllerType.Keyboard)
                {
                    continue;
                }
            }

            var axis = bind as GameInput.BindAxisElement;
            // The editing state starts from the element's own inversion and range. Button binds
            // get false and zeros.
            this.bind = new BindData()
            {
                action = action,
                baseElement = bind,
                elementButton = bind as GameInput.BindButtonElement,
                elementAxis = axis,
                calibrationMode = false,
                currentAxis = 0,
                currentNormalizedAxis = 0,
                invert = axis != null && axis.invert,
                minAxis = axis != null ? axis.minValue : 0,
                maxAxis = axis != null ? axis.maxValue : 0
            };
            break;
        }

        updatedNames = true;
    }

    /// <summary>
    /// Does something only for axis binds. Switching calibration on zeroes the element's range, and
    /// switching it off goes through CancelCalibration.
    /// </summary>
    public void Calibration()
    {
        if (bind?.elementAxis != null)
        {
            bind.calibrationMode = !bind.calibrationMode;
            if (bind.calibrationMode)
            {
                bind.elementAxis.minValue = 0;
                bind.elementAxis.maxValue = 0;
            }
            else
            {
                CancelCalibration();
            }
        }
    }

    public bool CancelCalibration()
    {
        bool res = false;
        if (bind != null && bind.calibrationMode)
        {
            bind.calibrationMode = false;
            res = true;
        }

        return res;
    }

    public bool IsCalibration()
    {
        return bind != null && bind.calibrationMode;
    }

    /// <summary>
    /// Non-button binds are always shown. For actions with a Full value type, a button bind on the
    /// negative or positive half is hidden when the matching EXCLUDE flag is set.
    /// </summary>
    private bool IsBindDisplayable(GameInput.BindElement bind)
    {
        var buttonElement = bind as GameInput.BindButtonElement;

        if (buttonElement == null)
        {
            return true;
        }

        if (this.action.valueType == GameInput.ActionValueType.Full)
        {
            if ((this.m_flags & ButtonDisplayMode.EXCLUDE_NEGATIVE) != 0 && buttonElement.bindType == GameInput.BindButtonType.Negative)
            {
                return false;
            }

            if ((this.m_flags & ButtonDisplayMode.EXCLUDE_POSITIVE) != 0 &&
                buttonElement.bindType == GameInput.BindButtonType.Positive)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// A mouse button that is down when polling starts is bound at once. Otherwise the context's
    /// own polling waits for input.
    /// </summary>
    public void PollBind()
    {
        ControllerPollingInfo info = ReInput.controllers.polling.PollControllerForFirstButtonDown(ControllerType.Mouse, ReInput.controllers.Mouse.id);
        if (info.success)
        {
            context.TryBind(this, info);
        }
        else
        {
            context.PollItem(this);
        }
    }

    public void ShowCalibration()
    {
        context?.ShowCalibrationDialog(this);
    }

    public void ClearBind()
    {
        context?.ClearItem(this);
    }

    /// <summary>
    /// A row that excludes the positive half shows the negative half.
    /// </summary>
    public bool IsNegative()
    {
        return (m_flags & ButtonDisplayMode.EXCLUDE_POSITIVE) != 0;
    }

    public void ShowAxis()
    {
        // A null choice from the axis dialog changes nothing. A choice with no device binds to the
        // controller being edited. After the bind is set, every row is refreshed.
        UISelectAxisContext.Show(context.owner, context.controller, (x) =>
        {
            if (x == null) return;
            var device = x.device;
            if (device == null)
            {
                device = context.controller;
            }

            InputManager.instance.SetBind(device, ControllerElementType.Axis, action, x.title, false);
            context.UpdateItems();
        });
    }
}
