/*
 * Scores clipping points queued by the DriftController, one point per Update. A point is scored
 * when the car is drifting or when the point was touched, and other points are dequeued and
 * dropped. The reward index says which end of the car came closer, plus 2 when the point was
 * touched. The value comes from the table row picked by the distance stripes. An untouched point
 * passed at 80 speed or more also earns a speed Addition.
 */
using PelvaLix.Gameplay.ClippingZone;
using UnityEngine;

public class DriftClippingPointAchievement : BaseDriftAchievement
{
    private readonly UnityEngine.Vector2[] dataTable;

    public DriftClippingPointAchievement()
    {
        Reset();
    }
    public DriftClippingPointAchievement(DriftController driftController, Vector2[] data) : base()
    {
        Init(driftController);
        dataTable = data;
        AchieveType = AchievementType.ClippingPoint;
    }

    public override void Update(float dt)
    {
        if (m_driftController == false)
            return;

        if (m_driftController.queueClippingPoints.Count > 0)
        {
            ClippingPointInfo pointInfo = m_driftController.DequeueClippingPointInfo();
            //Если задание идет - добавляется очковое действие
            if (m_driftController.isDrift || pointInfo.touched)
            {
                int typeOfPoints;
                float minDistance = Mathf.Min(
                    pointInfo.minDistanceFront, pointInfo.minDistanceRear);
                int driftPointIndex = pointInfo.minDistanceFront < pointInfo.minDistanceRear ? 0 : 1;
                // A touched point moves the index to 2 or 3 and pays a value of 0. Otherwise the
                // closer distance is compared with the first stripe length and then the second, so
                // the stripes are expected to ascend and dataTable needs at least three rows.
                if (pointInfo.touched)
                {
                    driftPointIndex+=2;
                    typeOfPoints = 2;
                }
                else if (minDistance <= pointInfo.coloredStripesLengths[0])
                {
                    // Point was gained - typeOfPoints is gained
                    typeOfPoints = 2;
                }
                else if (minDistance <= pointInfo.coloredStripesLengths[1])
                {
                    // Point wasn't gained or touched - typeOfPoints is medium
                    typeOfPoints = 1;
                }
                else
                {
                    // Point was missed - typeOfPoints is miss
                    typeOfPoints = 0;
                }

                if (typeOfPoints > -1)
                {
                    onAchievementReceive.Invoke(AchieveType, driftPointIndex, pointInfo.touched ? 0 : dataTable[typeOfPoints].y);
                    //Считаем скорость
                    int units = 250;
                    // The speed bonus is 250 units at 80 or more, 500 at 95 or more, and 750 at
                    // 110 or more. For example, a minimum speed of 100 gives 500.
                    if (pointInfo.minSpeed >= 80 && !pointInfo.touched)
                    {
                        if (pointInfo.minSpeed >= 110)
                        {
                            units *= 3;
                        }
                        else if (pointInfo.minSpeed >= 95)
                        {
                            units *= 2;
                        }

                        UIDriftEventsContext.ShowAddition(AchieveType, LocalizationKeys.driftevent_clippingspeed, driftPointIndex, Mathf.FloorToInt(units));
                        onAchievementReceive.Invoke(AchievementType.Addition, driftPointIndex, units);
                    }
                }
            }
        }
    }
}
