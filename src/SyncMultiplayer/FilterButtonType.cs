namespace SyncMultiplayer
{
    /// <summary>
    /// Filter buttons of the room list (LobbyFilterState, saved in prefs.globals.lobbyFilterState).
    /// </summary>
    public enum FilterButtonType
    {
        DriftMode,
        TimeAttack,
        ClippingPoints,
        Collisions,
        Vote,
        NightMode,
        Password,
        FullRoom,
        Friends
    }
}
