/*
 * Keeps per-session player stats: score total, best drift, xp, challenge counts per subroom mode,
 * and time spent idle. Numeric values live in ObscuredInt fields behind plain int properties.
 * Clear, which the constructor also calls, restarts the session clock at the current unscaled time
 * and zeroes everything, including the per-mode table. IncSubroomStat records a try and an
 * optional win for one mode and bumps the overall challenge count. Each SendUserActiveSignal call
 * marks activity, and the part of any gap beyond the idle threshold is added to badTime.
 */
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using DB.Meta;

namespace SyncMultiplayer
{
    public class NetworkGameStats
    {
        public int pointsAll
        {
            get
            {
                return m_pointsAll;
            }
            set
            {
                m_pointsAll = value;
            }
        }

        public int pointsPerDrift
        {
            get
            {
                return m_pointsPerDrift;
            }
            set
            {
                m_pointsPerDrift = value;
            }
        }

        public int xp
        {
            get
            {
                return m_xp;
            }
            set
            {
                m_xp = value;
            }
        }

        public int challengesCount
        {
            get
            {
                return m_challengesCount;
            }
            private set
            {
                m_challengesCount = value;
            }
        }

        public NetworkGameStats()
        {
            Clear();
        }

        /// <summary>
        /// Seconds of inactivity tolerated before the rest of a gap counts as bad time.
        /// </summary>
        public const float USER_ACTIVITY_IDLE_TIME = 10f;
        public float gameStart;
        public float badTime;
        private float m_LastUserActivity;
        private ObscuredInt m_pointsAll;
        private ObscuredInt m_pointsPerDrift;
        private ObscuredInt m_xp;
        private ObscuredInt m_challengesCount;

        public void Clear()
        {
            gameStart = Time.unscaledTime;
            m_LastUserActivity = gameStart;
            badTime = 0f;
            pointsAll = 0;
            pointsPerDrift = 0;
            xp = 0;
            challengesCount = 0;
            m_subrumsStats.Clear();
        }

        private Dictionary<SubroomMode, SubroomStat> m_subrumsStats = new Dictionary<SubroomMode, SubroomStat>();

        public class SubroomStat
        {
            public SubroomMode mode;
            public int tryCount;
            public int winCount;

        }

        public ICollection<SubroomStat> GetSubroomStats()
        {
            // Returns the dictionary's live value collection, so it reflects later increments and
            // is emptied by Clear.
            return m_subrumsStats.Values;
        }

        public void IncSubroomStat(SubroomMode mode, bool win)
        {
            SubroomStat stat;
            if (!m_subrumsStats.TryGetValue(mode, out stat))
            {
                // The first result for a mode creates its entry with zero counts before the
                // increments below.
                stat = new SubroomStat { mode = mode};
                m_subrumsStats.Add(mode, stat);
            }

            stat.tryCount++;
            if (win)
                stat.winCount++;

            challengesCount++;
        }

        public void SendUserActiveSignal()
        {
            var time = Time.unscaledTime;
            // Example: last activity at 5 s and a signal at 22 s gives a 17 s gap, so 7 s are
            // added; a 9 s gap adds nothing.
            if (time - m_LastUserActivity > USER_ACTIVITY_IDLE_TIME)
                badTime += time - m_LastUserActivity - USER_ACTIVITY_IDLE_TIME;
            m_LastUserActivity = time;
        }
    }
}
