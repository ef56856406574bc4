/*
 * Combines the Kiss the Wall entry conditions. Init creates a child object holding the angle,
 * speed and distance checkers and initializes each one. CheckAllEntryConditions passes only when
 * every checker passes. SubscribeWallDetection relays the distance checker's wall event, so it
 * must be called after Init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class KissTheWallChecker : MonoBehaviour
{
    private List<IKissTheWallChecker> m_checkers;
    private DriftController m_driftController;
    private KissTheWallCarConfig m_config;
    private IKissTheWallDetector m_distancer;

    public void Init(DriftController driftController, KissTheWallCarConfig carConfig)
    {
        m_driftController = driftController;
        m_config = carConfig;
        m_checkers = new List<IKissTheWallChecker>();
        // The list must exist before creation adds to it.
        CreateAllCheckers();
    }
    
    private void CreateAllCheckers()
    {
        GameObject parent = new GameObject("KissTheWallCheckers");
        parent.transform.SetParent(transform, false);

        m_checkers.Add(parent.AddComponent<KissTheWallAngleChecker>());
        m_checkers.Add(parent.AddComponent<KissTheWallSpeedChecker>());
        // Checks run in this order and stop at the first failure. The distance checker's raycasts
        // and UI event therefore happen only when angle and speed already pass.
        m_checkers.Add(parent.AddComponent<KissTheWallDistanceChecker>());
        
        // Picks up the distance checker, the only one of the three that detects walls.
        m_distancer = parent.GetComponent<IKissTheWallDetector>();

        foreach (var checker in m_checkers)
        {
            checker.InitChecker(m_driftController, m_config);
        }
    }

    public bool CheckAllEntryConditions()
    {
        // Returns false before Init has run.
        if(m_checkers == null) return false;
        
        foreach (var checker in m_checkers)
        {
            if (!checker.CheckCondition())
                return false;
        }
        return true;
    }

    public void SubscribeWallDetection(Action<Vector3,Vector3,float> action)
    {
        if (m_distancer != null)
        {
            m_distancer.OnWallDetectedEvent += action;
        }
    }
}
