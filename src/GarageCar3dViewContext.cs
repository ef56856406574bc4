using System;
using System.Collections.Generic;
using Customization;
using DB;
using DB.Meta;
using DI;
using GameOverlay;
using UnityEngine;

// The garage's 3D view: the car on the stand that the garage screens show and customise, the choice of the car
// among the cars of the shop, and the garage's camera and floor. An owned car becomes the player's car
// (globals.lastCarId); a locked one is only shown.
public class GarageCar3dViewContext : BaseContext
{
	public class CarLockedInfo
	{
		public bool locked;
		public DLCCode dlcCode = DLCCode.None;
		public ECurrencyType currencyType = ECurrencyType.Coins;
		public int cost;
	}

	private static readonly Vector3 STAND_POSITION = Vector3.zero;

	[DI.Dependency] private GamePrefs m_prefs;
	[DI.Dependency] private BaseModel m_model;
	[DI.Dependency] private PlayerCarFactory m_carFactory;

	private readonly List<PlayerCar> m_cars = new List<PlayerCar>();
	private readonly HashSet<DLCCode> m_installedDlcs = new HashSet<DLCCode>();
	private GameObject m_garage;
	private RaceCar m_car;
	private PlayerCar m_selected;
	private bool m_visible = true;
	private bool m_physics = true;
	private bool m_holdPosition = true;
	private bool m_viewCreatedNotified;

	// the selected car changed
	public event Action SelectedCarChangedEvent;

	// the car's view is built (its visual has loaded)
	public event Action CarViewLoadedEvent;

	public RaceCar currentCar => m_car;

	public PlayerCar selectedCarData => m_selected;

	public bool allCarLoaded => m_car != null && m_car.IsVisualLoaded && m_car.EngineModelLoaded;

	public RaceCar GetRaceCar()
	{
		return m_car;
	}

	public int? GetCarId()
	{
		return m_selected != null ? m_selected.id : (int?)null;
	}

	public bool IsSelected()
	{
		return m_selected != null;
	}

	public bool IsCarViewCreated()
	{
		return m_car != null && m_car.IsVisualLoaded;
	}

	public CarLockedInfo GetCarLockedInfo()
	{
		var info = new CarLockedInfo();
		if (m_selected == null)
		{
			return info;
		}
		info.locked = m_prefs.locks.GetCarLockState(m_selected.id);
		info.dlcCode = m_selected.dlcCode;
		info.cost = m_selected.cost;
		return info;
	}

	public DLCCode GetDLCCode()
	{
		return m_selected != null ? m_selected.dlcCode : DLCCode.None;
	}

	// the level lock of the selected car
	public GameGlobalFeature AsGameFeature()
	{
		return m_selected != null ? m_selected.AsGameFeature() : GameGlobalFeature.Unknown;
	}

	public void SelectCarById(int carId)
	{
		FillCarsIfNeeded();
		PlayerCar car = m_cars.Find(x => x.id == carId);
		if (car == null)
		{
			car = m_cars.Find(x => x.id == m_model.GetSingle<GlobalGameSettings>().startFocusedCar) ?? (m_cars.Count > 0 ? m_cars[0] : null);
		}
		Select(car);
	}

	public void SelectNextCar()
	{
		SelectByOffset(1);
	}

	public void SelectPrevCar()
	{
		SelectByOffset(-1);
	}

	// the cars of the DLCs the player has got since the list was made join it
	public void CreateDlcCarsIfNeeded()
	{
		var installed = new HashSet<DLCCode>();
		foreach (PlayerCar car in m_model.QueryAll<PlayerCar>())
		{
			if (car.dlcCode != DLCCode.None && Overlay.instance.IsDLCInstalled(car.dlcCode))
			{
				installed.Add(car.dlcCode);
			}
		}
		if (m_cars.Count == 0 || !installed.SetEquals(m_installedDlcs))
		{
			m_installedDlcs.Clear();
			m_installedDlcs.UnionWith(installed);
			m_cars.Clear();
			FillCarsIfNeeded();
		}
	}

	public void Set3DModelVisible(bool visible)
	{
		m_visible = visible;
		EnsureGarage();
		m_garage.SetActive(visible);
		if (m_car != null)
		{
			m_car.gameObject.SetActive(visible);
		}
	}

	// physics: the car is simulated on the stand (otherwise it is frozen); holdPosition: it is kept on the stand
	public void SetGarageCarStatePhysAndHoldPosition(bool physics, bool holdPosition = true)
	{
		m_physics = physics;
		m_holdPosition = holdPosition;
		ApplyCarState();
	}

	public void ApplyCustomization(CarVisualManager.CustomizationFlags flags, CarVisualManager.VisualSettings settings)
	{
		if (m_car != null)
		{
			m_carFactory.visualManager.ApplyVisual(flags, m_car, settings);
		}
	}

	// the player's saved visual of the car
	public void ApplyDefaultCustomization()
	{
		if (m_car != null)
		{
			CarVisualManager.VisualSettings settings = m_prefs.carSettings.GetVisualForCar(m_car.carId);
			if (settings != null)
			{
				m_carFactory.visualManager.ApplyVisual(CarVisualManager.CustomizationFlags.All, m_car, settings);
			}
		}
	}

