using UnityEngine;

/// <summary>
/// Rewards switching drift sides after a sustained drift. When the state goes from Change back to
/// Drift, the switch counts only if the drift before the Change lasted at least 3 s. On that same
/// frame the current drift speed is looked up in the table, and the achievement fires once.
/// </summary>
public class DriftChangeAchievement : BaseDriftAchievement
{
    private readonly UnityEngine.Vector2[] dataTable;
    
    private const float PREV_DRIFT_TIME = 3f;

    private DriftController.DriftState     m_prevState;
    private float                          m_timer;

    public DriftChangeAchievement()
    {
        Reset();
    }
    public DriftChangeAchievement(DriftController driftController, UnityEngine.Vector2[] data): base()
    {
        Init(driftController);
        if (m_driftController)
        {
            m_prevState = m_driftController.driftState;
        }
        dataTable = data;
        AchieveType = AchievementType.SideChange;
    }

    public override void Update(float dt)
    {
        if (m_driftController == false)
            return;

        var driftState = m_driftController.driftState;
        
        if (driftState == DriftController.DriftState.Drift)
        {
            
            // This check runs before the timer is zeroed below, so the timer still holds the
            // length of the drift that preceded the Change. The timer only advances in Drift and
            // is left alone during Change.
            if ( m_prevState == DriftController.DriftState.Change )
            {
                m_isTracking = m_timer >= PREV_DRIFT_TIME;
            }

            if (m_prevState != driftState)
            {
                m_timer = 0;
            }
            
            m_timer += dt;
        }
        else
        {
            m_isTracking = false;
        }

        if (m_isTracking && m_driftController.isDrift)
        {
            // The table's x values are drift speeds. For example, after a 3.2 s drift, coming back
            // at speed 70 with x = {50, 80} gives index 0.
            int id = FindIndex(m_driftController.driftSpeed, dataTable);
            if (id != -1)
            {
                onAchievementReceive.Invoke(AchieveType, id, dataTable[id].y);
            }
            // Tracking stops straight after this check, whether or not a threshold was reached, so
            // each qualifying side change is evaluated only once.
            m_isTracking = false;
        }

        m_prevState = driftState;
    }

    public override void Reset()
    {
        m_timer = 0;
        base.Reset();
    }
}
