namespace SyncMultiplayer
{
    /// <summary>
    /// The room settings flags that allow the HUD actions of a room (UIRaceNetworkFreerideModeContext):
    /// competitions can be created and joined when the room allows any kind of competition, and votes when it
    /// allows votes.
    /// </summary>
    public static class RoomServerSettings
    {
        public const RoomData.RoomSettingFlags None = RoomData.RoomSettingFlags.NONE;

        // the kinds of competition: drift challenges, time attacks, XDS/tandems/clipping duels
        public const RoomData.RoomSettingFlags CreateRoom = RoomData.RoomSettingFlags.DRIFT_ALLOWED;
        public const RoomData.RoomSettingFlags JoinRoom = RoomData.RoomSettingFlags.TIME_ALLOWED;
        public const RoomData.RoomSettingFlags KickCreatedRooms = RoomData.RoomSettingFlags.CLIPPING_DUEL_ALLOWED;

        public const RoomData.RoomSettingFlags Vote = RoomData.RoomSettingFlags.VOTE_ALLOWED;
    }
}
