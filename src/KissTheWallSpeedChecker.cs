/*
 * Passes the Kiss the Wall entry check when the car's speed in km/h is at least the configured
 * minimum, inclusive.
 */
using UnityEngine;

public class KissTheWallSpeedChecker : MonoBehaviour, IKissTheWallChecker
{
    private PelvaLix.Car m_car;
    private float m_minDriftSpeed;

    public void InitChecker(DriftController driftController, KissTheWallCarConfig config)
    {
        m_car = driftController.raceCar.pelvaLix;
        m_minDriftSpeed = config.minDriftSpeed;
    }

    public bool CheckCondition()
    {
        return m_car.speedKMH >= m_minDriftSpeed;
    }
}
