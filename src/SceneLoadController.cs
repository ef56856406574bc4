using PelvaLix;
using TrackLayout.Data;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;

// Loads the race scene of a track. The track's scene is loaded next to the game's (additively); what the
// scene would hold is made under one root here: the ground, the track configurations with their checkpoint
// manager, the cameras, the player's controls and the minimap. The track's
// light scene (day or night) is loaded beside it once the race has loaded, with its sky volume, sun and reflection
// probe, which the light variant controller sets to a light preset. Unloading destroys the root with all of it
// (and the cars put under it), the light scene's objects and the track's light variant controller (on the day
// and night controller's object).
public class SceneLoadController : MonoBehaviour
{
	private const float GROUND_SIZE = 4000f;
	private const int ROAD_LAYER = 11;
	// a lamp over every this many points of the track's path, this high, m
	private const int LAMP_POINT_STEP = 3;
	private const float LAMP_HEIGHT = 6f;

	public static SceneLoadController current { get; private set; }

	public string sceneName { get; private set; }

	public TrackLayoutData layout { get; private set; }

	public ConfigurationManager configurationManager { get; private set; }

	public CheckpointManager checkpointManager { get; private set; }

	// the light scene's objects: its sky volume (with the sun under it) and its reflection probe
	public Volume lightVolume { get; private set; }

	public HDProbe reflectionProbe { get; private set; }

	// the track's light variant controller, made with the race and gone with it
	private LightVariantController m_lightVariants;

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
		if (m_lightVariants != null)
		{
			Destroy(m_lightVariants);
		}
		if (lightVolume != null)
		{
			Destroy(lightVolume.gameObject);
		}
		if (reflectionProbe != null)
		{
			Destroy(reflectionProbe.gameObject);
		}
	}

	// the track's light scene and the race's day or night, once the race has loaded (a room's race sets them then)
	public void LoadLighting()
	{
		LoadLightScene(sceneName, layout);
		DayNightController.instance.SetDayNightMode(!BaseRaceState.NightModeActive);
	}

	// the light scene of the track: the light variant controller sets its preset when it has loaded (and the
	// day or night of the race is set)
	private void LoadLightScene(string scene, TrackLayoutData trackLayout)
	{
		string lightScene = TrackLightVariantsBase.instance.GetLightSceneNameOfScene(scene);
		if (string.IsNullOrEmpty(lightScene))
		{
			return;
		}
		lightScene = TrackLightVariantsBase.instance.GetSceneName(scene, BaseRaceState.NightModeActive);
		// the scene is there once its load completes (the next frame): the objects are moved into it then
		AsyncOperation loading = SceneManager.LoadSceneAsync(lightScene, LoadSceneMode.Additive);

		var volume = new GameObject("SkyAndFogVolume");
		lightVolume = volume.AddComponent<Volume>();
		var sun = new GameObject("Sun");
		sun.transform.SetParent(volume.transform, false);
		sun.AddComponent<Light>().type = LightType.Directional;
		sun.AddComponent<HDAdditionalLightData>();
		sun.AddComponent<QDisableDirectionalShadows>();
		var sky = new GameObject("SkyDome");
		sky.transform.SetParent(volume.transform, false);
		sky.AddComponent<SkyDome>();
		loading.completed += _ => SceneManager.MoveGameObjectToScene(volume, SceneManager.GetSceneByName(lightScene));

		// the spot lights' shadow budget (the night quality caps it); at night the track's lamps light the road
		var passes = new GameObject("SpotLightSettings");
		passes.transform.SetParent(volume.transform, false);
		passes.AddComponent<CustomPassVolume>().customPasses.Add(new SpotLightSettingsPass());
		passes.AddComponent<QChangeSpotShadows>();
		Vector3[] points = trackLayout != null && trackLayout.path != null ? trackLayout.path.points : null;
		if (BaseRaceState.NightModeActive && points != null)
		{
			for (int i = 0; i < points.Length; i += LAMP_POINT_STEP)
			{
				var lamp = new GameObject("Lamp" + i);
				lamp.transform.SetParent(volume.transform, false);
				lamp.transform.SetPositionAndRotation(points[i] + Vector3.up * LAMP_HEIGHT, Quaternion.Euler(90f, 0f, 0f));
				Light light = lamp.AddComponent<Light>();
				light.type = LightType.Spot;
				light.shadows = LightShadows.Hard;
				lamp.AddComponent<HDAdditionalLightData>();
			}
		}

		var probe = new GameObject("ReflectionProbe");
		probe.transform.position = TrackLightVariantsBase.instance.GetProbePositionOnTrack(scene);
		reflectionProbe = probe.AddComponent<HDProbe>();
		loading.completed += _ => SceneManager.MoveGameObjectToScene(probe, SceneManager.GetSceneByName(lightScene));
	}

	private void Build(string scene, TrackLayoutData trackLayout)
	{
		sceneName = scene;
		layout = trackLayout;
		DayNightController dayNight = DayNightController.GetOrCreate();
		dayNight.BeginSceneChange();
		// the race's light variants sit on the day and night controller's object, where photo mode looks for them
		m_lightVariants = dayNight.gameObject.AddComponent<LightVariantController>();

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
	}
}
