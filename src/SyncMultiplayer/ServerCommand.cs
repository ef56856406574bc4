using Sfs2X.Entities.Data;

namespace SyncMultiplayer
{
    /// <summary>
    /// A command of the server's room extension (ping answer, votes, room knowledge...).
    /// </summary>
    public delegate void ServerCommand(string cmd, ISFSObject parameters);
}
