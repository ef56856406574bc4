using System;
using System.Collections.Generic;
using UnityEngine;

// Plays recordings (GhostData) on cars: each player moves its car along its recording while the physics of
// the car is held. Playback runs forward in game time, or fast forward or backward while rewinding; the end stops it (or
// holds the last frame) and raises onPlayEndEvent.
public class GhostPlayer : MonoBehaviour
{
	public class Player
	{
		public RaceCar ghostCar;
		public GhostData data;
		// the car is the ghost player's own (made for the playback): it goes with the player
		public bool ownsCar;
	}

	private readonly List<Player> m_players = new List<Player>();
	private float m_time;
	private float m_rewindStep;

	public event Action onPlayEndEvent;

	public List<Player> players => m_players;

	public RaceCar ghostCar => m_players.Count > 0 ? m_players[0].ghostCar : null;

	public bool isPlaying { get; private set; }

	public bool isRewind => m_rewindStep != 0f;

	// at the end the cars stay on their last frame (and the playback is not over until played again)
	public bool holdLastFrame { get; set; }

	public float length
	{
		get
		{
			float result = 0f;
			foreach (Player player in m_players)
			{
				result = Mathf.Max(result, player.data != null ? player.data.length : 0f);
			}
			return result;
		}
	}

	public float currentTime => m_time;

	public float progress
	{
		get => length > 0f ? Mathf.Clamp01(m_time / length) : 0f;
		set
		{
			m_time = Mathf.Clamp01(value) * length;
			ApplyFrame();
		}
	}

	public static GhostPlayer Create(string name)
	{
		return new GameObject(name).AddComponent<GhostPlayer>();
	}

	public Player AddPlayer(RaceCar car, GhostData data, bool ownsCar)
	{
		var player = new Player { ghostCar = car, data = data, ownsCar = ownsCar };
		m_players.Add(player);
		return player;
	}

	public void Play()
	{
		if (length <= 0f)
		{
			return;
		}
		if (m_time >= length)
		{
			m_time = 0f;
		}
		isPlaying = true;
		SetPhysicsHeld(true);
		ApplyFrame();
	}

	public void Pause()
	{
		isPlaying = false;
	}

	// the cars back to their own physics
	public void Stop()
	{
		isPlaying = false;
		m_rewindStep = 0f;
		SetPhysicsHeld(false);
	}

	// moves by step seconds each physics step, forward (step > 0) or backward (step < 0); 0: plays on again
	public void Rewind(float step)
	{
		m_rewindStep = step;
	}

	public void CurTimeOverride(float time)
	{
		m_time = Mathf.Clamp(time, 0f, length);
		ApplyFrame();
	}

	// the smoke and trails of the cars are cleared (after a jump in time)
	public void ClearEffects()
	{
		foreach (Player player in m_players)
		{
			if (player.ghostCar != null)
			{
				player.ghostCar.ClearSmoke();
			}
		}
	}

	private void FixedUpdate()
	{
		if (m_players.Count == 0)
		{
			return;
		}
		if (isRewind)
		{
			m_time = Mathf.Clamp(m_time + m_rewindStep, 0f, length);
			ApplyFrame();
			return;
		}
		if (!isPlaying)
		{
			return;
		}
		m_time += Time.fixedDeltaTime;
		if (m_time >= length)
		{
			m_time = length;
			ApplyFrame();
			isPlaying = false;
			onPlayEndEvent?.Invoke();
			return;
		}
		ApplyFrame();
	}

	private void ApplyFrame()
	{
		foreach (Player player in m_players)
		{
			if (player.ghostCar == null || player.data == null || player.data.isEmpty || player.ghostCar.pelvaLix == null)
			{
				continue;
			}
			GhostData.Frame frame = player.data.Sample(m_time);
			player.ghostCar.getTransform.SetPositionAndRotation(frame.position, frame.rotation);
			player.ghostCar.pelvaLix.SetSteer(frame.steer, false, 0f);
			player.ghostCar.pelvaLix.rpm = frame.rpm;
		}
	}

	// a played car does not drive itself
	private void SetPhysicsHeld(bool held)
	{
		foreach (Player player in m_players)
		{
			if (player.ghostCar != null && player.ghostCar.pelvaLix != null)
			{
				player.ghostCar.pelvaLix.enabled = !held;
				if (!held)
				{
					player.ghostCar.pelvaLix.velocity = Vector3.zero;
				}
			}
		}
	}

	private void OnDestroy()
	{
		foreach (Player player in m_players)
		{
			if (player.ownsCar && player.ghostCar != null)
			{
				Destroy(player.ghostCar.gameObject);
			}
			else if (player.ghostCar != null && player.ghostCar.pelvaLix != null)
			{
				player.ghostCar.pelvaLix.enabled = true;
			}
		}
		m_players.Clear();
	}
}
