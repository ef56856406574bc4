/*
 * Rewards holding a steady drift angle. While the car drifts, a timer runs as long as the angle
 * stays within 10 degrees of a reference angle. Each time the timer reaches the next threshold in
 * the table, the achievement fires with that step's index and value.
 */
using System;

public class DriftAccuracyAchievement : BaseDriftAchievement
{
    private readonly UnityEngine.Vector2[] dataTable;

    private const float ANGLE_DELTA = 10f;

    /// <summary>
    /// This is a reference angle, not the angle from the previous frame. It changes only when the
    /// angle moves more than ANGLE_DELTA away from it, and Reset does not clear it.
    /// </summary>
    private float m_prevAngle;
    private float m_timer;
    private int   m_startIndx;

    public DriftAccuracyAchievement()
    {
        Reset();
    }
    public DriftAccuracyAchievement(DriftController driftController, UnityEngine.Vector2[] data) : base()
    {
        Init(driftController);
        dataTable   = data;
        AchieveType = AchievementType.Accuracy;
    }

    public override void Update(float dt)
    {
        if (m_driftController == false || !m_driftController.isDrift)
            return;

        float driftAngle = m_driftController.driftAngle;

        // A move of more than 10 degrees re-bases the reference and restarts the timer and step
        // index from zero. This is also the only place tracking starts, so nothing fires until the
        // angle first moves more than 10 degrees from the starting reference of 0.
        if (Math.Abs(driftAngle - m_prevAngle) > ANGLE_DELTA)
        {
            m_prevAngle = driftAngle;
            Reset();
            m_isTracking = true;
            return;
        }

        m_timer += dt;

        if (m_isTracking)
        {
            if (m_startIndx > dataTable.Length - 1)
            {
                m_isTracking = false;
            }
            
            // The search starts at the next unpaid step. For example, with x = {2, 4}, step 0 pays
            // at 2 s and step 1 at 4 s, and the index then passes the end of the table, so
            // tracking stops.
            int id = FindIndex(m_timer, dataTable, m_startIndx);
            if ( id != -1 )
            {
                onAchievementReceive.Invoke(AchieveType, id, dataTable[id].y);
                m_startIndx++;
            }
        }
    }

    public override void Reset()
    {
        m_startIndx = 0;
        m_timer = 0f;
        base.Reset();
    }

}
