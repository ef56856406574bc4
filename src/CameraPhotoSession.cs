using Cinemachine;
using UnityEngine;

// The photo mode camera: a virtual camera orbiting the watched car round a point of it (its centre or a
// corner), with the orbit turned and zoomed by the player, at a height above the point and a tilt.
public class CameraPhotoSession : MonoBehaviour
{
	public enum PhotoSessionCameraTarget
	{
		Center,
		FrontLeft,
		FrontRight,
		RearLeft,
		RearRight
	}

	private const float MIN_DISTANCE = 1.5f;
	private const float MAX_DISTANCE = 15f;
	private const float MIN_PITCH = -10f;
	private const float MAX_PITCH = 80f;

	private CinemachineVirtualCamera m_virtualCamera;
	private PhotoSessionCameraTarget m_target = PhotoSessionCameraTarget.Center;
	private float m_yaw = 150f;
	private float m_pitch = 10f;
	private float m_distance = 6f;
	private float m_height = 0.5f;
	private float m_tilt;

	public CinemachineVirtualCamera virtualCamera
	{
		get
		{
			if (m_virtualCamera == null)
			{
				m_virtualCamera = GetComponent<CinemachineVirtualCamera>() ?? gameObject.AddComponent<CinemachineVirtualCamera>();
			}
			return m_virtualCamera;
		}
	}

	public PhotoSessionCameraTarget target => m_target;

	public void ChangeTarget(PhotoSessionCameraTarget target)
	{
		m_target = target;
		UpdateCameraPosition(0f, 0f, 0f);
	}

	public PhotoSessionCameraTarget NextTarget()
	{
		ChangeTarget((PhotoSessionCameraTarget)(((int)m_target + 1) % 5));
		return m_target;
	}

	public PhotoSessionCameraTarget PrevTarget()
	{
		ChangeTarget((PhotoSessionCameraTarget)(((int)m_target + 4) % 5));
		return m_target;
	}

	public void SetFOV(float fov)
	{
		virtualCamera.m_Lens.FieldOfView = fov;
		Camera view = GetComponentInChildren<Camera>(true);
		if (view != null)
		{
			view.fieldOfView = fov;
		}
	}

	public void SetHeight(float height)
	{
		m_height = height;
		UpdateCameraPosition(0f, 0f, 0f);
	}

	public void SetTilt(float tilt)
	{
		m_tilt = tilt;
		UpdateCameraPosition(0f, 0f, 0f);
	}

	// turns the orbit round the point (x: yaw, y: pitch, degrees) and moves the camera nearer or farther (z, m)
	public void UpdateCameraPosition(float deltaX, float deltaY, float deltaZ)
	{
		m_yaw += deltaX;
		m_pitch = Mathf.Clamp(m_pitch + deltaY, MIN_PITCH, MAX_PITCH);
		m_distance = Mathf.Clamp(m_distance - deltaZ, MIN_DISTANCE, MAX_DISTANCE);

		RaceCar car = CameraSwitch.instance != null ? CameraSwitch.instance.GetCar() : null;
		if (car == null || car.pelvaLix == null)
		{
			return;
		}
		Vector3 focus = car.getTransform.TransformPoint(GetLocalPoint(car)) + Vector3.up * m_height;
		Quaternion orbit = Quaternion.Euler(m_pitch, car.getTransform.eulerAngles.y + m_yaw, 0f);
		Vector3 position = focus - orbit * Vector3.forward * m_distance;
		Quaternion look = Quaternion.LookRotation(focus - position, Vector3.up) * Quaternion.Euler(0f, 0f, m_tilt);
		transform.SetPositionAndRotation(position, look);
	}

	// the point of the car the camera turns round, in the car's space
	private Vector3 GetLocalPoint(RaceCar car)
	{
		Bounds bounds = car.pelvaLix.bounds;
		switch (m_target)
		{
			case PhotoSessionCameraTarget.FrontLeft:
				return new Vector3(bounds.min.x, bounds.center.y, bounds.max.z);
			case PhotoSessionCameraTarget.FrontRight:
				return new Vector3(bounds.max.x, bounds.center.y, bounds.max.z);
			case PhotoSessionCameraTarget.RearLeft:
				return new Vector3(bounds.min.x, bounds.center.y, bounds.min.z);
			case PhotoSessionCameraTarget.RearRight:
				return new Vector3(bounds.max.x, bounds.center.y, bounds.min.z);
			default:
				return bounds.center;
		}
	}
}
