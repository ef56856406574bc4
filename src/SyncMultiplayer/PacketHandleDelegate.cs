namespace SyncMultiplayer
{
    /// <summary>
    /// Handler of a room packet of one PacketId, called with the player who sent it.
    /// </summary>
    public delegate void PacketHandleDelegate(NetworkPlayer sender, SmartfoxDataPackage data);
}
