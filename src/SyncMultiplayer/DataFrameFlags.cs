using System;

namespace SyncMultiplayer
{
    /// <summary>
    /// Marks on a received position frame of a remote car (PosDataFrame.flags).
    /// </summary>
    [Flags]
    public enum DataFrameFlags : byte
    {
        None = 0,
        // the car is hidden/deactivated from this frame on
        Inactive = 1 << 0,
        // the player has finished his subrace at this frame
        Finished = 1 << 1
    }
}
