using System;
using CarModelSystem;
using CarSystems;
using CarSystems.Runtime;
using CarSystems.StateSync;
using DB.Meta;
using DI;
using PelvaLix;
using SyncMultiplayer;
using UnityEngine;

// A car in the game (the garage car, the player's car in a race, another player's car in a room): the car of the
// database it is (metaInfo) and its setup (profileMetaInfo), its model, engine swap, engine and lights, its
// contact with the ground, and the state the race and the network code set on it.
public class RaceCar : BaseCar
{
	// how fast the shown steering follows the car's steering, 1/s
	private const float STEER_SMOOTH_SPEED = 8f;
	// a car below this height or faster than this is broken
	private const float BROKEN_HEIGHT = -1000f;
	private const float BROKEN_SPEED = 500f;
	// a held car found farther than this from its place was put somewhere else, m
	private const float TELEPORT_DISTANCE = 0.5f;

	private CarModel m_carModel;
	private CarEngineController m_engineController;
	private CarHeadlights m_headlights;
	private PositionOnSpline m_positionOnSpline;
	private GroundDetector m_groundDetector;
	private readonly CarVisualLoading m_visualLoading = new CarVisualLoading();
	private GamePrefs m_prefs;
	private float m_smoothSteer;
	private Vector3 m_spawnPosition;
	private Quaternion m_spawnRotation = Quaternion.identity;
	private GameObject m_driver;
	private bool m_lockState;
	private Vector3 m_lockPosition;
	private Quaternion m_lockRotation = Quaternion.identity;

	public PlayerCar metaInfo { get; set; }

	public PlayerCarProfile profileMetaInfo { get; set; }

	public int carId => metaInfo != null ? metaInfo.id : -1;

	public CarModel carModel
	{
		get
		{
			if (m_carModel == null)
			{
				m_carModel = GetComponent<CarModel>();
				if (m_carModel == null)
				{
					m_carModel = gameObject.AddComponent<CarModel>();
				}
			}
			return m_carModel;
		}
	}

	public CarSwap swap { get; } = new CarSwap();

	public CarEngineController engineController => m_engineController ?? (m_engineController = new CarEngineController(this));

	public CarHeadlights flares
	{
		get
		{
			if (m_headlights == null)
			{
				m_headlights = GetComponentInChildren<CarHeadlights>(true);
				if (m_headlights == null)
				{
					m_headlights = gameObject.AddComponent<CarHeadlights>();
				}
			}
			return m_headlights;
		}
	}

	public GamePrefs prefs
	{
		get
		{
			if (m_prefs == null)
			{
				m_prefs = DependencyInjector.Resolve<GamePrefs>();
			}
			return m_prefs;
		}
	}

	public PositionOnSpline positionOnSpline
	{
		get
		{
			if (m_positionOnSpline == null)
			{
				m_positionOnSpline = GetComponent<PositionOnSpline>();
				if (m_positionOnSpline == null)
				{
					m_positionOnSpline = gameObject.AddComponent<PositionOnSpline>();
				}
			}
			return m_positionOnSpline;
		}
	}

	public CarCameraSwitchHandler driverCamSwitchHandler { get; set; }

	public DriftController attachedDriftController { get; set; }

	// the car's physics collider (on an object of its own, whose layer the race sets)
	public BoxCollider bodyCollider { get; set; }

	// the room player whose car this is (null outside a room)
	public NetworkPlayer networkPlayer { get; set; }

	public Color networkColor { get; set; } = Color.white;

	// how closely the network follows the car (level of detail): 0, 0.5 or 1
	public float networkQuality { get; set; } = 1f;

	public bool isNetworkCar => networkPlayer != null && !networkPlayer.IsLocal;

	public bool isLocalPlayer => networkPlayer == null || networkPlayer.IsLocal;

	// the car is held in place (start grid, garage stand): the engine may rev, the car does not move
	public bool lockState
	{
		get => m_lockState;
		set
		{
			if (value && !m_lockState)
			{
				m_lockPosition = transform.position;
				m_lockRotation = transform.rotation;
			}
			m_lockState = value;
		}
	}

