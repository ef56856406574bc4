/*
 * Wraps one FMOD Studio event instance that Initiate creates once, at the world origin. Play and
 * Stop do nothing until Initiate has run. CleanUp stops and releases the instance and clears the
 * flag, so a later Initiate creates a fresh one.
 */
using FMODUnity;
using System;
using UnityEngine;

[Serializable]
public class LoopedTripleSound
{
	[EventRef]
	public string EventLink;

	private FMOD.Studio.EventInstance m_eventInstance;

	private bool m_Initiated;

	/// <summary>
	/// A sound that is stopping or stopped counts as inactive, and so does a wrapper with no
	/// instance.
	/// </summary>
	public bool IsActive()
	{
		if (!m_eventInstance.hasHandle())
		{
			return false;
		}
		m_eventInstance.getPlaybackState(out var state);
		return state == FMOD.Studio.PLAYBACK_STATE.STARTING || state == FMOD.Studio.PLAYBACK_STATE.PLAYING;
	}

	public void Initiate()
	{
		if (!m_Initiated)
		{
			// An unresolvable path falls back to the void event, or to an empty string if that
			// fails too.
			string eventLink = SoundController.ResolveEventLink(EventLink);
			m_eventInstance = RuntimeManager.CreateInstance(RuntimeManager.PathToGUID(eventLink));
			m_eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(default(Vector3)));
			m_Initiated = true;
		}
	}

	public void CleanUp()
	{
		m_Initiated = false;
		if (m_eventInstance.hasHandle())
		{
			m_eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
			m_eventInstance.release();
		}
	}

	public void Play()
	{
		if (m_Initiated)
		{
			m_eventInstance.start();
		}
	}

	public void Stop()
	{
		if (m_Initiated)
		{
			m_eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		}
	}
}
