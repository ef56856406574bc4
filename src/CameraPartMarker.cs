using UnityEngine;

// Marks a point of the car that a camera sits at (the driver's head for the cockpit camera).
public class CameraPartMarker : MonoBehaviour
{
	public string partName = "head";
}
