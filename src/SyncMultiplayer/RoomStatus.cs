namespace SyncMultiplayer
{
    /// <summary>
    /// The subroom stages a waiting player cares about: from Started on he can't leave, from Finished on the
    /// room is over.
    /// </summary>
    public static class RoomStatus
    {
        public const SubroomState Started = SubroomState.Race;

        public const SubroomState Finished = SubroomState.Finished;
    }
}
