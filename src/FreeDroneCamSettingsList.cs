/// <summary>
/// A list view with no additions, showing settings items in their settings item controllers.
/// </summary>
public class FreeDroneCamSettingsList : ListView<BaseListSettingsItem, BaseSettingsItemController>
{
}
