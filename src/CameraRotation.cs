using UnityEngine;

// The garage camera that orbits the car: a direction (degrees around the car) and an elevation (degrees above
// the ground) at a distance from the car's centre. The player turns it (mouse or right stick) and zooms it when
// zoom is allowed; left alone it idles around the car. It can be sent to a place over a time, stopped, or left
// to a virtual camera of the customisation presets.
public class CameraRotation : MonoBehaviour
{
	public struct SphCoord
	{
		public float direction;
		public float elevation;
	}

	private static CameraRotation s_instance;

	public Vector3 center = new Vector3(0f, 0.6f, 0f);
	public float distanceFromCenter = 6f;
	public float distanceFromCenterMin = 3.5f;
	public float distanceFromCenterMax = 10f;
	public float minElevation = -2f;
	public float maxElevation = 70f;
	// degrees per second of the idle turn, and the seconds without input before it starts
	public float idleSpeed = 6f;
	public float idleDelay = 4f;
	public float zoomSpeed = 2f;

	private SphCoord m_coord = new SphCoord { direction = 135f, elevation = 12f };
	private readonly CameraInputController m_input = new CameraInputController();
	private bool m_idle = true;
	private bool m_stopped;
	private bool m_customCamera;
	private float m_lastInputTime;

	// a move to a place over a time
	private bool m_moving;
	private SphCoord m_moveFrom;
	private SphCoord m_moveTo;
	private float m_moveDistanceFrom;
	private float m_moveDistanceTo;
	private Vector3 m_moveCenterFrom;
	private Vector3 m_moveCenterTo;
	private float m_moveTime;
	private float m_moveDuration;

	private Vector3 m_defaultCenter;
	private float m_defaultDistance;

