using UnityEngine;

// A place on the track where a car is put: its transform is the car's position and heading.
public class StartPosition : MonoBehaviour
{
	public void GetPose(out Vector3 position, out Quaternion rotation)
	{
		position = transform.position;
		rotation = transform.rotation;
	}
}
