namespace SyncMultiplayer
{
    /// <summary>
    /// Run of a tandem subroom; rooms of the other modes stay at None.
    /// </summary>
    public enum TandemState
    {
        None = 0,
        Unknown = None,
        FirstRace = 1,
        SecondRace = 2
    }
}
