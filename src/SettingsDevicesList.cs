using Binding;
using Binding.Base;
using UnityEngine;

/// <summary>
/// Контроллер для списка устройств ввода
/// </summary>
public class SettingsDevicesList : ListView<SettingsDeviceItemViewModel, SettingsDeviceItemView>
{
}
