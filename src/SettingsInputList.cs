using Binding;
using Binding.Base;
using UnityEngine;

/// <summary>
/// Контроллер для списка настроек ввода
/// </summary>
public class SettingsInputList : ListView<InputSettingsListItem, InputSettingsItemController>
{
}
