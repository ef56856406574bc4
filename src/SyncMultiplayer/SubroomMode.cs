namespace SyncMultiplayer
{
    /// <summary>
    /// Kind of competition of a subroom. The names read as localisation keys (network_room_mode_*, room_desc_*)
    /// and icon names; TeamDrift, DriftDuel, FreeXDS and Freeride are the colour groups of the HUD
    /// (UIRaceNetworkModeContext.subroomColor) for Tandem, ClippingDuel, XDS and Challenge.
    /// </summary>
    public enum SubroomMode : byte
    {
        Challenge = 0,
        TimeAttack = 1,
        ClippingDuel = 2,
        XDS = 3,
        Tandem = 4,
        TandemXDS = 5,
        // only shows the chosen track point to the creator (championship mode)
        ShowTrack = 6,

        // colour groups: declared after the modes, so that a mode's name (ToString) stays its own
        TeamDrift = Tandem,
        DriftDuel = ClippingDuel,
        FreeXDS = XDS,
        Freeride = Challenge
    }
}
