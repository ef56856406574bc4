using System;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

namespace JukeBox
{
	// The game's music: one FMOD music event whose "MusicSignal" parameter picks the piece; the active signal
	// is applied on the next update (Silence fades the music out). It plays at the music volume of the settings.
	[Serializable]
	public class Controller
	{
		private const string SIGNAL_PARAMETER = "MusicSignal";

		[EventRef]
		public string musicEvent = "event:/Music/Music";

		private static Controller m_current;
		private static MusicSignal m_activeSignal = MusicSignal.Silence;
		private static bool m_dirty = true;

		private EventInstance m_instance;
		private Transform m_root;
		private bool m_playing;
		private GamePrefs m_prefs;

		public static MusicSignal ActiveSignal
		{
			get => m_activeSignal;
			set
			{
				if (m_activeSignal != value)
				{
					m_activeSignal = value;
					m_dirty = true;
				}
			}
		}

		public static bool isPlaying => m_current != null && m_current.m_playing;

		public void Initiate(Transform root)
		{
			m_root = root;
			m_current = this;
			m_dirty = true;
		}

		public static void Update()
		{
			if (m_current == null)
			{
				return;
			}
			if (m_dirty)
			{
				m_dirty = false;
				m_current.Apply(m_activeSignal);
			}
			m_current.ApplyVolume();
		}

		private void ApplyVolume()
		{
			if (!m_instance.hasHandle())
			{
				return;
			}
			if (m_prefs == null)
			{
				m_prefs = DI.DependencyInjector.Resolve<GamePrefs>();
			}
			if (m_prefs != null)
			{
				m_instance.setVolume(m_prefs.globals.musicVolume);
			}
		}

		private void Apply(MusicSignal signal)
		{
			if (signal == MusicSignal.Silence)
			{
				if (m_playing && m_instance.hasHandle())
				{
					m_instance.stop(STOP_MODE.ALLOWFADEOUT);
				}
				m_playing = false;
				return;
			}
			if (!m_instance.hasHandle())
			{
				string link = SoundController.ResolveEventLink(musicEvent);
				if (string.IsNullOrEmpty(link))
				{
					return;
				}
				m_instance = RuntimeManager.CreateInstance(RuntimeManager.PathToGUID(link));
				m_instance.set3DAttributes(RuntimeUtils.To3DAttributes(m_root != null ? m_root.position : Vector3.zero));
			}
			m_instance.setParameterByName(SIGNAL_PARAMETER, (int)signal);
			if (!m_playing)
			{
				m_instance.start();
				m_playing = true;
			}
		}
	}
}
