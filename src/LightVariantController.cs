/*
 * Switches the lighting of an additively loaded light scene to a preset, then gives the scene's
 * reflection probe a baked cubemap. Unity's sceneLoaded event calls ChangeLightPreset for additive
 * scenes whose name contains the light-scene prefix. That method picks a preset, either the saved
 * one when the scene is unchanged or a variant from TrackLightVariantsBase, and starts the
 * ChangeLight coroutine. The coroutine loads the preset prefab and copies its volume profile and
 * sun settings onto the scene's own volume and sun. It then loads the cubemap for that scene and
 * preset and assigns it to the scene's probe. Starting a new coroutine stops the one held before
 * it, and both asset handles are kept so the next load and OnDestroy can release them.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DI;
using System.Collections;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using System;
using ArrayExtension;

public class LightVariantController : MonoBehaviour
{
	private const string LIGHT_PROFILES_PATH = "Assets/Art/Internal/EnvironmentProfiles/";
    private const string PREFAB_PATTERN = "{0}.prefab";
    private const string LIGHT_CUBEMAP_PATH = "Assets/Scenes/Tracks/AllBakedReflections/";
    private const string CUBEMAP_EXT = ".exr";
    private const string LIGHT_SCENE_PREFIX = "vp_";
    private const string BACK_SLASH = "\\";
    private const string SLASH = "/";

    /// <summary>
    /// Set in Awake, so the most recently awakened controller is the one exposed here.
    /// </summary>
    public static LightVariantController instance;
    /// <summary>
    /// One-shot flag: when set, the next light scene load keeps the current lighting, and the flag
    /// clears itself.
    /// </summary>
    public bool skipLightChange;

    private GamePrefs m_prefs;
    private SceneLoadController m_sceneLoadController;
    private Coroutine m_changeLightCoroutine;

    /// <summary>
    /// Handle of the loaded preset prefab, released before the next preset loads and in OnDestroy.
    /// </summary>
    private UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle m_lightHandle;

    /// <summary>
    /// Invoked once a cubemap has been assigned to the scene probe.
    /// </summary>
    public Action onProbeUpdated;
    public HDProbe reflectionProbe;

    private UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle m_cubeHandle;

    private void Awake()
    {
        instance = this;

        m_prefs = DependencyInjector.Resolve<GamePrefs>();

        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        if(m_lightHandle.IsValid())
        {
            ResourcesWrapper.UnloadAsset(m_lightHandle);
        }
        if(m_cubeHandle.IsValid())
        {
            ResourcesWrapper.UnloadAsset(m_cubeHandle);
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode loadMode)
    {
        var sceneName = scene.name;

        // Example: an additive load of a scene named with "vp_" passes; a single-mode load, or an
        // additive scene without the prefix, is ignored.
        if (loadMode != LoadSceneMode.Additive || !sceneName.Contains(LIGHT_SCENE_PREFIX))
        {
            return;
        }

        ChangeLightPreset(sceneName);
    }

    private void ChangeLightPreset(string sceneName)
    {
        if (skipLightChange)
        {
            skipLightChange = false;
            return;
        }

        string presetName = m_prefs.globals.lightPresetName;

        // A different scene gets a newly picked variant; reloading the same scene reuses the saved
        // preset name.
        if (m_prefs.globals.sceneName != sceneName)
        {
            presetName = TrackLightVariantsBase.instance.GetLightVariantForScene(sceneName);
        }

        // Saved before the coroutine starts because ChangeLight reads the scene name back from
        // prefs.
        m_prefs.globals.sceneName = sceneName;

        StartChangeLightCoroutine(presetName);
    }
	
	public void StartChangeLightCoroutine(string presetName)
	{
		// Stopping the previous coroutine first stops an earlier load from swapping assets
		// alongside this one.
		StopChangeLightCoroutineIfNeed();
		m_changeLightCoroutine = TimeController.StartNow(ChangeLight(presetName));
	}
	
	private void StopChangeLightCoroutineIfNeed()
	{
		if (m_changeLightCoroutine == null)
		{
			return;
		}
		
		TimeController.StopNow(m_changeLightCoroutine);
		m_changeLightCoroutine = null;
	}

    private IEnumerator ChangeLight(string presetName)
    {
        // The literal text "null" counts as no preset, as do null and empty strings.
        if (string.IsNullOrEmpty(presetName) || presetName == "null")
        {
            StopChangeLightCoroutineIfNeed();
            yield break;
        }

        // Waits frame by frame until the day/night controller reports ready before touching any
        // lights.
        while (!DayNightController.instance.isReady)
        {
            yield return null;
        }

        var sceneName = m_prefs.globals.sceneName;
        var scene = SceneManager.GetSceneByName(sceneName);
        var presetFullName = LIGHT_PROFILES_PATH + presetName + SLASH + string.Format(PREFAB_PATTERN, presetName);

        if (!presetFullName.Contains(presetName))
        {
			StopChangeLightCoroutineIfNeed();
            yield break;
        }
        
        if (presetFullName.Contains(BACK_SLASH))
        {
            presetFullName = presetFullName.Replace(BACK_SLASH, SLASH);
        }

        // The previous preset is released before the new one loads, so only one preset handle is
        // held.
        if (m_lightHandle.IsValid())
        {
            ResourcesWrapper.UnloadAsset(m_lightHandle);
        }

        var loadedPreset = false;
        AsyncOperationHandle<GameObject> lightHandle;
        var presetGO = ResourcesWrapper.LoadOut<GameObject>(presetFullName, out lightHandle, ()=>loadedPreset=true);
        // Polls once per frame until the load callback has fired; the handle is stored only after
        // that.
        while(!loadedPreset)
        {
            yield return null;
        }
        m_lightHandle = lightHandle;


        if (presetGO == null)
        {
			StopChangeLightCoroutineIfNeed();
            yield break;
        }

        // The preset name is saved only after its prefab has loaded, so a failed load leaves the
        // previously saved preset in place.
        m_prefs.globals.lightPresetName = presetName;

        Volume oldVolume = null;

        while (!scene.isLoaded || !scene.IsValid())
        {
			StopChangeLightCoroutineIfNeed();
            yield break;
        }

        // Takes the first root object of the scene that carries a Volume; children of root objects
        // are not searched.
        scene.GetRootGameObjects().Find(o =>
        {
            var v = o.GetComponent<Volume>();
            if (v)
            {
                oldVolume = v;
                return true;
            }

            return false;
        });
		
		var volume = presetGO.GetComponent<Volume>();

        if (volume == null || oldVolume == null)
        {
			StopChangeLightCoroutineIfNeed();
            yield break;
        }

        // The scene's existing volume takes the preset's profiles; the preset prefab itself is
        // never instantiated here.
        oldVolume.profile = volume.profile;
        oldVolume.sharedProfile = volume.sharedProfile;

        var sunLight = presetGO.GetComponentInChildren<Light>();
        var sunHDLight = presetGO.GetComponentInChildren<HDAdditionalLightData>();

        // The old sun is searched under the scene volume's object, so the scene's sun light must
        // sit beneath that root.
        var oldSunLight = oldVolume.GetComponentInChildren<Light>();
        var oldSunHDLight = oldVolume.GetComponentInChildren<HDAdditionalLightData>();

        if (sunHDLight == null || oldSunHDLight == null || sunLight == null || oldSunLight == null)
        {
			StopChangeLightCoroutineIfNeed();
            yield break;
        }

        // Rotation and HD light data come from the preset sun, and color, temperature and
        // intensity from its Light.
        oldSunHDLight.transform.rotation = sunHDLight.transform.rotation;
        sunHDLight.CopyTo(oldSunHDLight);

        oldSunLight.color = sunLight.color;
        oldSunLight.colorTemperature = sunLight.colorTemperature;
        oldSunLight.intensity = sunLight.intensity;

        if(m_cubeHandle.IsValid())
        {
            ResourcesWrapper.UnloadAsset(m_cubeHandle);
        }
        // Example: scene "vp_a" with preset "dusk" gives
        // Assets/Scenes/Tracks/AllBakedReflections/vp_a/dusk.exr.
        var cubePath = LIGHT_CUBEMAP_PATH + sceneName + SLASH + presetName + CUBEMAP_EXT;
        var loadedCubemap = false;
        AsyncOperationHandle<Cubemap> cubeHandle;
        var cubemap = ResourcesWrapper.LoadOut<Cubemap>(cubePath, out cubeHandle, ()=>loadedCubemap=true);
        while(!loadedCubemap)
        {
            yield return null;
        }
        m_cubeHandle = cubeHandle;

        if (cubemap == null)
        {
			StopChangeLightCoroutineIfNeed();
            yield break;
        }

        // Checked again because the scene may have been unloaded while the cubemap was loading.
        if (!scene.isLoaded || !scene.IsValid())
        {
			StopChangeLightCoroutineIfNeed();
			yield break;
        }

        HDProbe currentProbe = null;
        scene.GetRootGameObjects().Find(o =>
        {
            var probe = o.GetComponent<HDProbe>();

            if(probe)
            {
                currentProbe = probe;
                return true;
            }

            return false;
        });

        if (currentProbe == null)
        {
			StopChangeLightCoroutineIfNeed();
            yield break;
        }

        // The probe is switched to custom mode with the baked cubemap as its texture.
        currentProbe.SetTexture(ProbeSettings.Mode.Custom, cubemap);

        reflectionProbe = currentProbe;

        onProbeUpdated.SafeCall();
		
		// Clears the stored coroutine reference on success, the same as each early exit does.
		StopChangeLightCoroutineIfNeed();
    }
}
