/*
 * Rewards keeping the rate of earning drift points in one table row for longer than QUALITY_TIME.
 * Tracking starts when the state changes into Drift, and any other state calls Reset. While
 * tracking, pointsEarnSpeed is looked up each frame through FindIndex. Only rows 0 and 1 build up
 * time.
 */
using UnityEngine;

public class DriftQualityAchievement : BaseDriftAchievement
{
    private const float QUALITY_TIME = 2.5f; // in seconds
    private readonly Vector2[] dataTable;

    private DriftController.DriftState m_prevState;
    private float m_timer1;
    /// <summary>
    /// Time in row 1 only, while m_timer1 counts time in rows 0 and 1 together.
    /// </summary>
    private float m_timer2;

    public DriftQualityAchievement()
    {
        Reset();
    }

    public DriftQualityAchievement(DriftController driftController, Vector2[] data)
    {
        Init(driftController);
        dataTable = data;
        AchieveType = AchievementType.Quality;
    }
    public override void Update(float dt)
    {
        if (!m_driftController) return;

        var state = m_driftController.driftState;
        switch (state)
        {
            case DriftController.DriftState.Drift:
                if (m_prevState != DriftController.DriftState.Drift)
                {
                    m_isTracking = true;
                }
                break;
            default:
                // Resets every frame spent outside Drift, clearing both timers.
                Reset();
                break;
        }

        if (m_isTracking)
        {
            var index = FindIndex(m_driftController.pointsEarnSpeed, dataTable);
            // Row 1 time also counts toward the row 0 award. For example, 2 s in row 1 followed by
            // 0.6 s in row 0 gives m_timer1 = 2.6, which is more than 2.5, so row 0 is reported.
            if (index == 0)
            {
                m_timer1 += dt;
                if(m_timer1 > QUALITY_TIME)
                {
                    onAchievementReceive(AchieveType, index, dataTable[index].y);
                    Reset();
                }
            }
            else if(index == 1)
            {
                m_timer1 += dt;
                m_timer2 += dt;
                
                if(m_timer2 > QUALITY_TIME)
                {
                    onAchievementReceive(AchieveType, index, dataTable[index].y);
                    Reset();
                }
            }
            else 
            {
                // Any other row, or no match, clears both timers, so the time must be continuous.
                m_timer1 = m_timer2 = 0f; 
            }
        }

        m_prevState = state;
    }

    public override void Reset()
    {
        m_timer1 = 0;
        m_timer2 = 0;
        base.Reset();
    }
}
