/*
 * A MonoBehaviour singleton that plays one-shot and looped FMOD sounds, sets bus volume and pause,
 * and forwards music signals to a Controller. Awake fills static lookup tables by matching enum
 * names to the names of its public fields, so the static play methods depend on Awake having run.
 * Looped effects started by PlayFX go into a shared list. Update polls that list and cleans up and
 * removes effects that have finished.
 */
using DI;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using GameOverlay;
using JukeBox;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Debug = UnityEngine.Debug;

[Serializable]
public class SoundController : MonoBehaviour
{
	private enum FMOD_PS4_PORT_TYPES
	{
		FMOD_PS4_PORT_TYPE_MUSIC,
		FMOD_PS4_PORT_TYPE_VOICE,
		FMOD_PS4_PORT_TYPE_PERSONAL,
		FMOD_PS4_PORT_TYPE_CONTROLLER,
		FMOD_PS4_PORT_TYPE_COPYRIGHT_MUSIC,
		FMOD_PS4_PORT_TYPE_SOCIAL,
		FMOD_PS4_PORT_TYPE_MAX
	}

	/// <summary>
	/// Fallback path; ResolveEventLink repeats the same literal.
	/// </summary>
	protected const string voidSoundEvent = "event:/GameEvents/Void";

	private const string FX_BUS = "bus:/FX";

	private const string UI_BUS = "bus:/UI";

	private const string AMBIENCE_BUS = "bus:/FX/Ambience";

	/// <summary>
	/// Set in Awake before the lookup tables are built, because the table builders read field
	/// values from it.
	/// </summary>
	public static SoundController instance;

    /// <summary>
    /// Gates the gamepad branch of Play2DUISound.
    /// </summary>
    public static bool isPadSoundSupported { get; private set; }

	public Controller musicController;

	public string ps4PadMixerGUID;

	[EventRef]
	public string ColorCustomize;

	[EventRef]
	public string DiskCustomize;

	[EventRef]
	public string BodyKitCustomize;

	[EventRef]
	public string DefaultBtn;

	[EventRef]
	public string HoverClip;

	[EventRef]
	public string SwitchPages;

	[EventRef]
	public string LevelUp;

	[EventRef]
	public string MPSubraceGO;

	[EventRef]
	public string MPSubraceReady;

	[EventRef]
	public string MPSubroomShow;

	[EventRef]
	public string MPTimerTick;

	[EventRef]
	public string ProSetup;

	[EventRef]
	public string VinylSelect;

	[EventRef]
	public string VinylCreate;

	[EventRef]
	public string VinylCancel;

	[EventRef]
	public string UI_3_2_1;

	[EventRef]
	public string UI_Champ_start;

	public LoopedTripleSound ProSetupSlide;

	public LoopedTripleSound RaceStartSound;

	public float dublicateVolumeFactor = 0.6f;

	/// <summary>
	/// Static and keyed by enum value; these tables hold the LoopedTripleSound objects from the
	/// fields of the instance that ran Awake.
	/// </summary>
	private static Dictionary<FXSample, LoopedTripleSound> m_fxHolder;

	private static Dictionary<SoundSample, string> m_ClipHolder;

	private static Dictionary<SoundSample, string> m_padEventCache;

	/// <summary>
	/// Effects started by PlayFX. Update drops them once they stop playing, and CleanUp empties the
	/// list.
	/// </summary>
	private static BetterList<LoopedTripleSound> m_ActiveFXList = new BetterList<LoopedTripleSound>();

	/// <summary>
	/// Holds the last value written through fxAudioPause, so a write is repeated whenever this
	/// cache disagrees with the value.
	/// </summary>
	private bool m_lastPauseCached;

	protected static GamePrefs m_prefs;

