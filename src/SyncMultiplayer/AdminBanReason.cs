namespace SyncMultiplayer
{
    /// <summary>
    /// Restrictions an administrator put on a player; the server lists their names in the user variable "rt"
    /// (SmartfoxPlayerProperties.BAN_REASON_TYPE) with the end time in "rte".
    /// </summary>
    public enum AdminBanReason
    {
        // no multiplayer at all
        ACCESS_MP,
        // no cross-platform rooms
        ACCESS_CROSS_MP,
        // the player's liveries are not shown to others
        ACCESS_LIVERY
    }
}
