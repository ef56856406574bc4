using System;

namespace SyncMultiplayer
{
    /// <summary>
    /// Why a room can't be joined (NetworkGame.GetJoinFlag); no bit set means the room may be joined.
    /// </summary>
    [Flags]
    public enum JOIN_FLAG
    {
        NONE = 0,
        ALLOW = NONE,
        EMPTY_V = 1 << 0,
        WRONG_V = 1 << 1,
        CROSS_DISABLE = 1 << 2,
        WRONG_TRACK = 1 << 3
    }
}
