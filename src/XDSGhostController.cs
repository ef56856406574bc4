using DI;
using UnityEngine;

// The ghosts of the XDS runs: the player's first run (as the leader) is recorded, and in the second run the
// player chases a ghost of it; after the second run both runs are replayed together in the background.
public class XDSGhostController
{
	public enum GhostMode
	{
		FirstRace,
		SecondRace,
		Replay
	}

	private const string GHOST_KEY = "xds_{0}_{1}";

	private GhostData m_firstRun;
	private GhostData m_secondRun;
	private GhostData.Recorder m_recorder;
	private GhostPlayer m_player;
	private GhostMode m_mode = GhostMode.FirstRace;

	public GhostPlayer player => m_player;

	public GhostMode mode => m_mode;

	// the ghosts of the mode are made (the leader's ghost for the second run, both runs for the replay)
	public void PrepareForMode(GhostMode mode)
	{
		m_mode = mode;
		ReleasePlayer();
		switch (mode)
		{
			case GhostMode.SecondRace:
				if (m_firstRun != null && !m_firstRun.isEmpty)
				{
					m_player = GhostPlayer.Create("XDSLeaderGhost");
					AddGhost(m_firstRun);
					m_player.progress = 0f;
				}
				break;
			case GhostMode.Replay:
				if (m_firstRun != null && !m_firstRun.isEmpty)
				{
					m_player = GhostPlayer.Create("XDSReplay");
					AddGhost(m_firstRun);
					if (m_secondRun != null && !m_secondRun.isEmpty)
					{
						AddGhost(m_secondRun);
					}
					m_player.progress = 0f;
				}
				break;
		}
	}

	// the player's car of the run: it is recorded from the start of the run
	public void ActivateMode(GhostMode mode, RaceCar userCar, int index)
	{
		m_mode = mode;
		if (userCar == null)
		{
			return;
		}
		m_recorder = userCar.GetComponent<GhostData.Recorder>() ?? userCar.gameObject.AddComponent<GhostData.Recorder>();
	}

	public void RaceStart()
	{
		if (m_recorder != null)
		{
			m_recorder.StartRecording(new GhostData());
		}
		if (m_player != null)
		{
			m_player.progress = 0f;
			m_player.Play();
		}
	}

	public void Stop()
	{
		if (m_recorder != null && m_recorder.isRecording)
		{
			m_recorder.StopRecording();
		}
		if (m_player != null)
		{
			m_player.Pause();
		}
	}

	// the ghosts stop where they are (the run is over early)
	public void StopCars()
	{
		if (m_player != null)
		{
			m_player.Pause();
		}
	}

	// the run just driven is kept as the first or the second run, and on disk by the track
	public void SaveGhosts()
	{
		if (m_recorder == null)
		{
			return;
		}
		GhostData data = m_recorder.StopRecording();
		if (data == null || data.isEmpty)
		{
			return;
		}
		string scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
		if (m_mode == GhostMode.FirstRace)
		{
			m_firstRun = data.Copy();
			m_firstRun.Save(string.Format(GHOST_KEY, scene, "first"));
		}
		else if (m_mode == GhostMode.SecondRace)
		{
			m_secondRun = data.Copy();
			m_secondRun.Save(string.Format(GHOST_KEY, scene, "second"));
		}
	}

	// the replay of both runs plays behind the results, over and over
	public void PlayBackgroundGhosts()
	{
		if (m_player == null)
		{
			return;
		}
		m_player.onPlayEndEvent -= Loop;
		m_player.onPlayEndEvent += Loop;
		m_player.progress = 0f;
		m_player.Play();
	}

	public void Release()
	{
		ReleasePlayer();
		if (m_recorder != null)
		{
			Object.Destroy(m_recorder);
			m_recorder = null;
		}
		m_firstRun = null;
		m_secondRun = null;
	}

	private void Loop()
	{
		if (m_player != null && !m_player.holdLastFrame)
		{
			m_player.progress = 0f;
			m_player.Play();
		}
	}

	private void AddGhost(GhostData data)
	{
		RaceCar car = DependencyInjector.Resolve<PlayerCarFactory>().CreateRaceCar(data.carId, data.profileId);
		if (car == null)
		{
			return;
		}
		car.name = "Ghost_" + car.name;
		car.lockState = true;
		foreach (Collider collider in car.GetComponentsInChildren<Collider>(true))
		{
			collider.enabled = false;
		}
		m_player.AddPlayer(car, data, true);
	}

	private void ReleasePlayer()
	{
		if (m_player != null)
		{
			m_player.onPlayEndEvent -= Loop;
			Object.Destroy(m_player.gameObject);
			m_player = null;
		}
	}
}
