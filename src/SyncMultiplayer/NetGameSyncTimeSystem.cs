using Sfs2X.Entities.Data;
using System;
using UnityEngine;

namespace SyncMultiplayer
{
    public class NetGameSyncTimeSystem : BaseNetGameSystem
    {
        #region Constants
        private const string SERVER_PING = "p";

        public const byte FRAMES_BEFORE_SYNC = 5;
        public const long SYNC_TIME = 1000; // ms
        public const long KEEP_SYNC_TIME = 10000; // ms
        public const long MAX_ERROR = 10; // ms

        // threshold of ping delta
        private const long DESYNC_THRESHOLD_MS = 10; // ms

        #endregion

        #region Cached fields
        private static int sfxPing => SmartfoxClient.SmartfoxRTT;

        #endregion
        #region Debug fields
        private long m_lastError = long.MaxValue;
        private byte m_framesBeforeSync = FRAMES_BEFORE_SYNC;
        #endregion
        #region Fields

        // Link to the game object
        private NetworkGame m_game;

        // Flag if initial sync has been finished and game can be started
        private bool m_initialSyncDone = false;
        // Time stamp of when we sent last ping
        private long m_lastSyncPing = 0;
        // Time stamp of when last sync was happened
        private long m_lastSyncTime = 0;

        // Time spent on the network
        private long m_lastSent;
        private long m_lastPing = 0;
        private long m_lastTimeLag;

        private long m_serverOffsetMs = 0;
        private long m_serverOffsetFixedMs = 0;

        private long m_targetServerOffsetMs = 0;

        private double m_unityTimeOffset = 0; // Offset between server UnityTime and local UnityTime in ms
        private double m_unityTimeTargetOffset = 0; // Offset target

        private long m_serverModelTime = 0;
        private long m_pingHandleTime = 0;

        // Flag if huge clock delta has happened. Reinit all objects
        private bool m_desyncDetected = false;

        private byte m_generation;

        // Cached parameter holder for ping SFS2X data object
        Sfs2X.Entities.Data.SFSObject m_pingDataSFSObject = new SFSObject();

        private bool m_forceSend;

        public int lastGenDiff;
        #endregion

        #region Properties
        // Accessor to cached flag
        public bool initialSyncDone => m_initialSyncDone;
        // Logging property
        public int frameToSync => m_framesBeforeSync;
        #endregion

        #region BaseClass Methods
        public override void Attach(NetGameSystemsManager owner)
        {
            base.Attach(owner);

            // Cache the game object
            m_game = owner.host;

            // Handle ping responde
            m_game.SubscribeOnServerCommand(SERVER_PING, HandlePing);
        }

        public override void Update()
        {
            var pTicks = PreciseTime.unscaledDeltaTimeMs;
            var currentTime = PreciseTime.unscaledTimeMs;
            var currentFixedTime = PreciseTime.fixedUnscaledTimeMs;

            if (m_initialSyncDone)
            {
                // Catch-up speed depends on the gap. Above 300 ms the offset moves 3 ms per
                // elapsed ms, above 100 ms it moves 1 ms, otherwise half a ms. A 16 ms frame with
                // a 500 ms gap gives a 48 ms step.
                var diff = Math.Abs(m_targetServerOffsetMs - m_serverOffsetMs);
                if (diff > 300)
                {
                    const int lerpDouble = 3; // it's pretty damn big diff. Need more dynamics!
                    m_serverOffsetMs = LerpToward(m_serverOffsetMs, m_targetServerOffsetMs, lerpDouble * pTicks);
                    m_unityTimeOffset = LerpToward(m_unityTimeOffset, m_unityTimeTargetOffset, lerpDouble * Time.unscaledTimeAsDouble);
                }
                else if (diff > 100)
                {
                    const int lerpDouble = 1; // But not too dynamic.
                    m_serverOffsetMs = LerpToward(m_serverOffsetMs, m_targetServerOffsetMs, lerpDouble * pTicks);
                    m_unityTimeOffset = LerpToward(m_unityTimeOffset, m_unityTimeTargetOffset, lerpDouble * Time.unscaledTimeAsDouble);
                }
                else
                {
                    m_serverOffsetMs = LerpToward(m_serverOffsetMs, m_targetServerOffsetMs, pTicks >> 1);
                    m_unityTimeOffset = LerpToward(m_unityTimeOffset, m_unityTimeTargetOffset, Time.unscaledTimeAsDouble / 2);
                }

                // Re-derived every frame so fixed time plus this offset equals model time, e.g.
                // 5000 + 200 - 4990 gives 210.
                m_serverOffsetFixedMs = currentTime + m_serverOffsetMs - currentFixedTime; // We always maintain offset between Unity time and total time in order to convert ping time to server time on fly
                // After initial sync a ping goes out only every KEEP_SYNC_TIME; before it, every
                // SYNC_TIME or at once when forced.
                if (currentTime > m_lastSyncPing + KEEP_SYNC_TIME)
                {
                    SendPing();
                }
            }
            else
            {
                // But send new sync request in case we don't have initial sync yet
                if (m_forceSend || currentTime > m_lastSyncPing + SYNC_TIME)
                {
                    SendPing();
                }
            }
        }
        #endregion

