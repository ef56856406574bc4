/*
 * Data record for one clipping-point touch; BaseClippingPoint sets touched before handing it to
 * the drift controller.
 */
using UnityEngine;

namespace PelvaLix.Gameplay.ClippingZone
{
    public class ClippingPointInfo
    {
        public float minDistanceFront;
        public float minDistanceRear;
        public float timeEnter;
        public bool touched;
        public float timeDriftPoint;
        public float minSpeed;
        public Vector2 coloredStripesLengths;
    }
}
