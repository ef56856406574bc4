namespace SyncMultiplayer
{
    /// <summary>
    /// An error the server answered (login, join, create room, socket) with its SmartFox error code.
    /// </summary>
    public delegate void ErrorDelegate(short code, string message);
}
