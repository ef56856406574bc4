namespace SyncMultiplayer
{
    /// <summary>
    /// Why a driver was disqualified from a run (XDS sectors, subroom races). Unknown and None both mean
    /// "not disqualified". The names read as localisation keys (xds_rsn_*) and are sent by name in the results.
    /// </summary>
    public enum DisqualifyReason
    {
        Unknown = 0,
        None = Unknown,

        TimedOut,
        PlayerOut,
        BadConnection,
        RaceStopped,
        MissedCheckpoint,
        StartFailed,
        ReverseDrive,
        CriticalAngle,
        LostRoadContact,
        LowSpeed,
        FirstSectorMinSpeed,
        DragonFirstSectorMinSpeed,
        CarCollide,
        ChaserCarCollide,
        Overtaking,
        InitiationFailed,
        InitiationFailedByAngle,
        InitiationIgnored,
        NoDrift,
        DriftSpin,
        CounterDriftSpin,
        OppositeDrift,
        SideChange,
        BadClipZone,
        BrakeUse,
        AccelerateUse
    }
}
