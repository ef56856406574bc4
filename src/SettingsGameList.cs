/*
 * List view pairing settings list items with their item controllers, adding no behaviour.
 */
using Binding;
using Binding.Base;
using UnityEngine;

public class SettingsGameList : ListView<BaseListSettingsItem, BaseSettingsItemController>
{

}
