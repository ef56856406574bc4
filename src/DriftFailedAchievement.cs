/*
 * Fires one achievement of type None, with index 0 and value 0, each time a drift ends while drift
 * event UI is showing. Update watches for a change from Drift to No, clears tracking on that
 * change, and reports once the controller no longer reports isDrift.
 */
using UnityEngine;

public class DriftFailedAchievement : BaseDriftAchievement
{
    /// <summary>
    /// Starting at Drift means a first Update that already sees No counts as a drift ending. The
    /// controller constructor overwrites this with the current state.
    /// </summary>
    private DriftController.DriftState m_prevState = DriftController.DriftState.Drift;

    public DriftFailedAchievement()
    {
        Reset();
    }

    public DriftFailedAchievement(DriftController driftController, Vector2[] data)
    {
        Init(driftController);
        if (m_driftController)
        {
            m_prevState = m_driftController.driftState;
        }
        
        AchieveType = AchievementType.None;
    }

    public override void Update(float dt)
    {
        if (!m_driftController || !UIDriftEventsContext.HaveShowing()) return;

        var state = m_driftController.driftState;
        switch (state)
        {
            case DriftController.DriftState.No:
                // Only a change straight from Drift to No arms the report. Staying in No leaves
                // the flag as it was, so the report can wait for isDrift to go false.
                if(m_prevState == DriftController.DriftState.Drift)
                    m_isTracking = false;
                break;
            default:
                m_isTracking = true;
                break;
        }

        if (!m_isTracking && !m_driftController.isDrift)
        {
            onAchievementReceive(AchieveType, 0, 0);
            // Re-setting the flag stops a repeat report until the next Drift to No change.
            m_isTracking = true;
        }

        m_prevState = state;
    }
}
