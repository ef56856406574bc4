namespace SyncMultiplayer
{
    /// <summary>
    /// A packet handler that MasterPacketsHandlerSystem creates by itself (any class implementing this with a
    /// parameterless constructor) and subscribes to its OpCode.
    /// </summary>
    public interface ISingleMasterPacketAutoHandler
    {
        PacketId OpCode { get; }

        void Handle(NetworkPlayer sender, SmartfoxDataPackage data);
    }
}
