namespace SyncMultiplayer
{
    /// <summary>
    /// SmartfoxRoomClient.InternalError: an error the SmartFox client logged.
    /// </summary>
    public delegate void InternalErrorReport(string message);
}
