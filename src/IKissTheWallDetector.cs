using System;
using UnityEngine;

// Finds the wall near the car's rear: the car's point, the wall's point and the distance between them.
public interface IKissTheWallDetector
{
	event Action<Vector3, Vector3, float> OnWallDetectedEvent;
}