	// held while a camera move plays
	public bool lockedByCamera { get; set; }

	// traction control
	public bool useTC { get; set; }

	// the clutch is kicked (drift clutch kick), and the player's clutch pedal
	public bool isClutchKick { get; set; }

	public float raceCarClutchInputVal { get; set; }

	// reverse gear is refused until this game time
	public float disableRGearTime { get; set; }

	// the car's body takes no vinyls (one of its parts does not)
	public bool vinylsNotSupport { get; set; }

	public Transform[] wheelCapsParents
	{
		get
		{
			CarWheelModel[] wheels = carModel.carWheels;
			var hubs = new Transform[wheels.Length];
			for (int i = 0; i < wheels.Length; i++)
			{
				hubs[i] = wheels[i].hub;
			}
			return hubs;
		}
	}

	public bool headlightsEnabled => flares.isOn;

	// the visual (parts, paints, vinyls) has finished loading
	public event Action<RaceCar> OnCarVisualLoadFinishEvent;

	public event Action<Collision> OnCollisionEnterEvent;

	// parts still loading (a colour-only change loads none)
	public bool IsLoadingVisualInProgress => m_visualLoading.inProgress && carModel.IsLoading();

	public bool IsVisualLoaded => m_visualLoading.loaded && !m_visualLoading.inProgress && !carModel.IsLoading();

	public int LastLoadVisualHash => m_visualLoading.lastHash;

	public bool EngineModelLoaded => !swap.Attached || swap.IsEngineModelLoaded();

	public bool IsLiveryReady => IsVisualLoaded && carModel.livery.isReady;

	// ground contact, from the wheels' patches
	public bool onGround => groundDetector.onGround;

	public bool offRoad => groundDetector.offRoad;

	public bool flipped => groundDetector.flipped;

	public int wheelsCountOnGround => groundDetector.wheelsCountOnGround;

	public int wheelsCountOnTrack => groundDetector.WheelsCountOnTrack;

	// driving against the track's direction
	public bool wrongWay => m_positionOnSpline != null && m_positionOnSpline.track != null && m_positionOnSpline.isMovingInReverseDirection;

	// from the car's origin to its front and rear ends, m
	public float lengthFront => pelvaLix.bounds.max.z;

	public float lengthRear => -pelvaLix.bounds.min.z;

	public bool isSequentialTransmissionAvailable => profileMetaInfo != null && (profileMetaInfo.name == "Ultimate" || profileMetaInfo.name == "Racing");

	public bool isWasteGateAvailable => isSequentialTransmissionAvailable && pelvaLix.engineTurboCharged
		&& prefs.carSettings.GetWastegate(carId, profileMetaInfo.name);

	private GroundDetector groundDetector => m_groundDetector ?? (m_groundDetector = new GroundDetector(this));

	// the car of the database with its setup; the factory calls it before the visual is applied
	public void Init(PlayerCar meta, PlayerCarProfile profile)
	{
		metaInfo = meta;
		profileMetaInfo = profile;
		name = meta != null ? "Car_" + meta.name : "Car";
		if (profile != null)
		{
			this.InitDesc(profile.asset);
		}
	}

	public override void SetDesc(Desc desc, bool keepState = false)
	{
		if (desc == null)
		{
			return;
		}
		UpdateWheelGeometry(desc);
		base.SetDesc(desc, keepState);

		// the body's collider covers the body
		BoxCollider body = bodyCollider;
		if (body != null && desc.pelvaLixDesc != null && desc.pelvaLixDesc.weight != null)
		{
			body.center = desc.pelvaLixDesc.weight.bounds.center;
			body.size = desc.pelvaLixDesc.weight.bounds.size;
		}
	}

	public void StartLoadingVisual(int hash)
	{
		m_visualLoading.Start(hash);
	}

	public void SetHeadlightsEnabled(bool enabled, bool playSound = true, bool force = false)
	{
		if (!force && headlightsEnabled == enabled)
		{
			return;
		}
		flares.SetOn(enabled);
		if (playSound && isLocalPlayer)
		{
			SoundController.Play2DUISound(SoundSample.DefaultBtn, 0.1f);
		}
	}