        #region Methods
        // Public method
        /// <summary>
        /// Getter for last error
        /// </summary>
        public long GetLastErrorMs()
        {
            return m_lastError;
        }

        public long GetLastPingMs()
        {
            return m_lastPing;
        }

        public float GetModelFixedTime()
        {
            return (PreciseTime.fixedTimeMs + m_serverOffsetFixedMs) / 1000f; // Seconds
        }

        public long GetModelFixedTimeMs()
        {
            return PreciseTime.fixedTimeMs + m_serverOffsetFixedMs;
        }

        public float GetModelTime()
        {
            return (PreciseTime.unscaledTimeMs + m_serverOffsetMs) / 1000f; // Seconds
        }

        public long GetModelTimeMs()
        {
            return PreciseTime.unscaledTimeMs + m_serverOffsetMs;
        }
        //Converts time in seconds from Model time to local time
        public float ConvertToLocal(float modelTime)
        {
            return modelTime - (float)m_unityTimeOffset;
        }
        //Converts time in seconds from local time to Model time
        public float ConvertToModel(float localTime)
        {
            return localTime + (float)m_unityTimeOffset;
        }
        #endregion

        #region Utility methods
        /// <summary>
        /// Steps v toward target by add and lands exactly on target instead of overshooting, e.g. v
        /// 0, target 10, add 16 gives 10; a v already equal to target stays there.
        /// </summary>
        private static long LerpToward(long v, long target, long add)
        {
            var sign = (target - v) >= 0 ? 1 : -1;
            var newV = v + sign * add;
            if (sign != (target - newV >= 0 ? 1 : -1))
                newV = target;
            return newV;
        }

        private static double LerpToward(double v, double target, double add)
        {
            double sign = (target - v) >= 0d ? 1 : -1;
            double newV = v + sign * add;
            if (sign != (target - newV >= 0d ? 1 : -1))
                newV = target;
            return newV;
        }
        #endregion

        #region NetGameSystemsManager callbacks
        private void SendPing()
        {
            // Clearing here limits forced sends to one per reply.
            m_forceSend = false;
            m_generation++;
            m_lastSyncPing = PreciseTime.realTimeMs;

            // Send ping to the master
            m_pingDataSFSObject.PutByte("g", m_generation);
            m_lastSent = PreciseTime.realTimeMs;
            if (!m_initialSyncDone)
            {
                m_pingDataSFSObject.PutByte("u", 1);
            }
            m_game.SendServerCommand(SERVER_PING, m_pingDataSFSObject, out var realSentTime);
            // A positive send time from the transport replaces the local stamps, so the round trip
            // is measured from the actual send.
            if (realSentTime > 0)
            {
                m_lastSent = realSentTime;
                m_lastSyncPing = realSentTime; // In real, when we actually sent it to the server.
            }
        }
        #endregion

