/*
 * Turns custom clipping points queued by the DriftController into event rewards. Each Update takes
 * at most one point, and only while the current state is a HalloweenEventState. For that point it
 * shows an addition popup, increments the pumpkin count and extends the event timer. A touched
 * point uses the x2 popup and timer bonus, and an untouched point uses x1.
 */
using DG.Tweening;
using UnityEngine;

public class CustomEventAchievement : BaseDriftAchievement
{
    private readonly Vector2[] dataTable;

    private HalloweenEventState state;

    /// <summary>
    /// This constructor sets no controller, so Update returns at once.
    /// </summary>
    public CustomEventAchievement()
    {
        Reset();
    }
    public CustomEventAchievement(DriftController driftController, Vector2[] data) : base()
    {
        Init(driftController);
        // Stays null unless the current state is a HalloweenEventState. While it is null, Update
        // leaves the queue untouched, so points pile up.
        state = States.current as HalloweenEventState;
        dataTable = data;
        AchieveType = AchievementType.CustomForEvent;
    }

    public override void Update(float dt)
    {
        if (m_driftController == false)
            return;
                
        if (m_driftController.queueCustomClippingPoints.Count > 0 && state != null)
        {
            var pointInfo = m_driftController.queueCustomClippingPoints.Dequeue();
            // A null entry is still dequeued and is dropped without a reward.
            if (pointInfo != null)
            {
                if (pointInfo.touched == false)
                {
                    UIDriftEventsContext.ShowAddition(AchieveType, LocalizationKeys.driftevent_customClippingEvent_x1, 0, state.eventSettings.incTimerX1);
                }
                else
                {
                    UIDriftEventsContext.ShowAddition(AchieveType, LocalizationKeys.driftevent_customClippingEvent_x2, 1, state.eventSettings.incTimerX2);
                }

                state.pumpkinCount++;                
                state.IncTimer(!pointInfo.touched ? state.eventSettings.incTimerX1 : state.eventSettings.incTimerX2);
            }
        }
    }
}
