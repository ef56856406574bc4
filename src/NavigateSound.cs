/*
 * Plays the hover UI sound at most once every 0.12 seconds of unscaled time, so it is throttled
 * even when timeScale is zero.
 */
using UnityEngine;

public class NavigateSound : MonoBehaviour
{
	public SoundSample sample = SoundSample.HoverClip;

	[Range(0f, 1f)]
	public float volume = 1f;

	private float m_lastPlayTime;

	public void PlayHover()
	{
		float unscaledTime = Time.unscaledTime;
		if (!(unscaledTime - m_lastPlayTime < 0.12f))
		{
			m_lastPlayTime = unscaledTime;
			SoundController.Play2DUISound(sample, 0f, volume);
		}
	}
}
