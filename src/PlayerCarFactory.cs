using System;
using System.Collections;
using System.Collections.Generic;
using CarModelSystem;
using CarProfile;
using Customization;
using DB;
using DB.Meta;
using DI;
using PelvaLix;
using SyncMultiplayer;
using UnityEngine;

// Makes the cars of the game: the player's car (garage and races), the other players' cars in a room and a
// hidden car that the setup statistics are measured on. A car is a GameObject with RaceCar on the PelvaLix
// physics (PelvaLix.Car), its model (blank placeholder art: the parts are named objects), wheels, an engine
// root for swaps and a driver; its visual is applied through CarVisualManager.
public class PlayerCarFactory
{
	public const string ENGINE_ROOT_TAG = "EngineRoot";

	// The engines of the swaps, kept for reuse when a car takes another engine.
	public class EnginesPool
	{
		private const string ENGINE_PREFAB_TEMPLATE = "prefabs/carsexteriorparts/engines/swap_{0}";

		private readonly Dictionary<int, Stack<GameObject>> m_pool = new Dictionary<int, Stack<GameObject>>();
		private Transform m_root;

		private Transform root
		{
			get
			{
				if (m_root == null)
				{
					var go = new GameObject("EnginesPool");
					go.SetActive(false);
					UnityEngine.Object.DontDestroyOnLoad(go);
					m_root = go.transform;
				}
				return m_root;
			}
		}

		// an engine of the swap: one from the pool, or a new one
		public GameObject GivePrefabPool(int engineId)
		{
			if (m_pool.TryGetValue(engineId, out Stack<GameObject> stack))
			{
				while (stack.Count > 0)
				{
					GameObject pooled = stack.Pop();
					if (pooled != null)
					{
						pooled.SetActive(true);
						return pooled;
					}
				}
			}

			var prefab = Resources.Load<GameObject>(string.Format(ENGINE_PREFAB_TEMPLATE, engineId));
			GameObject engine = prefab != null ? UnityEngine.Object.Instantiate(prefab) : new GameObject();
			engine.name = "engine_" + engineId;
			engine.SetActive(true);
			return engine;
		}

		public void ReturnToPool(int engineId, GameObject engine)
		{
			if (engine == null)
			{
				return;
			}
			if (!m_pool.TryGetValue(engineId, out Stack<GameObject> stack))
			{
				stack = new Stack<GameObject>();
				m_pool.Add(engineId, stack);
			}
			engine.SetActive(false);
			engine.transform.SetParent(root, false);
			if (!stack.Contains(engine))
			{
				stack.Push(engine);
			}
		}
	}

	private const string EFFECT_PREFAB_TEMPLATE = "Prefabs/Cars/Effects/{0}";

	// the sounds and effects of the car's prefab, each on an object of its own under the car: engine, turbo,
	// gearbox, shifts, exhaust pops with the rev limiter, tyres, crashes, tyre smoke and exhaust smoke
	private static readonly Type[] s_effects =
	{
		typeof(FMODCarEngine), typeof(FMODCarTurbo), typeof(FMODCarTransmission), typeof(FMODGearShifting),
		typeof(FMODPopExhaust), typeof(CarCustomRevLimiter), typeof(FMODTyreSound), typeof(FMODCarCollideSound),
		typeof(TireSmokeGpuEmitter), typeof(ExhaustSmoke)
	};

	private static readonly WheelIndex[] s_wheels =
	{
		WheelIndex.FrontLeft, WheelIndex.FrontRight, WheelIndex.RearLeft, WheelIndex.RearRight
	};

	[Dependency] private BaseModel m_model;
	[Dependency] private GamePrefs m_prefs;

	private CarVisualManager m_visualManager;
	private RaceCar m_calculationCar;

	public EnginesPool enginesPool { get; } = new EnginesPool();

	public CarVisualManager visualManager => m_visualManager ?? (m_visualManager = new CarVisualManager());

	// the player's car with the setup: the player's visual, tuning and engine
	public RaceCar CreateRaceCar(int carId, int profileId)
	{
		PlayerCar meta = m_model.GetById<PlayerCar>(carId);
		if (meta == null)
		{
			GameLog.Print(AlertLevel.Error, "CarFactory", $"No car {carId}");
			return null;
		}
		PlayerCarProfile profile = FindProfile(carId, profileId);

		RaceCar car = BuildCar(meta, profile);
		car.swap.Initialize(car);
		AddEffects(car);
		// the body parts apply the setup (with the player's tuning and the engine) before their own changes
		CarVisualManager.VisualSettings visual = m_prefs.carSettings.GetVisualForCar(carId) ?? NewVisual(meta);
		visualManager.ApplyVisual(CarVisualManager.CustomizationFlags.All, car, visual);
		car.engineController.SetIgnition(true);
		GameLog.Print(AlertLevel.Notify, "CarFactory", $"Created car {meta.name} ({carId}), setup {profile?.name}");
		return car;
	}

