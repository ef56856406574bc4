namespace SyncMultiplayer
{
    /// <summary>
    /// What a room vote decides; sent as its byte value ("vc") with the vote command.
    /// </summary>
    public enum VoteType : byte
    {
        Kick = 0,
        Ban = 1,
        Map = 2,
        Night = 3,
        Light = 4
    }
}
