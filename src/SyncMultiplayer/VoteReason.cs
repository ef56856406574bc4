namespace SyncMultiplayer
{
    /// <summary>
    /// Reason of a kick/ban vote: the index of the reason button (UIVoteContext), sent by name with the vote.
    /// None when no reason applies (no button chosen).
    /// </summary>
    public enum VoteReason
    {
        None = -1,
        Cheating = 0,
        Griefing = 1,
        Livery = 2
    }
}
