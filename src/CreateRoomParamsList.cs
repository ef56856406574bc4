/*
 * List view pairing BaseListSettingsItem data with BaseSettingsItemController rows.
 */
using RSDesigner.Multiplayer;

public class CreateRoomParamsList : ListView<BaseListSettingsItem, BaseSettingsItemController> { }
