namespace SyncMultiplayer
{
    /// <summary>
    /// Kind of a room packet (SmartfoxDataPackage key "0"), by which MasterPacketsHandlerSystem routes it.
    /// </summary>
    public enum PacketId : byte
    {
        // must stay 0: subroom packets are built as new SmartfoxDataPackage((byte)PacketId.Subroom)
        Subroom = 0,
        Headlights = 2,
        Controls = 10
    }
}
