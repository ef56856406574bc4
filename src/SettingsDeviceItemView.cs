/*
 * View for one input-device row. SetItem copies the device view model's name, type and
 * active-state flags into bound properties, and OnMissClick forwards to the view model.
 */
using Binding;
using Binding.Base;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Контроллер айтема для активных устройств
/// </summary>
public class SettingsDeviceItemView : BaseItemController<SettingsDeviceItemViewModel>
{
    public Property<string> deviceName = new StringProperty();
    public Property<string> deviceType = new StringProperty();

    public Property<bool> deviceActived = new BoolProperty();
    public Property<bool> fxActive = new BoolProperty();
    public Property<bool> fxDisabled = new BoolProperty();

    public Property<bool> showDeviceType = new BoolProperty();

    public override void SetItem(SettingsDeviceItemViewModel newItem)
    {
        base.SetItem(newItem);
        // A null item leaves the previous values shown.
        if (newItem == null)
        {
            return;
        }
        deviceName.value = newItem.deviceName;
        deviceType.value = newItem.deviceType;
        deviceActived.value = newItem.deviceActived;
        fxActive.value = newItem.fxActive;
        fxDisabled.value = newItem.fxDisabled;
        // The type line is shown for every item that is set.
        showDeviceType.value = true;
    }

    public void OnMissClick()
    {
        m_item.OnMissClick();
    }
}
