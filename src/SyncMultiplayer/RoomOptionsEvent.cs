using System.Collections.Generic;

namespace SyncMultiplayer
{
    /// <summary>
    /// The room variables of the current room changed; changedProps holds the changed variable names.
    /// </summary>
    public delegate void RoomOptionsEvent(SmartfoxRoomClient client, SmartfoxRoomOptions options, HashSet<string> changedProps);
}
