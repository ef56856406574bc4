using System;
using UnityEngine;

/// <summary>
/// Settings of a subrace that a network point of the track configuration carries (a component under the
/// point): how long the race lasts. Points without one use the default.
/// </summary>
public class NetworkSubraceDescriptor : MonoBehaviour
{
    // seconds a subrace lasts when its point says nothing (same as a subroom's live time)
    public const float DefaultRaceDuration = SyncMultiplayer.SubroomInfo.ROOM_LIVE_TIME;

    [Serializable]
    public class Descriptor
    {
        // seconds from the start until the drivers who have not finished are timed out
        public float raceTime = DefaultRaceDuration;
    }

    public Descriptor descriptor = new Descriptor();

    public static Descriptor GetDefault()
    {
        return new Descriptor();
    }
}
