/*
 * List item describing one Rewired controller for the input settings screen. The constructor looks
 * up its meta info, sets the type and name text, and reads whether it is the current steering or
 * force-feedback device. OnMissClick asks the settings context to show the controller's bindings.
 */
using UnityEngine;

public class SettingsDeviceItemViewModel : BaseListItem
{
    private UIInputSettingsContext m_context;
    public GameInput.ControllerMetaInfo device { get; private set; }

    public string deviceName { get; private set; }
    public string deviceType { get; set; }

    public bool deviceActived { get; set; }
    public bool fxActive { get; set; }
    public bool fxDisabled { get; set; }

    public SettingsDeviceItemViewModel(UIInputSettingsContext context, Rewired.Controller controller)
    {
        m_context = context;
        device = GameInput.ControllerMetaInfoManager.GetMetaInfo(controller);
        // Keyboard entries read 'Keyboard/Mouse'; other controllers use the meta info's device
        // type.
        if (controller.type == Rewired.ControllerType.Keyboard)
        {
            deviceType = controller.type.ToString() + "/" + Rewired.ControllerType.Mouse.ToString();
        }
        else
        {
            deviceType = device.deviceType.ToString();
        }

        // The name is set after the type because DualShock 4 and DualSense pads overwrite the type
        // with 'controller'.
        UpdateDeviceName();
        UpdateDeviceState();
    }

    public void UpdateDeviceState()
    {
        // Compares by reference against the input manager's current devices, so call again after
        // either device changes.
        deviceActived = GameInput.InputManager.instance.CurSteeringDevice == device;
        fxActive = GameInput.InputManager.instance.CurFXDevice == device;
        fxDisabled = device.disableFFB;
    }

    public void UpdateDeviceName()
    {
        deviceName = device.name;
        if (device.rewiredController.GetExtension<Rewired.ControllerExtensions.IDualShock4Extension>() != null)
        {
            deviceName = LocalizationKeys.ps4_dualshock_gamepad_name.Localized();
            deviceType = "controller";
        }

        if (device.rewiredController.GetExtension<Rewired.ControllerExtensions.DualSenseExtension>() != null)
        {
            deviceName = LocalizationKeys.ps5_dualsense_gamepad_name.Localized();
            deviceType = "controller";
        }
    }

    public override void OnClick()
    {
        base.OnClick();
    }

    public void OnMissClick()
    {
        m_context.ShowBinds(device.rewiredController);
    }
}
