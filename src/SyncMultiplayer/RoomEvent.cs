namespace SyncMultiplayer
{
    /// <summary>
    /// A room was joined, added to or removed from the list, seen through the client that reported it.
    /// </summary>
    public delegate void RoomEvent(SmartfoxRoomClient client, SmartfoxRoom room);
}
