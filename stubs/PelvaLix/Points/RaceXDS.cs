// Stand-in for the PelvaLix car physics engine (PelvaLix.Points): the XDS drift judge. The track is cut into sectors
// by gate lines; the judge follows the car's judging point over the gates and, inside each sector, averages the drift
// quality (drift angle, times the factor the game passes) over time, counts side changes, and watches the drift
// initiation in the first sector.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelvaLix.Points
{
    [Serializable]
    public struct sRaceXDS_DriftSector
    {
        public bool isblank;
        // the points the sector is worth, and the weight of its side changes
        public float max_scores;
        public float side_change_factor;
        // time-averaged quality 0..FullQuality, and the points it gives (mid_score * max_scores)
        public float mid_score;
        public float scores;
        // time spent in the sector, and of it, time spent drifting
        public float total_time;
        public float drift_time;
        public int sideChangeCount;
    }

    [Serializable]
    public struct sRaceXDS_Output
    {
        // number of gates the car has crossed (the sector it is in is drift_cur_sector - 1)
        public int drift_cur_sector;
        public int num_drift_sectors;
        public bool drift_cur_sector_blank;
        public float drift_cur_scores;
        // DriftStateNone before the first gate, then drifting or not
        public int drift_state;
        // InitiationFailed once the first sector is left without a good initiation
        public int drift_show_info;
        // race time at which the drift was started in the first sector (0: never)
        public float drift_init_time;
        public float race_time;
    }

    public interface IRaceXDS
    {
        void Reset();
        void SetCoordSys(Vector3 right, Vector3 forward, Vector3 up);
        void SetSpawnPoint(Vector3 position, Vector3 forward);
        void WriteDriftSector(int index, Vector3 leftPoint, Vector3 rightPoint, bool isBlank, float sideChangeFactor, float maxScores);
        void SetCarParams(float speedKmh, float driftAngle, float factor, Vector3 point);
        void SetLeaderParams(float driftAngle, Vector3 point);
        void Update(float dt);
        void GetOutput(out sRaceXDS_Output output);
        void GetOutputDriftSector(int index, out sRaceXDS_DriftSector sector);
    }

    public class RaceXDS : IRaceXDS
    {
        public const int DriftStateNone = 0;
        public const int DriftStateDrifting = 1;
        public const int DriftStateNoDrift = 4;
        public const int InitiationFailed = 20;

        // below this angle (degrees) the car is not drifting; quality is full at FullQualityAngle
        public const float MinDriftAngle = 10f;
        public const float FullQualityAngle = 40f;
        // the quality of a perfect drift: the judge's full mark (DriftControllerXDS.MaxDist)
        public const float FullQuality = 100f;
        // the first sector needs a drift of at least this angle to count as initiated
        public const float InitiationAngle = 20f;
        // a side change is counted when the angle goes past this on the other side
        public const float SideChangeAngle = 10f;
        // a drift that drops below the angle for longer than this ends (drift state 'no drift')
        public const float NoDriftTime = 0.5f;

        struct Gate
        {
            public Vector3 left, right;
        }

        readonly List<Gate> m_gates = new List<Gate>();
        readonly List<sRaceXDS_DriftSector> m_sectors = new List<sRaceXDS_DriftSector>();
        sRaceXDS_Output m_output;

        Vector3 m_right = Vector3.right, m_forward = Vector3.forward, m_up = Vector3.up;

        float m_speedKmh, m_driftAngle, m_factor;
        Vector3 m_point, m_lastPoint;
        bool m_hasPoint, m_hasLastPoint;

        // the tandem leader, as last reported (the game weighs the tandem itself, in the factor of SetCarParams)
        float m_leaderDriftAngle;
        Vector3 m_leaderPoint;
        bool m_hasLeader;

        int m_side;
        float m_belowAngleTime;
        float m_initMaxAngle;

        public RaceXDS()
        {
            Reset();
        }

        public void Reset()
        {
            m_gates.Clear();
            m_sectors.Clear();
            m_output = new sRaceXDS_Output();
            m_hasPoint = false;
            m_hasLastPoint = false;
            m_hasLeader = false;
            m_side = 0;
            m_belowAngleTime = 0f;
            m_initMaxAngle = 0f;
        }

        public void SetCoordSys(Vector3 right, Vector3 forward, Vector3 up)
        {
            m_right = right.normalized;
            m_forward = forward.normalized;
            m_up = up.sqrMagnitude > 0f ? up.normalized : Vector3.up;
        }

        // where the car starts from: its first move is judged from there
        public void SetSpawnPoint(Vector3 position, Vector3 forward)
        {
            m_lastPoint = position;
            m_hasLastPoint = true;
        }

        // sector i starts at gate i; the sectors are numbered in the order the car passes them
        public void WriteDriftSector(int index, Vector3 leftPoint, Vector3 rightPoint, bool isBlank, float sideChangeFactor, float maxScores)
        {
            if (index < 0)
                return;
            while (m_gates.Count <= index)
            {
                m_gates.Add(new Gate());
                m_sectors.Add(new sRaceXDS_DriftSector());
            }
            m_gates[index] = new Gate { left = leftPoint, right = rightPoint };
            m_sectors[index] = new sRaceXDS_DriftSector
            {
                isblank = isBlank,
                side_change_factor = sideChangeFactor,
                max_scores = isBlank ? 0f : Mathf.Max(0f, maxScores)
            };
            m_output.num_drift_sectors = m_gates.Count;
        }

        public void SetCarParams(float speedKmh, float driftAngle, float factor, Vector3 point)
        {
            m_speedKmh = speedKmh;
            m_driftAngle = driftAngle;
            m_factor = Mathf.Max(0f, factor);
            m_point = point;
            m_hasPoint = true;
        }

        public void SetLeaderParams(float driftAngle, Vector3 point)
        {
            m_leaderDriftAngle = driftAngle;
            m_leaderPoint = point;
            m_hasLeader = true;
        }

        public void Update(float dt)
        {
            if (!m_hasPoint)
                return;
            if (m_hasLastPoint)
                CrossGates(m_lastPoint, m_point);
            m_lastPoint = m_point;
            m_hasLastPoint = true;

            int current = m_output.drift_cur_sector - 1;
            bool inSector = current >= 0 && current < m_sectors.Count;
            m_output.drift_cur_sector_blank = !inSector || m_sectors[current].isblank;

            if (dt > 0f)
            {
                m_output.race_time += dt;
                float absAngle = Mathf.Abs(m_driftAngle);
                bool drifting = absAngle >= MinDriftAngle && m_speedKmh > 1f;

                if (current == 0 && inSector && drifting)
                {
                    if (m_output.drift_init_time == 0f)
                        m_output.drift_init_time = m_output.race_time;
                    m_initMaxAngle = Mathf.Max(m_initMaxAngle, absAngle);
                }

                if (inSector)
                {
                    sRaceXDS_DriftSector sector = m_sectors[current];
                    float quality = drifting ? Mathf.Clamp01(absAngle / FullQualityAngle) * FullQuality * m_factor : 0f;
                    float total = sector.total_time + dt;
                    sector.mid_score = (sector.mid_score * sector.total_time + quality * dt) / total;
                    sector.total_time = total;
                    if (drifting)
                        sector.drift_time += dt;
                    sector.scores = sector.mid_score * sector.max_scores;

                    int side = absAngle >= SideChangeAngle ? (m_driftAngle > 0f ? 1 : -1) : 0;
                    if (side != 0)
                    {
                        if (m_side != 0 && side != m_side)
                            sector.sideChangeCount++;
                        m_side = side;
                    }
                    m_sectors[current] = sector;
                    m_output.drift_cur_scores = sector.scores;

                    m_belowAngleTime = drifting ? 0f : m_belowAngleTime + dt;
                    if (sector.isblank)
                        m_output.drift_state = drifting ? DriftStateDrifting : DriftStateNone;
                    else
                        m_output.drift_state = m_belowAngleTime > NoDriftTime ? DriftStateNoDrift : DriftStateDrifting;
                }
                else
                {
                    m_output.drift_state = DriftStateNone;
                    m_output.drift_cur_scores = 0f;
                }
            }
        }

        public void GetOutput(out sRaceXDS_Output output)
        {
            output = m_output;
        }

        public void GetOutputDriftSector(int index, out sRaceXDS_DriftSector sector)
        {
            sector = index >= 0 && index < m_sectors.Count ? m_sectors[index] : new sRaceXDS_DriftSector();
        }

        // the car may pass only the next gate; passing it moves the car into the next sector
        void CrossGates(Vector3 from, Vector3 to)
        {
            int next = m_output.drift_cur_sector;
            if (next >= m_gates.Count)
                return;
            Gate gate = m_gates[next];
            if (!SegmentsCross(from, to, gate.left, gate.right))
                return;

            if (next == 1)
            {
                // leaving the first sector: the drift had to be started there, and deep enough
                if (m_initMaxAngle < InitiationAngle && !m_sectors[0].isblank)
                    m_output.drift_show_info = InitiationFailed;
            }
            m_output.drift_cur_sector = next + 1;
            m_belowAngleTime = 0f;
        }

        // whether the car's move from a to b goes across the gate c-d, seen along the up axis; a move that starts on
        // the gate line (the spawn point on the start gate) and leaves it counts too
        bool SegmentsCross(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
        {
            Vector2 a2 = Flat(a), b2 = Flat(b), c2 = Flat(c), d2 = Flat(d);
            float gateLength = (d2 - c2).magnitude;
            if (gateLength < 1e-4f)
                return false;
            // signed distances (m) of the move's ends from the gate line
            float fromSide = OnLine(Cross(c2, d2, a2) / gateLength);
            float toSide = OnLine(Cross(c2, d2, b2) / gateLength);
            bool overLine = (fromSide > 0f && toSide <= 0f) || (fromSide < 0f && toSide >= 0f) || (fromSide == 0f && toSide != 0f);
            return overLine && Cross(a2, b2, c2) * Cross(a2, b2, d2) <= 0f;
        }

        static float OnLine(float distance)
        {
            return Mathf.Abs(distance) < 0.01f ? 0f : distance;
        }

        Vector2 Flat(Vector3 p)
        {
            return new Vector2(Vector3.Dot(p, m_right), Vector3.Dot(p, m_forward));
        }

        static float Cross(Vector2 o, Vector2 a, Vector2 b)
        {
            return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
        }
    }
}
