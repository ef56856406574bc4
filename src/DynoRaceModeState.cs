using CarProfile;
using UnityEngine;

// A test drive from the dyno stand: free driving with the setup being tuned (the stand's preview profile) on
// the chosen track. Ending it goes back to the stand over the same scene (DynoMenuState), the car's place kept
// to start from again.
[AddComponentMenu("Scripts/States/Dyno")]
public class DynoRaceModeState : BaseRaceModeState
{
	private Vector3? m_spawnPosition;
	private Quaternion m_spawnRotation;
	private bool m_toDynoMenu;

	public override RaceMode raceMode => RaceMode.Dyno;

	// the setup being tuned (null: the car's own)
	public ProfilesInfo.Profile profileInfoPreview { get; private set; }

	// the stand the test drive came from
	public UIDynostandContext cachedContext { get; private set; }

	protected override bool isCountdownEnabled => false;

	protected override bool isGhostEnabled => false;

	protected override bool isGhostRecordEnabled => false;

	protected override bool isStoppingOnFinish => true;

	protected override bool keepSceneOnExit => m_toDynoMenu;

	public override void OnEnter()
	{
		m_toDynoMenu = false;
		base.OnEnter();
	}

	public void SetPreviewProfile(ProfilesInfo.Profile profile, UIDynostandContext context)
	{
		profileInfoPreview = profile;
		if (context != null)
		{
			cachedContext = context;
		}
	}

	// the car's place now, to start from when the test drive goes on; the stand comes next
	public void CacheSpawnPoint()
	{
		m_toDynoMenu = true;
		if (userCar != null)
		{
			m_spawnPosition = userCar.getTransform.position;
			m_spawnRotation = userCar.getTransform.rotation;
		}
	}

	public void ResetSpawnPoint()
	{
		m_spawnPosition = null;
	}

	protected override void Init()
	{
		base.Init();
		m_totalTimeLimitSeconds = 0f;
	}

	protected override void SetupScene()
	{
		base.SetupScene();
		if (checkpointManager != null)
		{
			checkpointManager.lapsToFinish = 0;
		}
	}

	protected override void SpawnUserCar()
	{
		base.SpawnUserCar();
		if (userCar == null)
		{
			return;
		}
		if (profileInfoPreview != null)
		{
			userCar.ApplyAdvancedProfile(m_model, profileInfoPreview, m_prefs.carSettings);
		}
		if (m_spawnPosition.HasValue)
		{
			userCar.getTransform.SetPositionAndRotation(m_spawnPosition.Value, m_spawnRotation);
			userCar.AlignCarPositionAtSpawn(true);
		}
	}

	public override void Reset(bool resetCarPosition, bool resetStatsEvents)
	{
		base.Reset(resetCarPosition && !m_spawnPosition.HasValue, resetStatsEvents);
	}

	// the end of a test drive is the way back to the stand
	public override void ForceFinishRace()
	{
		CacheSpawnPoint();
		States.Change<DynoMenuState>();
	}
}
