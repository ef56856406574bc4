namespace SyncMultiplayer
{
    /// <summary>
    /// An event of the SmartFox client itself (SmartfoxRoomClient.JoinedLobby).
    /// </summary>
    public delegate void ClientEvent(SmartfoxClient client);
}