	public void ApplyProfile(int profileId)
	{
		if (m_car != null)
		{
			m_carFactory.visualManager.ApplyProfile(m_car, profileId, m_prefs.carSettings.GetProfileInfo(profileId));
			m_car.swap.Refresh(-1);
		}
	}

	// the car's present setup, as the player tuned it
	public void ApplyDefaultProfile()
	{
		if (m_car != null)
		{
			ApplyProfile(m_prefs.carSettings.GetProfileIdForCar(m_car.carId));
		}
	}

	public void ApplyWheelSizeUpdate(ProfilesInfo.Profile profile)
	{
		m_carFactory.visualManager.ApplyWheelSizeUpdate(m_car, profile);
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		EnsureGarage();
		CreateDlcCarsIfNeeded();
		if (m_car == null)
		{
			SelectCarById(m_prefs.globals.lastCarId);
		}
		Set3DModelVisible(m_visible);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (m_car != null)
		{
			Destroy(m_car.gameObject);
		}
		if (m_garage != null)
		{
			Destroy(m_garage);
		}
	}

	private void Update()
	{
		if (!m_viewCreatedNotified && IsCarViewCreated())
		{
			m_viewCreatedNotified = true;
			CarViewLoadedEvent?.Invoke();
		}
	}

	private void FixedUpdate()
	{
		if (m_car != null && m_holdPosition)
		{
			Transform carTransform = m_car.transform;
			carTransform.position = new Vector3(STAND_POSITION.x, carTransform.position.y, STAND_POSITION.z);
			Vector3 velocity = m_car.getRigidbody.velocity;
			m_car.getRigidbody.velocity = new Vector3(0f, velocity.y, 0f);
		}
	}

	private void SelectByOffset(int offset)
	{
		FillCarsIfNeeded();
		if (m_cars.Count == 0)
		{
			return;
		}
		int index = m_selected != null ? m_cars.FindIndex(x => x.id == m_selected.id) : 0;
		index = (index + offset) % m_cars.Count;
		if (index < 0)
		{
			index += m_cars.Count;
		}
		Select(m_cars[index]);
	}

	private void Select(PlayerCar car)
	{
		if (car == null)
		{
			return;
		}
		// an owned car becomes the player's car (also one just bought while it was shown)
		if (!m_prefs.locks.GetCarLockState(car.id) && m_prefs.globals.lastCarId != car.id)
		{
			m_prefs.globals.lastCarId = car.id;
			m_prefs.globals.Save();
		}
		if (m_selected != null && m_selected.id == car.id && m_car != null)
		{
			return;
		}

		m_selected = car;

		if (m_car != null)
		{
			Destroy(m_car.gameObject);
			m_car = null;
		}
		m_viewCreatedNotified = false;

		RaceCar newCar = m_carFactory.CreateRaceCar(car.id, m_prefs.carSettings.GetProfileIdForCar(car.id));
		if (newCar != null)
		{
			newCar.transform.SetPositionAndRotation(STAND_POSITION, Quaternion.identity);
			newCar.AlignCarPositionAtSpawn(true);
			newCar.engineController.ForceStartEngineGarage();
			newCar.gameObject.SetActive(m_visible);
			m_car = newCar;
			ApplyCarState();
		}

		SelectedCarChangedEvent?.Invoke();
	}

	private void ApplyCarState()
	{
		if (m_car == null)
		{
			return;
		}
		m_car.getRigidbody.isKinematic = !m_physics;
		m_car.lockState = true;
		if (!m_physics)
		{
			m_car.getRigidbody.velocity = Vector3.zero;
			m_car.getRigidbody.angularVelocity = Vector3.zero;
		}
	}

	// the cars to browse: the shop's cars in catalogue order (class, then sort)
	private void FillCarsIfNeeded()
	{
		if (m_cars.Count > 0)
		{
			return;
		}
		foreach (PlayerCar car in m_model.QueryAll<PlayerCar>())
		{
			if (car.enabled && !car.forcedDisable)
			{
				m_cars.Add(car);
			}
		}
		m_cars.Sort((a, b) =>
		{
			int byClass = a.coinsFactor.CompareTo(b.coinsFactor);
			return byClass != 0 ? byClass : a.sort.CompareTo(b.sort);
		});
	}

	// the garage's floor, and its camera when the scene has none
	private void EnsureGarage()
	{
		if (m_garage != null)
		{
			return;
		}
		m_garage = new GameObject("Garage3dView");
		var floor = new GameObject("Floor");
		floor.transform.SetParent(m_garage.transform, false);
		floor.transform.localPosition = new Vector3(0f, -0.5f, 0f);
		floor.AddComponent<BoxCollider>().size = new Vector3(20f, 1f, 20f);

		if (CameraRotation.instance == null)
		{
			var cameraObject = new GameObject("GarageCamera");
			cameraObject.transform.SetParent(m_garage.transform, false);
			cameraObject.AddComponent<Camera>();
			cameraObject.AddComponent<CameraRotation>();
		}
	}
}
