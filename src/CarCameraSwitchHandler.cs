using UnityEngine;

// On a car: where the cockpit camera sits (the markers at the driver's head) and what the driver shows as the
// camera goes inside the car and out of it (the head is hidden from the cockpit camera).
public class CarCameraSwitchHandler : MonoBehaviour
{
	private const string DRIVER_NAME = "Driver";
	private const string HEAD_NAME = "Head";

	private CameraPartMarker[] m_cameraPlaceObjects;
	private GameObject m_head;
	private bool m_outside = true;
	private bool? m_forcedHead;

	public CameraPartMarker[] cameraPlaceObjects
	{
		get
		{
			if (m_cameraPlaceObjects == null || m_cameraPlaceObjects.Length == 0 || m_cameraPlaceObjects[0] == null)
			{
				m_cameraPlaceObjects = FindOrMakeMarkers();
			}
			return m_cameraPlaceObjects;
		}
	}

	// the camera moved outside the car (the head shows) or into the cockpit (it is hidden)
	public void OnChangeCameraView(bool outside)
	{
		m_outside = outside;
		UpdateHead();
	}

	// the head shown or hidden whatever the camera (another player's car watched from its cockpit); with
	// the camera's view again once it is released
	public void ForcedChangeDriverHead(bool visible)
	{
		m_forcedHead = visible;
		UpdateHead();
	}

	private void UpdateHead()
	{
		if (m_head == null)
		{
			m_cameraPlaceObjects = FindOrMakeMarkers();
		}
		if (m_head != null)
		{
			m_head.SetActive(m_forcedHead ?? m_outside);
		}
	}

	private CameraPartMarker[] FindOrMakeMarkers()
	{
		CameraPartMarker[] markers = GetComponentsInChildren<CameraPartMarker>(true);
		if (markers.Length > 0)
		{
			m_head = markers[0].gameObject;
			return markers;
		}
		Transform driver = transform.Find(DRIVER_NAME);
		var head = new GameObject(HEAD_NAME);
		head.transform.SetParent(driver != null ? driver : transform, false);
		head.transform.localPosition = driver != null ? new Vector3(0f, 0.65f, 0f) : new Vector3(-0.35f, 1.15f, -0.1f);
		m_head = head;
		return new[] { head.AddComponent<CameraPartMarker>() };
	}
}
