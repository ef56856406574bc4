using UnityEngine;

// A place of the garage camera (GarageCameraManager moves the camera to it at the speed).
public class CameraRotationTemplate : ScriptableObject
{
	public Vector3 position;
	public Quaternion rotation = Quaternion.identity;
	public float speed = 5f;
}
