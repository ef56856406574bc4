/*
 * One timestamped snapshot of a car's controls, physics state, accelerations and engine and clutch
 * state, as decoded by CustomTypes and as produced by NetGameCircularInterpolator.
 */
using UnityEngine;

namespace SyncMultiplayer
{
    public struct PosDataFrame
    {
        public long        modelTime;
        public byte        posGeneration;
        public DataFrameFlags flags;
        public float       accelerate;
        public float       brake;
        public byte        gear;
        public bool        flares;
        public float       handbrake;
        public float       steer;
        public Vector3     position;
        public Quaternion  rotation;
        public Vector3     velocity;
        public Vector3     angularVelocity;
        public float       longAccel;
        public float       sideAccel;
        public float       angAccel;
        public bool        processEngineStart;
        public bool        ignitionEnabled;
        public bool        starterEnabled;
        public float       engineStartTime;
        public float       clutch;
        public bool        autoClutch;
        public bool        clutchKick;
        public float       rpm;

        /// <summary>
        /// True if any bit of flag is set, so a combined mask passes when only one of its bits is
        /// present.
        /// </summary>
        public bool IsFlaged(DataFrameFlags flag)
        {
            return (flags & flag) != DataFrameFlags.None;
        }
    }
}
