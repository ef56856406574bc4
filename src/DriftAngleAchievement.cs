/// <summary>
/// Rewards a drift angle held steadily for half a second. Tracking starts when the drift state
/// switches into Drift, and any other state resets it. The table's x values are angle thresholds.
/// Timer1 runs while the angle is at or above the first threshold, and timer2 runs while it is at
/// or above the second. A payout needs the angle to have stopped climbing, and Reset also stops
/// tracking, so each entry into Drift pays at most once.
/// </summary>
public class DriftAngleAchievement : BaseDriftAchievement
{
    private readonly UnityEngine.Vector2[] dataTable;

    private const float ANGLE_DELTA = 0.5f;
    private const float DRIFT_TIME = 0.5f;

    private DriftController.DriftState     m_prevState;
    private float                          m_prevAngle;
    /// <summary>
    /// Timer1 counts time at or above threshold 0, and timer2 counts time at or above any higher
    /// threshold. Both drop to 0 when the angle falls below the first threshold.
    /// </summary>
    private float                          m_timer1;
    private float                          m_timer2;

    public DriftAngleAchievement()
    {
        Reset();
    }
    public DriftAngleAchievement(DriftController driftController, UnityEngine.Vector2[] data) : base()
    {
        Init(driftController);
        if (m_driftController)
        {
            m_prevState = m_driftController.driftState;
        }
        dataTable = data;
        AchieveType = AchievementType.Angle;
    }

    public override void Update(float dt)
    {
        if (m_driftController == false)
            return;

        var driftState = m_driftController.driftState;
        
        if (driftState == DriftController.DriftState.Drift)
        {
            // Tracking starts only on the frame the state changes into Drift. Staying in Drift
            // after a Reset does not restart it.
            if ( m_prevState != driftState )
            {
                m_isTracking = true;
            }
        }
        else
        {
            Reset();
        }

        if (m_isTracking && m_driftController.isDrift)
        {
            var driftAngle = m_driftController.driftAngle;
            // Returns the highest threshold reached. For example, with x = {30, 45}, an angle of
            // 40 gives 0, 50 gives 1 and 20 gives -1.
            var id = FindIndex(driftAngle, dataTable);
            if (id < 0)
            {
                m_timer1 = 0;
                m_timer2 = 0;
            }
            else
            {
                if ( id == 0)
                {
                    m_timer1 = m_timer1 + dt;
                }else
                {
                    m_timer2 = m_timer2 + dt;
                    m_timer1 = m_timer1 + dt;
                }
            }

            // A rise of more than 0.5 above the last recorded angle only records the new angle.
            // Payouts are checked only on frames where the angle has not climbed that much.
            if (driftAngle - m_prevAngle > ANGLE_DELTA)
            {
                m_prevAngle = driftAngle;
            }
            else
            {
                // Only indices 0 and 1 pay out. Each payout needs its own timer above DRIFT_TIME,
                // and after paying, the Reset stops tracking until the next entry into Drift.
                if (id == 0 && m_timer1 > DRIFT_TIME)
                {
                    onAchievementReceive.Invoke(AchieveType, id, dataTable[id].y);
                    Reset();
                }

                if (id == 1 && m_timer2 > DRIFT_TIME)
                {
                    onAchievementReceive.Invoke(AchieveType, id, dataTable[id].y);
                    Reset();
                }
            }
        }

        m_prevState = driftState;
    }

    public override void Reset()
    {
        m_prevAngle  = 0;
        m_timer1     = 0;
        m_timer2     = 0;
        base.Reset();
    }
}
