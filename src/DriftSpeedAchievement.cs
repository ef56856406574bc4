/*
 * Reports drift speed once for each drift entry. A change from No to Drift arms tracking. The
 * first frame after that where the controller reports isDrift looks up driftSpeed in the table,
 * reports any matching row and disarms.
 */
using UnityEngine;

public class DriftSpeedAchievement : BaseDriftAchievement
{
    private readonly Vector2[] dataTable;

    private DriftController.DriftState m_prevState;

    public DriftSpeedAchievement()
    {
        Reset();
    }

    public DriftSpeedAchievement(DriftController driftController, Vector2[] data)
    {
        Init(driftController);
        if (m_driftController)
        {
            m_prevState = m_driftController.driftState;
        }
        
        dataTable = data;
        AchieveType = AchievementType.Speed;
    }

    public override void Update(float dt)
    {
        if (!m_driftController) return;

        var state = m_driftController.driftState;
        switch (state)
        {
            case DriftController.DriftState.Drift:
                // Entering Drift from any state other than No does not arm tracking.
                if(m_prevState == DriftController.DriftState.No)
                    m_isTracking = true;
                break;
            default:
                m_isTracking = false;
                break;
        }

        if (m_isTracking && m_driftController.isDrift)
        {
            var index = FindIndex(m_driftController.driftSpeed, dataTable);
            if (index != -1)
            {
                onAchievementReceive(AchieveType, index, dataTable[index].y);
            }
            // Disarms even when no row matched, so each entry gets one lookup only.
            m_isTracking = false;
        }

        m_prevState = state;
    }
}
