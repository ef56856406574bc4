using System.Collections.Generic;
using Sfs2X.Entities;

namespace SyncMultiplayer
{
    /// <summary>
    /// The variables of a user changed; changedProps holds the changed variable names.
    /// </summary>
    public delegate void UserVariablesUpdate(SmartfoxRoomClient client, SFSUser user, HashSet<string> changedProps);
}