	// the car of a room player, with what the player sent: setup tuning, engine and visual (null visual: the
	// car's default look)
	public IEnumerator CreateNetworkRaceCar(NetworkPlayer player, int carId, ProfilesInfo.Profile profile, int swapId,
		CarVisualManager.VisualSettings visualSettings, Action<RaceCar> onCreated)
	{
		yield return null;

		PlayerCar meta = m_model.GetById<PlayerCar>(carId);
		if (meta == null)
		{
			GameLog.Print(AlertLevel.Error, "CarFactory", $"No car {carId} for a network player");
			onCreated?.Invoke(null);
			yield break;
		}
		PlayerCarProfile profileMeta = FindProfile(carId, profile != null ? profile.id : -1);

		RaceCar car = BuildCar(meta, profileMeta);
		car.networkPlayer = player;
		car.swap.Initialize(car, Math.Max(swapId, 0));
		AddEffects(car);

		CarVisualManager.VisualSettings visual = visualSettings != null ? visualSettings.Copy().MutateToLocalParts() : NewVisual(meta);
		if (!visual.IsCorrectForCar(meta, m_model))
		{
			visual = NewVisual(meta);
		}
		// the body parts apply the setup with the player's tuning (the one sent, not this player's own)
		visualManager.ApplyVisual(CarVisualManager.CustomizationFlags.All, car, visual,
			profileMeta != null ? profile ?? new ProfilesInfo.Profile(profileMeta.id) : null);
		car.engineController.SetIgnition(true);

		while (car != null && car.IsLoadingVisualInProgress)
		{
			yield return null;
		}
		onCreated?.Invoke(car);
	}

	// whether the part may be put on the car: parts made for another car do not fit
	public bool SpecialCarCanApplyPart(int carId, CarPart part)
	{
		if (part == null)
		{
			return false;
		}
		return part.carId == -1 || part.carId == carId;
	}

	// a hidden car with the setup's description and the player's tuning of it, to measure the setup on
	public RaceCar GetCalculationCar(int carId, int profileId)
	{
		PlayerCar meta = m_model.GetById<PlayerCar>(carId);
		PlayerCarProfile profile = FindProfile(carId, profileId);
		if (meta == null || profile == null)
		{
			return null;
		}
		if (m_calculationCar == null)
		{
			var root = new GameObject("CarCalculator");
			root.SetActive(false);
			UnityEngine.Object.DontDestroyOnLoad(root);
			m_calculationCar = CreateCarObject(root.transform);
		}
		m_calculationCar.Init(meta, profile);
		m_calculationCar.ApplyAdvancedProfile(m_model, m_prefs.carSettings.GetProfileInfo(profile.id), m_prefs.carSettings, false, false, null);
		return m_calculationCar;
	}

	private PlayerCarProfile FindProfile(int carId, int profileId)
	{
		List<PlayerCarProfile> profiles = m_model.QueryRecordsByColumnValue<PlayerCarProfile>("carId", carId, x => x.carId == carId);
		PlayerCarProfile profile = profiles.Find(x => x.id == profileId);
		if (profile == null && profiles.Count > 0)
		{
			profile = profiles.Find(x => !x.defaultLocked) ?? profiles[0];
		}
		return profile;
	}

	private CarVisualManager.VisualSettings NewVisual(PlayerCar meta)
	{
		var visual = new CarVisualManager.VisualSettings();
		visual.ResetColors(meta);
		return visual;
	}

	private RaceCar BuildCar(PlayerCar meta, PlayerCarProfile profile)
	{
		RaceCar car = CreateCarObject(null);
		car.Init(meta, profile);
		return car;
	}

	// the sounds and effects start on a car that knows its record, setup and engine (before its visual gives the
	// smoke its colour)
	private static void AddEffects(RaceCar car)
	{
		car.gameObject.AddComponent<CarCollideEffects>();
		foreach (Type type in s_effects)
		{
			var prefab = (Component)Resources.Load(string.Format(EFFECT_PREFAB_TEMPLATE, type.Name), type);
			UnityEngine.Object.Instantiate(prefab, car.transform, false).name = type.Name;
		}
		car.GetComponentInChildren<TireSmokeGpuEmitter>().Init(car);
		// the exhaust smokes at the pipe under the rear bumper
		car.GetComponentInChildren<ExhaustSmoke>().transform.localPosition = new Vector3(0.4f, 0.3f, -car.lengthRear);
		// the headlights' flares, left and right at the front, shine while the headlights are on
		var flareData = Resources.Load<SingleFlareData>(string.Format(EFFECT_PREFAB_TEMPLATE, nameof(Flare)));
		foreach (float x in new[] { -0.65f, 0.65f })
		{
			var flare = new GameObject(nameof(Flare)).AddComponent<Flare>();
			flare.transform.SetParent(car.flares.flares.transform, false);
			flare.transform.localPosition = new Vector3(x, 0.65f, car.lengthFront);
			flare.FlareData = flareData;
		}
	}

	// the car's object: physics, model with wheels, engine root, driver, headlights
	private RaceCar CreateCarObject(Transform parent)
	{
		var go = new GameObject("Car");
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		go.AddComponent<Car>();
		RaceCar car = go.AddComponent<RaceCar>();
		var body = new GameObject("Body");
		body.transform.SetParent(go.transform, false);
		car.bodyCollider = body.AddComponent<BoxCollider>();

		var engineRoot = new GameObject("EngineRoot");
		engineRoot.tag = ENGINE_ROOT_TAG;
		engineRoot.transform.SetParent(go.transform, false);
		engineRoot.transform.localPosition = new Vector3(0f, 0.6f, 1.4f);

		var driver = new GameObject("Driver");
		driver.transform.SetParent(go.transform, false);
		driver.transform.localPosition = new Vector3(-0.35f, 0.5f, -0.1f);

		var hubs = new Transform[s_wheels.Length];
		for (int i = 0; i < s_wheels.Length; i++)
		{
			var knuckle = new GameObject("Knuckle" + s_wheels[i]);
			knuckle.transform.SetParent(go.transform, false);
			var hub = new GameObject("Wheel" + s_wheels[i]);
			hub.transform.SetParent(knuckle.transform, false);
			hub.AddComponent<WheelAccessor>().wheelIndex = s_wheels[i];
			hubs[i] = hub.transform;
		}
		car.carModel.InitWheels(hubs[0], hubs[1], hubs[2], hubs[3]);
		car.flares.SetOn(false);
		return car;
	}
}
