using PelvaLix.Gameplay.ClippingZone;
using UnityEngine;

/// <summary>
/// Scores clipping zones queued by the DriftController, one zone per Update, and only while the car
/// is drifting. A zone dequeued outside a drift is dropped. Each scored zone fires index 0 with the
/// value from dataTable row 2, so the table needs at least three rows.
/// </summary>
public class DriftClippingZoneAchievement : BaseDriftAchievement
{
    private readonly UnityEngine.Vector2[] dataTable;

    public DriftClippingZoneAchievement()
    {
        Reset();
    }
    public DriftClippingZoneAchievement(DriftController driftController, Vector2[] data) : base()
    {
        Init(driftController);
        dataTable = data;
        AchieveType = AchievementType.ClippingZone;
    }

    public override void Update(float dt)
    {
        if ( m_driftController == false )
            return;

        if ( m_driftController.queueClippingZones.Count > 0 )
        {
            ClippingZoneInfo zoneInfo = m_driftController.DequeueClippingZoneInfo();
            //Если задание идет - добавляется очковое действие
            if (m_driftController.isDrift)
            {
                int typeOfPoints = 0;
                onAchievementReceive.Invoke(AchieveType, typeOfPoints, dataTable[2].y);
                //Считаем скорость
                int units = 250;
                // The speed bonus uses the zone's minimum speed. It gives 250 units at 80 or more,
                // 500 at 95 or more and 750 at 110 or more, shown as a popup and raised as an
                // Addition event.
                if (zoneInfo.minSpeed >= 80)
                {
                    if ( zoneInfo.minSpeed >= 110 )
                    {
                        units *= 3;
                    }
                    else if (zoneInfo.minSpeed >= 95)
                    {
                        units *= 2;
                    }
                    UIDriftEventsContext.ShowAddition(AchieveType, LocalizationKeys.driftevent_clippingspeed, typeOfPoints, Mathf.FloorToInt(units));
                    onAchievementReceive.Invoke(AchievementType.Addition, typeOfPoints, units);

                }
            }
        }
    }
}
