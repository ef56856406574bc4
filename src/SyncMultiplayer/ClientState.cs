namespace SyncMultiplayer
{
    /// <summary>
    /// Connection state of a SmartFox client (SmartfoxClient.State), from not connected to joined in a room.
    /// </summary>
    public enum ClientState
    {
        // nothing started yet, or the connection/login failed: the client may connect (again)
        None = 0,
        Uninitialized = None,

        StartedConnection,
        ConnectedToGameserver,
        Authenticated,
        JoinedLobby,
        Joined,
        Disconnecting,
        Disconnected
    }
}
