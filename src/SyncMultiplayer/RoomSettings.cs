namespace SyncMultiplayer
{
    /// <summary>
    /// The room settings flags that allow each kind of subroom (UICreateCompetitionContext): the competitions
    /// are offered only when the room's RoomData.RoomSettingFlags have them.
    /// </summary>
    public static class RoomSettings
    {
        // drift challenges
        public const RoomData.RoomSettingFlags challenge = RoomData.RoomSettingFlags.DRIFT_ALLOWED;

        // time attack
        public const RoomData.RoomSettingFlags timeAttack = RoomData.RoomSettingFlags.TIME_ALLOWED;

        // XDS, tandems and clipping duels
        public const RoomData.RoomSettingFlags xds = RoomData.RoomSettingFlags.CLIPPING_DUEL_ALLOWED;

        // voting in the room
        public const RoomData.RoomSettingFlags brotherhood = RoomData.RoomSettingFlags.VOTE_ALLOWED;
    }
}
