/*
 * Rewards time spent airborne during a drift. Update adds frame time to a timer while the car is
 * off the ground and not flipped. While drifting it looks the timer up in the data table through
 * FindIndex. Landing or flipping calls Reset, which allows the next jump to be timed.
 */
using UnityEngine;

public class DriftJumpAchievement : BaseDriftAchievement
{
    private readonly Vector2[] dataTable;

    private float m_timer;
    /// <summary>
    /// After an award this stays false until Reset, so a single jump cannot be rewarded twice.
    /// </summary>
    private bool m_oneShot;

    public DriftJumpAchievement()
    {
        Reset();
    }

    public DriftJumpAchievement(DriftController driftController, Vector2[] data)
    {
        Init(driftController);
        dataTable = data;
        AchieveType = AchievementType.Jump;
    }

    public override void Update(float dt)
    {
        if (!m_driftController) return;

        if (m_isTracking && m_driftController.isDrift)
        {
            // The timer is checked before this frame's dt is added, so the lookup sees time up to
            // the previous frame.
            var index = FindIndex(m_timer, dataTable);
            if (index != -1)
            {
                // Sends the matched row index and that row's y value.
                onAchievementReceive(AchieveType, index, dataTable[index].y);

                m_isTracking = false;
                m_oneShot = false;
            }
        }

        if (!m_driftController.raceCar.flipped && !m_driftController.raceCar.onGround)
        {
            if (m_oneShot)
            {
                if (!m_isTracking)
                {
                    m_timer = 0;
                    m_isTracking = true;
                }

                // Timing runs whether or not the car is drifting. Only the lookup above requires a
                // drift.
                m_timer += dt;
            }
        }
        else
        {
            Reset();
        }
    }

    public override void Reset()
    {
        m_oneShot = true;
        m_timer = 0;
        base.Reset();
    }
}
