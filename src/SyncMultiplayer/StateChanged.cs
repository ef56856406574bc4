namespace SyncMultiplayer
{
    /// <summary>
    /// SmartfoxRoomClient.StateChanged: the connection state went from one ClientState to another.
    /// </summary>
    public delegate void StateChanged(ClientState previousState, ClientState newState);
}
