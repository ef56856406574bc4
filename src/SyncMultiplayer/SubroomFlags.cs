using System;

namespace SyncMultiplayer
{
    /// <summary>
    /// Options of a subroom (SubroomSettings.xdsFlags). The names read as localisation keys (xds_room_*).
    /// </summary>
    [Flags]
    public enum SubroomFlags : byte
    {
        None = 0,
        // XDS tandem: cars collide ("safe mode" off)
        XDSCollide = 1 << 0,
        // solo XDS: the run is recorded
        XDSRecord = 1 << 1,
        // tandem leader: drawn at random / the creator / the one who joined
        LeaderRandom = 1 << 2,
        LeaderCreator = 1 << 3,
        LeaderClient = 1 << 4,
        // all the leader choices
        LeaderCaclulated = LeaderRandom | LeaderCreator | LeaderClient
    }
}
