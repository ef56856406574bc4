/// <summary>
/// Rewards driving backward during a drift and then switching to forward. Tracking starts when the
/// drift state changes into Drift, and leaving Drift resets it. Time spent moving backward
/// accumulates. On the first forward frame after backward movement, the accumulated time is looked
/// up in the table, so each entry into Drift gets one evaluation.
/// </summary>
public class DriftBackwardAchievement : BaseDriftAchievement
{
    private readonly UnityEngine.Vector2[] dataTable;

    private DriftController.DriftState          m_prevState;
    private float                               m_timer;
    /// <summary>
    /// Set on the first switch from backward to forward. Once set, further checks are blocked until
    /// a Reset, which happens after a payout or when Drift ends.
    /// </summary>
    private bool                                m_isAfterBackward;
    private DriftController.MovementType        m_prevMovement;

    /// <summary>
    /// This constructor neither calls Init nor Reset, so no controller is bound and Update returns
    /// at once.
    /// </summary>
    public DriftBackwardAchievement()
    {
    }
    public DriftBackwardAchievement(DriftController driftController, UnityEngine.Vector2[] data) : base()
    {
        Init(driftController);
        if (m_driftController)
        {
            m_prevState = m_driftController.driftState;
        }
        dataTable = data;
        AchieveType = AchievementType.Backward;
    }

    public override void Update(float dt)
    {
        if (m_driftController == false)
            return;
        var driftState = m_driftController.driftState;
        if (driftState == DriftController.DriftState.Drift)
        {
            if ( m_prevState != driftState )
            {
                m_isTracking = true;
            }
        }
        else
        {
            Reset();
        }

        if (m_isTracking && m_driftController.isDrift && !m_isAfterBackward)
        {
            var movement = m_driftController.TypeMovement;
            if (movement == DriftController.MovementType.Forward)
            {
                if (m_prevMovement == DriftController.MovementType.Backward)  // Если перед этим ехал назад
                {
                    m_isAfterBackward = true;
                    // With x = {1, 2}, 1.5 s of backward movement gives index 0. With 0.5 s the
                    // result is -1, nothing is paid, and the flag stays set for the rest of this
                    // drift.
                    var idBackward = FindIndex(m_timer, dataTable);
                    if (idBackward >= 0)
                    {
                        onAchievementReceive.Invoke(AchieveType, idBackward, dataTable[idBackward].y);
                        Reset();
                    }
                }
            }
            else if( movement == DriftController.MovementType.Backward)
            {
                // Backward movement adds to the timer. Forward movement keeps it, and any other
                // movement type clears it.
                m_timer += dt;
            }
            else
            {
                m_timer = 0;
            }
            m_prevMovement = movement;
        }

        m_prevState = driftState;
    }

    public override void Reset()
    {
        m_timer = 0;
        m_isAfterBackward = false;
        m_prevMovement = DriftController.MovementType.No;
        base.Reset();
    }
}
