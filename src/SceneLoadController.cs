using PelvaLix;
using TrackLayout.Data;
using UnityEngine;
using UnityEngine.SceneManagement;

// Loads the race scene of a track. The track's scene is loaded next to the game's (additively); what the
// scene would hold is made under one root here: the ground, the track configurations with their checkpoint
// manager, the cameras, the player's controls and the minimap. Unloading destroys the root with all of it
// (and the cars put under it).
public class SceneLoadController : MonoBehaviour
{
	private const float GROUND_SIZE = 4000f;
	private const int ROAD_LAYER = 11;

	public static SceneLoadController current { get; private set; }

	public string sceneName { get; private set; }

	public TrackLayoutData layout { get; private set; }

	public ConfigurationManager configurationManager { get; private set; }

	public CheckpointManager checkpointManager { get; private set; }

	public static SceneLoadController LoadRaceScene(string sceneName, TrackLayoutData layout)
	{
		UnloadRaceScene();
		if (!string.IsNullOrEmpty(sceneName))
		{
			SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
		}
		var root = new GameObject("RaceScene");
		SceneLoadController controller = root.AddComponent<SceneLoadController>();
		controller.Build(sceneName, layout);
		current = controller;
		return controller;
	}

	public static void UnloadRaceScene()
	{
		if (current != null)
		{
			Destroy(current.gameObject);
		}
		current = null;
	}

	private void OnDestroy()
	{
		if (current == this)
		{
			current = null;
		}
	}

	private void Build(string scene, TrackLayoutData trackLayout)
	{
		sceneName = scene;
		layout = trackLayout;

		var ground = new GameObject("Ground");
		ground.transform.SetParent(transform, false);
		ground.layer = ROAD_LAYER;
		var groundCollider = ground.AddComponent<BoxCollider>();
		groundCollider.size = new Vector3(GROUND_SIZE, 1f, GROUND_SIZE);
		groundCollider.center = new Vector3(0f, -0.5f, 0f);
		ground.AddComponent<Surface>().template = SurfaceManager.Get("asphalt");

		var track = new GameObject("Track");
		track.transform.SetParent(transform, false);
		checkpointManager = track.AddComponent<CheckpointManager>();
		configurationManager = track.AddComponent<ConfigurationManager>();
		configurationManager.Setup(scene, trackLayout);
		configurationManager.Activate(ConfigurationManager.DEFAULT_CONFIG);

		var cameras = new GameObject("CameraSwitch");
		cameras.transform.SetParent(transform, false);
		cameras.AddComponent<CameraSwitch>();

		var control = new GameObject("PlayerCarControl");
		control.transform.SetParent(transform, false);
		control.AddComponent<PlayerCarControl>();

		var minimap = new GameObject("Minimap");
		minimap.transform.SetParent(transform, false);
		minimap.AddComponent<Minimap>().Setup(trackLayout);

		DayNightController dayNight = DayNightController.GetOrCreate();
		dayNight.SetDayNightMode(!BaseRaceState.NightModeActive);
	}
}
