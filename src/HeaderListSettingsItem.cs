/// <summary>
/// Marker settings item; BaseSettingsItemController shows it in mode 2 with settings disabled.
/// </summary>
public class HeaderListSettingsItem : BaseListSettingsItem
{
}
