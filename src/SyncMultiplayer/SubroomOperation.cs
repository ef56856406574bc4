namespace SyncMultiplayer
{
    /// <summary>
    /// Operation of a subroom packet (key "1", sent as a byte) and of the local subroom events
    /// (NetGameSubroomsSystem.onSubroomOperation).
    /// </summary>
    public enum SubroomOperation : byte
    {
        Spawn = 0,
        Destroy = 1,
        Join = 2,
        Leave = 3,
        RequestJoin = 4,
        RequestJoinNegative = 5,
        StartRace = 6,
        RaceResult = 7,
        ChangeRoomID = 8,
        ConfirmReadyToStart = 9,
        OtherFinished = 10,
        LocalFinished = 11,
        JoinerReady = 12,
        ShowResults = 13
    }
}
