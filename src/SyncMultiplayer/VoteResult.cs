namespace SyncMultiplayer
{
    /// <summary>
    /// Outcome of a room vote ("vr" of the vote-finished command). The server decides by majority, so a "yes" is
    /// always the popular one.
    /// </summary>
    public enum VoteResult
    {
        no = 0,
        yes = 1,
        YesPopular = yes
    }
}