	// puts the car on the ground under it, upright along its heading; resetVelocity also stops it
	public void AlignCarPositionAtSpawn(bool resetVelocity = false)
	{
		Vector3 position = transform.position;
		float ground = float.NegativeInfinity;
		foreach (RaycastHit hit in Physics.RaycastAll(position + Vector3.up * 2f, Vector3.down, 50f))
		{
			// the nearest ground below that is not this car
			if (hit.collider != null && !hit.collider.transform.IsChildOf(transform) && hit.point.y > ground)
			{
				ground = hit.point.y;
			}
		}
		if (!float.IsNegativeInfinity(ground))
		{
			position.y = ground;
		}
		Vector3 forward = Vector3.ProjectOnPlane(transform.forward, Vector3.up);
		if (forward.sqrMagnitude < 0.0001f)
		{
			forward = Vector3.forward;
		}
		transform.SetPositionAndRotation(position, Quaternion.LookRotation(forward.normalized, Vector3.up));
		m_spawnPosition = position;
		m_spawnRotation = transform.rotation;
		m_lockPosition = m_spawnPosition;
		m_lockRotation = m_spawnRotation;
		if (resetVelocity)
		{
			getRigidbody.velocity = Vector3.zero;
			getRigidbody.angularVelocity = Vector3.zero;
		}
	}

	public void ClearSmoke()
	{
		foreach (BaseWheelSmoke smoke in GetComponentsInChildren<BaseWheelSmoke>(true))
		{
			smoke.ClearSmoke();
		}
	}

	public void SetSmokeColor(Color color, Action<BaseWheelSmoke> callForPS = null)
	{
		foreach (BaseWheelSmoke smoke in GetComponentsInChildren<BaseWheelSmoke>(true))
		{
			smoke.SetSmokeColor(color, callForPS);
		}
	}

	// two points at the car's left and right sides, children of parent (for the wall distance checks)
	public void CreateWallCheckPoints(Transform parent, out GameObject leftPoint, out GameObject rightPoint)
	{
		Bounds bounds = pelvaLix.bounds;
		leftPoint = new GameObject("WallCheckLeft");
		rightPoint = new GameObject("WallCheckRight");
		leftPoint.transform.SetParent(parent, false);
		rightPoint.transform.SetParent(parent, false);
		leftPoint.transform.position = transform.TransformPoint(new Vector3(bounds.min.x, bounds.center.y, bounds.center.z));
		rightPoint.transform.position = transform.TransformPoint(new Vector3(bounds.max.x, bounds.center.y, bounds.center.z));
	}

	// where the car heads, flat on the ground
	public Vector3 GetDirectionForMinimap()
	{
		Vector3 forward = transform.forward;
		forward.y = 0f;
		return forward.sqrMagnitude > 0.0001f ? forward.normalized : Vector3.forward;
	}

	// the car's steering, smoothed for the steering wheel in the cockpit
	public float GetSmoothSteer()
	{
		return m_smoothSteer;
	}

	public void ResetSteer()
	{
		pelvaLix.SetSteer(0f, false, 0f);
		m_smoothSteer = 0f;
	}

	public bool IsPhysicsBroken()
	{
		Vector3 position = transform.position;
		Vector3 velocity = pelvaLix.velocity;
		return float.IsNaN(position.x) || float.IsNaN(position.y) || float.IsNaN(position.z)
			|| float.IsNaN(velocity.x) || float.IsNaN(velocity.y) || float.IsNaN(velocity.z)
			|| position.y < BROKEN_HEIGHT || velocity.magnitude > BROKEN_SPEED;
	}

	// the garage car goes back to its stand, still
	public void ResetBrokenPhysicsInGarage()
	{
		transform.SetPositionAndRotation(m_spawnPosition, m_spawnRotation);
		m_lockPosition = m_spawnPosition;
		m_lockRotation = m_spawnRotation;
		getRigidbody.velocity = Vector3.zero;
		getRigidbody.angularVelocity = Vector3.zero;
		pelvaLix.ResetTransmission();
	}

	public void SpawnNickNameUIPrefab(string nickName)
	{
		GUICommonNickNames.SpawnNickName(this, nickName);
	}