        /// <summary>
        /// Returns to the unsynced state, so pinging restarts at SYNC_TIME and the countdown runs
        /// again; the next ping uses generation 1.
        /// </summary>
        public override void OnReconnect()
        {
            m_initialSyncDone = false;
            m_generation = 0;
            m_lastSyncPing = 0;
            m_lastSyncTime = 0;
            m_serverOffsetMs = 0;
            m_lastError = long.MaxValue;
            m_lastPing = 0;
            m_framesBeforeSync = FRAMES_BEFORE_SYNC;
        }
        private void HandlePing(ISFSObject data)
        {
            byte serveredGener = data.GetByte("g");
            // Only the reply to the latest ping is used; replies to older generations are dropped.
            // The byte wraps at 256, so the recorded difference can be negative, e.g. 1 - 255 =
            // -254.
            if (serveredGener != m_generation)
            {
                lastGenDiff = m_generation - serveredGener;
                return;
            }
            lastGenDiff = 0;

            var timeStamp = PreciseTime.unscaledTimeMs;

            m_lastPing = UpdatePing(timeStamp, out m_lastTimeLag);

            // Removes half of the SmartFox round trip from the measured one, with integer halving,
            // e.g. 120 - 81 + 40 = 79 ms.
            m_lastTimeLag = m_lastTimeLag - sfxPing + sfxPing / 2; // Actual time lag between SMRt -> SEtPr

            var lastError = m_lastError;
            var lastPing = m_lastPing;

            // m_lastError starts at long.MaxValue, so the first matching reply always resyncs.
            // After that it holds the ping of the last resync, and a result above MAX_ERROR means
            // the ping dropped by more than 10 ms (e.g. 60 then 45 gives 15), so the better sample
            // is taken.
            lastError -= lastPing;

            var serverTimestamp = data.GetInt("t") + m_lastTimeLag;

            // Check desync
            var expectedServerTime = m_serverModelTime + (timeStamp - m_pingHandleTime);
            // A jump of over one second against the time extrapolated from the last reply counts
            // as desync and forces a resync.
            m_desyncDetected = Mathf.Abs(serverTimestamp - expectedServerTime) > 1000;

            // Check time delta
            var delta = GetModelTimeMs() - serverTimestamp;

            // Resync when the model clock is more than 10 ms off, the ping improved, or a desync
            // was seen; the first test is the absolute value of delta.
            if (delta * (long)Mathf.Sign(delta) > DESYNC_THRESHOLD_MS || lastError > MAX_ERROR || m_desyncDetected)
            {
                m_lastError = m_lastPing;
                m_targetServerOffsetMs = serverTimestamp - timeStamp;
                m_serverOffsetMs = m_targetServerOffsetMs; // Losing it somehow
                // Kept in seconds, not ms: server seconds minus local Unity time, e.g. 125000 ms
                // and 20.5 s give 104.5.
                m_unityTimeTargetOffset = (serverTimestamp / 1000.0) - Time.unscaledTimeAsDouble;
                // Before initial sync the other offsets are snapped too, so they do not blend in
                // from zero.
                if (!m_initialSyncDone)
                {
                    m_serverOffsetMs = m_targetServerOffsetMs;
                    m_serverOffsetFixedMs = serverTimestamp - PreciseTime.fixedUnscaledTimeMs;
                    m_unityTimeOffset = m_unityTimeTargetOffset;
                }
            }

            // Stored so the next reply can check for desync against an extrapolated server time.
            m_lastSyncTime = timeStamp;
            m_serverModelTime = serverTimestamp;
            m_pingHandleTime = timeStamp;
            UpdateSyncState();
        }

        /// <summary>
        /// The flag is set before the decrement, so with FRAMES_BEFORE_SYNC of 5 the initial sync
        /// completes on the sixth matching reply; each earlier reply forces an immediate new ping.
        /// </summary>
        private void UpdateSyncState()
        {
            m_initialSyncDone = m_framesBeforeSync == 0;
            if (m_framesBeforeSync > 0)
            {
                m_forceSend = true;
                m_framesBeforeSync--;
            }
        }

        private long UpdatePing(long timeStamp, out long roundTripTimeMs)
        {
            roundTripTimeMs = timeStamp - m_lastSent;
            // First try (not good enough). Better using SFXCL_RTT, but this is calculated by the server incorrectly. It contains a tick issue...
            return roundTripTimeMs / 2;
        }

        private long EstimateServerTime(long serverSentTime)
        {
            return serverSentTime + m_lastPing;
        }
    }
}
