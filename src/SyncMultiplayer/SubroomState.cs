namespace SyncMultiplayer
{
    /// <summary>
    /// Stage of a subroom (a competition inside a room), in the order a race goes through them, so that
    /// "state &lt; X" / "state &gt;= X" read as "before / from stage X on". Several names stand for one stage;
    /// the first of them is its name (ToString).
    /// </summary>
    public enum SubroomState
    {
        // a new room: open, waiting for players to join (its track point is the one to show)
        WaitingPlayers = 0,
        None = WaitingPlayers,
        Lobby = WaitingPlayers,
        Unready = WaitingPlayers,
        fill1 = WaitingPlayers,

        // full or out of waiting time: closed to joiners, waiting for everyone to be ready and the creator to start
        WaitingStart = 1,
        Ready = WaitingStart,
        Active = WaitingStart,

        // countdown and race: the track point must not change any more
        Race = 2,
        Start = Race,
        drift = Race,

        // local finish: waiting for the results of the others
        WaitingResults = 3,

        // tandem: first run over, waiting for the run with swapped places
        WaitingSecondRace = 4,

        // results validated, the room is destroyed
        Finished = 5,
        point1 = Finished
    }
}