	public void UpdateNickName(string nickName)
	{
		GUICommonNickNames.UpdateNickName(this, nickName);
	}

	public void SetVisibleUIName(bool visible)
	{
		GUICommonNickNames.SetVisibleNick(this, visible);
	}

	// the driver (and the steering wheel) as the player's settings say
	public void UpdateDriverVisibility()
	{
		if (m_driver == null)
		{
			Transform driver = transform.Find("Driver");
			m_driver = driver != null ? driver.gameObject : null;
		}
		if (m_driver != null)
		{
			m_driver.SetActive(!prefs.globals.hideDriver);
		}
		GameObject wheel = carModel.GetPart(CarVisualManager.SteeringWheelId);
		if (wheel != null)
		{
			wheel.SetActive(!prefs.globals.hideWheel);
		}
	}

	// the glass as the player's settings say
	public void UpdateWindowsVisability()
	{
		bool hide = prefs.globals.hideWindows;
		foreach (Renderer renderer in carModel.skeleton.GetComponentsInChildren<Renderer>(true))
		{
			foreach (Material material in renderer.sharedMaterials)
			{
				if (material != null && material.name != null && material.name.Contains(CarVisualManager.GlassColorMaterialNamePart))
				{
					material.SetFloat("_Hidden", hide ? 1f : 0f);
				}
			}
		}
	}

	private void Awake()
	{
		m_spawnPosition = transform.position;
		m_spawnRotation = transform.rotation;
	}

	private void Update()
	{
		engineController.Update(Time.time);

		m_smoothSteer = Mathf.MoveTowards(m_smoothSteer, pelvaLix.GetSteer(), STEER_SMOOTH_SPEED * Time.deltaTime);

		if (m_visualLoading.inProgress && !carModel.IsLoading())
		{
			m_visualLoading.Finish();
			OnCarVisualLoadFinishEvent?.Invoke(this);
		}
	}

	private void FixedUpdate()
	{
		groundDetector.FixedUpdate(Time.fixedDeltaTime);

		if (m_lockState)
		{
			// held in place: the engine may rev, the car does not move (a car moved to another place is held there)
			if ((transform.position - m_lockPosition).sqrMagnitude > TELEPORT_DISTANCE * TELEPORT_DISTANCE)
			{
				m_lockPosition = transform.position;
				m_lockRotation = transform.rotation;
			}
			transform.SetPositionAndRotation(m_lockPosition, m_lockRotation);
			getRigidbody.velocity = Vector3.zero;
			getRigidbody.angularVelocity = Vector3.zero;
		}
		if (disableRGearTime > Time.time && pelvaLix.gear < 0)
		{
			pelvaLix.gear = 0;
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		OnCollisionEnterEvent?.Invoke(collision);
	}

	private void OnDestroy()
	{
		GUICommonNickNames.DisposeNick(this);
	}

	// the wheels stand where the body geometry puts them; camber and toe turn the knuckles the wheel hubs hang
	// on (the right wheels mirror the left)
	private void UpdateWheelGeometry(Desc desc)
	{
		foreach (CarWheelModel wheel in carModel.carWheels)
		{
			Transform knuckle = wheel.hub != null ? wheel.hub.parent : null;
			if (knuckle == null || knuckle == transform)
			{
				continue;
			}
			float side = wheel.isLeft ? 1f : -1f;
			float width = wheel.isFront ? desc.frontBaseWidth : desc.rearBaseWidth;
			float z = wheel.isFront ? desc.frontBaseZ : desc.rearBaseZ;
			CarDesc.Tyre tyre = wheel.isFront ? desc.pelvaLixDesc?.frontTyre : desc.pelvaLixDesc?.rearTyre;
			float radius = tyre != null ? tyre.radius : 0.33f;
			knuckle.localPosition = new Vector3(-side * width * 0.5f, desc.baseY + radius, z);

			float camber = wheel.isFront ? desc.frontCamber : desc.rearCamber;
			float toe = wheel.isFront ? desc.frontToe : desc.rearToe;
			knuckle.localRotation = Quaternion.Euler(0f, toe * side, camber * side);
		}
	}
}