	public static CameraRotation instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = FindObjectOfType<CameraRotation>();
			}
			return s_instance;
		}
	}

	// the player may zoom
	public bool useZoom { get; set; }

	// the camera turns by itself when left alone
	public bool canIdle { get; set; } = true;

	// the pointer's press is not for the camera (it is over a control)
	public bool skipToRotateByMouse { get; set; }

	public bool isIdle => m_idle && canIdle && !m_stopped && !m_customCamera;

	public void SetDistanceFromCenter(float distance)
	{
		distanceFromCenter = Mathf.Clamp(distance, distanceFromCenterMin, distanceFromCenterMax);
		Apply();
	}

	// back to orbiting, idling when allowed
	public void SetIdle()
	{
		m_stopped = false;
		m_customCamera = false;
		m_idle = true;
		m_lastInputTime = Time.unscaledTime - idleDelay;
	}

	// holds the camera where it is
	public void Stop()
	{
		m_stopped = true;
		m_idle = false;
		m_moving = false;
	}

	// a virtual camera of a preset shows the car; the orbit waits until SetIdle or the player turns it
	public void SetCustomVirtualCamera()
	{
		m_customCamera = true;
		m_moving = false;
	}

	public void SetDirectionAndElevation(float direction, float elevation)
	{
		m_coord.direction = Mathf.Repeat(direction, 360f);
		m_coord.elevation = Mathf.Clamp(elevation, minElevation, maxElevation);
		m_moving = false;
		Apply();
	}

	// where the transform is, as seen from the garage camera's centre
	public static void CalcDirectionAndElevation(Transform target, out SphCoord coord)
	{
		Vector3 origin = instance != null ? instance.center : Vector3.zero;
		Vector3 offset = target.position - origin;
		coord.direction = Mathf.Repeat(Mathf.Atan2(offset.x, offset.z) * Mathf.Rad2Deg, 360f);
		float flat = new Vector2(offset.x, offset.z).magnitude;
		coord.elevation = Mathf.Atan2(offset.y, flat) * Mathf.Rad2Deg;
	}

	// turns the camera over the time so that it looks along the rotation's forward at the centre
	public void RotateToPosition(Quaternion rotation, float duration)
	{
		Vector3 look = rotation * Vector3.forward;
		Vector3 offset = -look;
		var target = new SphCoord
		{
			direction = Mathf.Atan2(offset.x, offset.z) * Mathf.Rad2Deg,
			elevation = Mathf.Atan2(offset.y, new Vector2(offset.x, offset.z).magnitude) * Mathf.Rad2Deg
		};
		StartMove(target, distanceFromCenter, center, duration);
	}

	// turns the camera to the place over the time, back at the default centre and distance; resetIdle lets it
	// idle again when it gets there
	public void RotateToPositionResetCenterAndDistance(SphCoord target, float duration, bool resetIdle)
	{
		StartMove(target, m_defaultDistance, m_defaultCenter, duration);
		m_idle = resetIdle;
	}

	private void Awake()
	{
		if (s_instance == null)
		{
			s_instance = this;
		}
		m_defaultCenter = center;
		m_defaultDistance = distanceFromCenter;
		m_lastInputTime = -idleDelay;
	}

	private void OnDestroy()
	{
		if (s_instance == this)
		{
			s_instance = null;
		}
	}

	private void Update()
	{
		float dt = Time.unscaledDeltaTime;

		if (m_moving)
		{
			m_moveTime += dt;
			float t = m_moveDuration > 0f ? Mathf.Clamp01(m_moveTime / m_moveDuration) : 1f;
			float smooth = t * t * (3f - 2f * t);
			m_coord.direction = Mathf.LerpAngle(m_moveFrom.direction, m_moveTo.direction, smooth);
			m_coord.elevation = Mathf.Lerp(m_moveFrom.elevation, m_moveTo.elevation, smooth);
			distanceFromCenter = Mathf.Lerp(m_moveDistanceFrom, m_moveDistanceTo, smooth);
			center = Vector3.Lerp(m_moveCenterFrom, m_moveCenterTo, smooth);
			if (t >= 1f)
			{
				m_moving = false;
				m_lastInputTime = Time.unscaledTime;
			}
			Apply();
			return;
		}

		if (m_stopped)
		{
			return;
		}

		float deltaX = 0f, deltaY = 0f, deltaDistance = 0f;
		if (!skipToRotateByMouse && GameInput.InputManager.instance != null)
		{
			m_input.CalcStandalone(dt, ref deltaX, ref deltaY, ref deltaDistance);
		}
		if (deltaX != 0f || deltaY != 0f || (useZoom && deltaDistance != 0f))
		{
			m_customCamera = false;
			m_lastInputTime = Time.unscaledTime;
			m_coord.direction = Mathf.Repeat(m_coord.direction + deltaX, 360f);
			m_coord.elevation = Mathf.Clamp(m_coord.elevation + deltaY, minElevation, maxElevation);
			if (useZoom)
			{
				distanceFromCenter = Mathf.Clamp(distanceFromCenter - deltaDistance * zoomSpeed, distanceFromCenterMin, distanceFromCenterMax);
			}
		}
		else if (isIdle && Time.unscaledTime - m_lastInputTime >= idleDelay)
		{
			m_coord.direction = Mathf.Repeat(m_coord.direction + idleSpeed * dt, 360f);
		}

		if (!m_customCamera)
		{
			Apply();
		}
	}

	private void StartMove(SphCoord target, float distance, Vector3 newCenter, float duration)
	{
		m_customCamera = false;
		m_stopped = false;
		m_moving = true;
		m_moveFrom = m_coord;
		m_moveTo = new SphCoord
		{
			direction = target.direction,
			elevation = Mathf.Clamp(target.elevation, minElevation, maxElevation)
		};
		m_moveDistanceFrom = distanceFromCenter;
		m_moveDistanceTo = Mathf.Clamp(distance, distanceFromCenterMin, distanceFromCenterMax);
		m_moveCenterFrom = center;
		m_moveCenterTo = newCenter;
		m_moveTime = 0f;
		m_moveDuration = Mathf.Max(0f, duration);
	}

	// puts the camera at its place on the orbit, looking at the centre
	private void Apply()
	{
		float dir = m_coord.direction * Mathf.Deg2Rad;
		float elev = m_coord.elevation * Mathf.Deg2Rad;
		Vector3 offset = new Vector3(Mathf.Sin(dir) * Mathf.Cos(elev), Mathf.Sin(elev), Mathf.Cos(dir) * Mathf.Cos(elev)) * distanceFromCenter;
		transform.position = center + offset;
		transform.LookAt(center);
	}
}
