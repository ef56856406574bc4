using Sfs2X.Entities;

namespace SyncMultiplayer
{
    /// <summary>
    /// A user entered or left the current room.
    /// </summary>
    public delegate void PlayerEvent(User user);
}
