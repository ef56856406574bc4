/*
 * Groups room settings as combinable bit flags stored in one byte.
 */
using System;

public class RoomVirtualItem
{
    [Flags]
    public enum RoomSettingFlags : byte
    {
        NONE = 0,
        DRIFT_ALLOWED = 1,
        TIME_ALLOWED = 1 << 1,
        VOTE_ALLOWED = 1 << 2,
        CLIPPING_DUEL_ALLOWED = 1 << 3,
        COLLISIONS_ACTIVE = 1 << 4,
        CHAMPIONSHIP_MODE = 1 << 5,
    /// <summary>
    /// ALL covers only the first four flags and leaves out COLLISIONS_ACTIVE and CHAMPIONSHIP_MODE.
    /// </summary>
    ALL = DRIFT_ALLOWED | TIME_ALLOWED | VOTE_ALLOWED | CLIPPING_DUEL_ALLOWED
    }
}
