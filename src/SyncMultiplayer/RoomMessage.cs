using Sfs2X.Entities;

namespace SyncMultiplayer
{
    /// <summary>
    /// A packet from a user of the current room (null sender when he is not in the room any more).
    /// </summary>
    public delegate void RoomMessage(SFSUser sender, SmartfoxDataPackage data);
}
