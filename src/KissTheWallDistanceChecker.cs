/*
 * Tests whether the car's outer side is close enough to a wall during a drift, and reports
 * detected walls for the UI. InitChecker has the car create left and right check points and
 * attaches a ray-casting trigger checker to each one. CheckCondition picks the point opposite the
 * drift side, asks it for the nearest wall and raises OnWallDetectedEvent with the car point, wall
 * point and distance.
 */
using System;
using UnityEngine;

public class KissTheWallDistanceChecker : MonoBehaviour, IKissTheWallChecker, IKissTheWallDetector
{
    private KissTheWallTriggerChecker[] m_triggerList;
    private KissTheWallCarConfig m_carConfig;
    private DriftController m_driftController;
    private KissTheWallTriggerChecker m_activeChecker;

    public event Action<Vector3,Vector3,float> OnWallDetectedEvent;

    public void InitChecker(DriftController driftController, KissTheWallCarConfig config)
    {
        m_carConfig = config;
        m_driftController = driftController;
        // The config must be set first, because the trigger points are built from it.
        CreateTriggerPoints(driftController.raceCar);
    }

    private void CreateTriggerPoints(RaceCar car)
    {
        // With no car the list stays null and CheckCondition always fails.
        if(car == null)
            return;
        
        car.CreateWallCheckPoints(transform, out GameObject leftPoint, out GameObject rightPoint);
        
        
        
        m_triggerList = new[]
        {
            CreatTriggerPoint(leftPoint.gameObject, false, m_carConfig),
            CreatTriggerPoint(rightPoint.gameObject, true, m_carConfig)
        };
    }

    private KissTheWallTriggerChecker CreatTriggerPoint(GameObject pointGO, bool right, KissTheWallCarConfig config)
    {
        var checker = pointGO.AddComponent<KissTheWallTriggerChecker>();
        checker.Initialize(config, right);
        return checker;
    }

    public bool CheckCondition()
    {
        if(m_triggerList == null)
            return false;
        
        m_activeChecker = GetActivePoint();
        // A null Transform from GetNearestWall means no acceptable hit within maxDistance.
        if (m_activeChecker != null && m_activeChecker.GetNearestWall())
        {
            var vector = m_activeChecker.vector;
            var distance = vector.magnitude;
            var point = m_activeChecker.transform.position;
            // The event fires for any wall within maxDistance, even one beyond detectDistance. For
            // example, with detectDistance 1.5 and a wall at 2.0, the UI gets distance 2 but the
            // condition fails.
            OnWallDetectedEvent?.Invoke(point, point + vector, distance);
            if (distance <= m_carConfig.detectDistance)
            {
                return true;
            }
        }

        return false;
    }

    private KissTheWallTriggerChecker GetActivePoint()
    {
        // The side opposite the drift direction is the one facing the wall. Any other drift side
        // gives null, which fails the condition.
        switch (m_driftController.driftSide)
        {
            case DriftController.DriftSide.Left:
                return GetRightPoint();
            case DriftController.DriftSide.Right:
                return GetLeftPoint();
            default:
                return null;
        }
    }

    private KissTheWallTriggerChecker GetLeftPoint()
    {
        // Returns the first point whose flag is false, or null if there is none.
        foreach (var trigger in m_triggerList)
        {
            if (!trigger.right)
                return trigger;
        }

        return null;
    }

    private KissTheWallTriggerChecker GetRightPoint()
    {
        foreach (var trigger in m_triggerList)
        {
            if (trigger.right)
                return trigger;
        }

        return null;
    }
}