	public bool fxAudioPause
	{
		get
		{
			RuntimeManager.GetBus("bus:/FX").getPaused(out var paused);
			return paused;
		}
		set
		{
			global::FMOD.Studio.Bus bus = RuntimeManager.GetBus("bus:/FX");
			bus.getPaused(out var paused);
			// A write happens when either the bus state or the cache differs from the requested
			// value. On unpause, every DSP on the FX channel group is reset, and any index whose
			// lookup fails is skipped.
			if (paused != value || m_lastPauseCached != value)
			{
				bus.setPaused(value);
				m_lastPauseCached = value;
				if (!value)
				{
					bus.getChannelGroup(out var group);
					group.getNumDSPs(out var numdsps);
					for (int i = 0; i < numdsps; i++)
					{
						if (group.getDSP(i, out var dsp) == FMOD.RESULT.OK)
						{
							dsp.reset();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Order matters: instance must be set before the two table builders, because they read field
	/// values from it.
	/// </summary>
	public void Awake()
	{
        instance = this;
        InitiateSampleDB();
		InitiateFXDB();
		musicController.Initiate(base.transform);
		Overlay.OnReady += OnOverlayReady;
	}

	private void OnOverlayReady()
	{
		InitPadPort();
	}

	private void InitPadPort()
	{
	}

	/// <summary>
	/// Pairs each SoundSample with the public field of the same name; a value named LevelUp would
	/// map to the LevelUp field's path. Enum values with no matching field get no entry. A matching
	/// field that is not a string stores null.
	/// </summary>
	private void InitiateSampleDB()
	{
		m_ClipHolder = new Dictionary<SoundSample, string>();
		m_padEventCache = new Dictionary<SoundSample, string>();
		Dictionary<string, SoundSample> dictionary = new Dictionary<string, SoundSample>();
		SoundSample[] array = (SoundSample[])Enum.GetValues(typeof(SoundSample));
		foreach (SoundSample soundSample in array)
		{
			dictionary.Add(soundSample.ToString(), soundSample);
		}
		FieldInfo[] cachedFields = DynamicTypesManager.GetCachedFields(GetType(), BindingFlags.Instance | BindingFlags.Public);
		foreach (FieldInfo fieldInfo in cachedFields)
		{
			string name = fieldInfo.Name;
			if (dictionary.ContainsKey(name))
			{
				m_ClipHolder.Add(dictionary[name], fieldInfo.GetValue(instance) as string);
			}
		}
	}

	/// <summary>
	/// Uses the same name matching for LoopedTripleSound fields such as ProSetupSlide. An FXSample
	/// with no matching field gets no entry, and PlayFX then ignores it.
	/// </summary>
	private void InitiateFXDB()
	{
		m_fxHolder = new Dictionary<FXSample, LoopedTripleSound>();
		Dictionary<string, FXSample> dictionary = new Dictionary<string, FXSample>();
		FXSample[] array = (FXSample[])Enum.GetValues(typeof(FXSample));
		foreach (FXSample fXSample in array)
		{
			dictionary.Add(fXSample.ToString(), fXSample);
		}
		FieldInfo[] cachedFields = DynamicTypesManager.GetCachedFields(GetType(), BindingFlags.Instance | BindingFlags.Public);
		foreach (FieldInfo fieldInfo in cachedFields)
		{
			string name = fieldInfo.Name;
			if (dictionary.ContainsKey(name))
			{
				m_fxHolder.Add(dictionary[name], fieldInfo.GetValue(instance) as LoopedTripleSound);
			}
		}
	}

	/// <summary>
	/// Releases every tracked effect, including effects that are still playing.
	/// </summary>
	public void CleanUp()
	{
		foreach (LoopedTripleSound item in m_ActiveFXList)
		{
			item.CleanUp();
		}
		m_ActiveFXList.Clear();
	}

	public void Update()
	{
		// Walks the list backwards so that RemoveAt does not shift entries the loop has yet to
		// visit.
		for (int num = m_ActiveFXList.size - 1; num >= 0; num--)
		{
			LoopedTripleSound loopedTripleSound = m_ActiveFXList[num];
			if (!loopedTripleSound.IsActive())
			{
				loopedTripleSound.CleanUp();
				m_ActiveFXList.RemoveAt(num);
			}
		}
		Controller.Update();
	}

	/// <summary>
	/// Returns the first path the Studio system can look up: the given path, then defaultLink, then
	/// the void event. Returns an empty string if none of them resolve. With the default argument,
	/// the second and third lookups test the same path.
	/// </summary>
	public static string ResolveEventLink(string eventLink, string defaultLink = "event:/GameEvents/Void")
	{
		Guid id;
		string text = eventLink;
		FMOD.Studio.System studioSystem = RuntimeManager.StudioSystem;
		if (studioSystem.lookupID(text, out id) != FMOD.RESULT.OK)
		{
			text = defaultLink;
			if (studioSystem.lookupID(text, out id) != FMOD.RESULT.OK)
			{
				text = "event:/GameEvents/Void";
				if (studioSystem.lookupID(text, out id) != FMOD.RESULT.OK)
				{
					text = "";
				}
			}
		}
		return text;
	}

	/// <summary>
	/// Returns the started instance unreleased, so each caller decides when to release it.
	/// </summary>
	private static FMOD.Studio.EventInstance PlayOneShot(string eventLink, Vector3 position = default(Vector3))
	{
		FMOD.Studio.EventInstance eventInstance = RuntimeManager.CreateInstance(RuntimeManager.PathToGUID(eventLink));
		eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
		eventInstance.start();
		return eventInstance;
	}

	/// <summary>
	/// Samples with no entry are ignored. Initiate reuses an existing instance, so playing a sample
	/// again restarts the same event.
	/// </summary>
	public static void PlayFX(FXSample sample)
	{
		m_fxHolder.TryGetValue(sample, out var value);
		if (value != null)
		{
			value.Initiate();
			value.Play();
			m_ActiveFXList.Add(value);
		}
	}

	public static void StopFX(FXSample sample)
	{
		// The effect fades out only if it is tracked; Update later cleans it up once it reports
		// inactive.
		m_fxHolder.TryGetValue(sample, out var value);
		if (m_ActiveFXList.Contains(value))
		{
			value.Stop();
		}
	}

	/// <summary>
	/// The indexer throws KeyNotFoundException for a sample that had no matching field in
	/// InitiateSampleDB.
	/// </summary>
	public static FMOD.Studio.EventInstance Play2DSound(SoundSample sample, float volume = 1f, float pitch = 1f, bool disableRelease = false)
	{
		string eventLink = ResolveEventLink(m_ClipHolder[sample]);
		return Play2DSound(eventLink, volume, pitch, disableRelease);
	}

	public static FMOD.Studio.EventInstance Play2DSound(string clip, float volume = 1f, float pitch = 1f, bool disableRelease = false)
	{
		FMOD.Studio.EventInstance result = PlayOneShot(clip);
		result.setVolume(volume);
		result.setPitch(pitch);
		// Releasing right after start lets FMOD free the instance when it ends. With
		// disableRelease set, the caller owns the returned handle and must release it.
		if (!disableRelease)
		{
			result.release();
		}
		return result;
	}

	public static void Play2DUISound(SoundSample sample, float pitchRnd = 0.1f, float volume = 1f)
	{
		string eventLink = ResolveEventLink(m_ClipHolder[sample]);
		FMOD.Studio.EventInstance eventInstance = PlayOneShot(eventLink);
		eventInstance.setVolume(volume);
		// The pitch is drawn from 1 - pitchRnd to 1 + pitchRnd, so the default of 0.1 gives a
		// value between 0.9 and 1.1.
		float num = UnityEngine.Random.Range(1f - pitchRnd, 1f + pitchRnd);
		eventInstance.setPitch(num);
		eventInstance.release();
		if (isPadSoundSupported)
		{
            TryPlayToPad(sample, eventLink, num, volume);
		}
	}

	public static void Play2DUISoundIfFits(SoundSample sample, float timeLimitPoint)
	{
		FMOD.Studio.EventInstance eventInstance = PlayOneShot(ResolveEventLink(m_ClipHolder[sample]));
		eventInstance.getDescription(out var description);
		description.getLength(out var length);
		// The length is in milliseconds, so an event of 1500 ms with timeLimitPoint 10 is cut off
		// once Time.time passes 8.5.
		if (Time.time > timeLimitPoint - (float)length * 0.001f)
		{
			eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
		}
		eventInstance.release();
	}

	private static void TryPlayToPad(SoundSample sample, string eventLink, float pitch, float volume)
	{
		// GamePrefs is resolved lazily once and then cached in the static field.
		if (m_prefs == null)
		{
			m_prefs = DependencyInjector.Resolve<GamePrefs>();
		}
		if (!(m_prefs == null) && m_prefs.globals.padSound)
		{
		}
	}

	/// <summary>
	/// Music is driven by setting the static ActiveSignal on Controller.
	/// </summary>
	public static void PlayMusic(MusicSignal signal)
	{
		Controller.ActiveSignal = signal;
	}

	/// <summary>
	/// One value sets both the FX and the UI bus; the Ambience bus has its own setter below.
	/// </summary>
	public static void SetSoundFXVolume(float volume)
	{
		RuntimeManager.GetBus("bus:/FX").setVolume(volume);
		RuntimeManager.GetBus("bus:/UI").setVolume(volume);
	}

	public static void SetSoundAmbienceVolume(float volume)
	{
		RuntimeManager.GetBus("bus:/FX/Ambience").setVolume(volume);
	}
}
