using System;
using System.Collections.Generic;
using PelvaLix.Gameplay.ClippingZone;
using SplineLogic;
using TrackLayout;
using UnityEngine;

// Follows the race cars over the active track configuration's gates. A car's place is its distance along the
// centre line: crossing the start line forwards starts its race, the checkpoints are passed in order, and a lap
// ends at the start line again (at the end of the line on an open track). Jumping past a checkpoint in one step
// (a shortcut) misses it. With lapsToFinish laps done the car's race ends.
public class CheckpointManager : MonoBehaviour
{
	// a step forward longer than this in one physics step skips the gates it jumps over
	private const float MAX_STEP_DISTANCE = 30f;

	private class CarProgress
	{
		public RaceCar car;
		public float lastAlong;
		public bool hasLast;
		public bool started;
		public bool finished;
		public float startTime;
		public float lapStartTime;
		public float finishTime;
		public float progress;
		public int lap;
		public int nextCheckpoint;
		public float bestLapTime = float.MaxValue;
	}

	private readonly List<CarProgress> m_cars = new List<CarProgress>();
	private readonly List<RaceCar> m_classification = new List<RaceCar>();
	private List<Checkpoint> m_checkpoints = new List<Checkpoint>();
	private IList<BaseClipping> m_clippingObjects = new BaseClipping[0];
	private float m_absoluteBestLap = float.MaxValue;

	public event Action<RaceCar> OnRaceStart;
	public event Action<RaceCar[]> OnRaceEnd;
	public event Action<RaceCar, int, float, bool, bool> OnLapCompleted;
	public event Action<RaceCar, int, int, int, int> OnCheckpointMissed;
	public event Action<RaceCar, int, int> OnCheckpointReached;

	public StartLine startLine { get; private set; }

	public IList<Checkpoint> checkpoints => m_checkpoints;

	public IList<BaseClipping> clippingObjects => m_clippingObjects;

	// laps of a race (0: the race does not end by laps)
	public int lapsToFinish { get; set; } = 1;

	private ISpline spline => Track.instance != null ? Track.instance.centerLine : null;

	private float trackLength => spline != null ? spline.length : 1f;

	private bool closedTrack => spline != null && spline.closed;

	// the gates of a configuration; the cars start again
	public void Init(CheckpointsData data)
	{
		startLine = data != null ? data.GetStartLine() : null;
		m_checkpoints = data != null ? data.GetCheckpoints() : new List<Checkpoint>();
		m_clippingObjects = data != null ? data.GetClippingObjects() : new List<BaseClipping>();
		ResetAll();
	}

	public void AddCar(RaceCar car)
	{
		if (car == null || m_cars.Exists(p => p.car == car))
		{
			return;
		}
		if (Track.instance != null)
		{
			car.positionOnSpline.track = Track.instance;
		}
		m_cars.Add(new CarProgress { car = car });
	}

	// every car back before the start line, its times cleared; the clipping zones pay again
	public void ResetAll()
	{
		m_classification.Clear();
		m_absoluteBestLap = float.MaxValue;
		m_cars.RemoveAll(p => p.car == null);
		foreach (CarProgress progress in m_cars)
		{
			ResetProgress(progress);
		}
		ResetClippingObjects();
	}

	private void ResetClippingObjects()
	{
		foreach (BaseClipping clipping in m_clippingObjects)
		{
			clipping.Reset();
		}
	}

	// seconds since the car's start, with the current lap or up to its last finished lap (null: not started)
	public float? GetTotalTime(RaceCar car, bool includeCurrent)
	{
		CarProgress progress = Find(car);
		if (progress == null || !progress.started)
		{
			return null;
		}
		float end = progress.finished ? progress.finishTime : (includeCurrent ? Time.time : progress.lapStartTime);
		return end - progress.startTime;
	}

	public float? GetCurrentLapTime(RaceCar car)
	{
		CarProgress progress = Find(car);
		if (progress == null || !progress.started)
		{
			return null;
		}
		return (progress.finished ? progress.finishTime : Time.time) - progress.lapStartTime;
	}

	public float GetStartLineDistance()
	{
		return startLine != null ? startLine.distance : 0f;
	}

	// how far the car is along the track from the start line, m (0 .. the track's length)
	public float GetForwardDistanceFromStart(RaceCar car)
	{
		if (car == null || spline == null)
		{
			return 0f;
		}
		float along = ProjectAlong(car);
		return closedTrack ? Mathf.Repeat(along - GetStartLineDistance(), trackLength) : Mathf.Max(0f, along - GetStartLineDistance());
	}

	// the length a lap of the configuration drives: from the start line round to it, or to the end of the line
	public float GetTrackConfigurationLength(RaceCar car)
	{
		return closedTrack ? trackLength : Mathf.Max(0f, trackLength - GetStartLineDistance());
	}

	public float GetCompletedTrackPercent(RaceCar car)
	{
		CarProgress progress = Find(car);
		if (progress == null || !progress.started)
		{
			return 0f;
		}
		float lapLength = Mathf.Max(GetTrackConfigurationLength(car), 0.001f);
		float laps = Mathf.Max(1, lapsToFinish);
		return Mathf.Clamp(progress.progress / (lapLength * laps) * 100f, 0f, 100f);
	}

	private CarProgress Find(RaceCar car)
	{
		return car == null ? null : m_cars.Find(p => p.car == car);
	}

	private void ResetProgress(CarProgress progress)
	{
		progress.hasLast = false;
		progress.started = false;
		progress.finished = false;
		progress.progress = 0f;
		progress.lap = 0;
		progress.nextCheckpoint = 0;
		progress.bestLapTime = float.MaxValue;
	}

	private float ProjectAlong(RaceCar car)
	{
		spline.ProjectPoint(car.getTransform.position, out float along, out float _);
		return along;
	}

	// the checkpoint's distance from the start line along the lap
	private float CheckpointOffset(Checkpoint checkpoint)
	{
		float offset = checkpoint.distance - GetStartLineDistance();
		return closedTrack ? Mathf.Repeat(offset, trackLength) : offset;
	}

	private void FixedUpdate()
	{
		if (spline == null)
		{
			return;
		}
		m_cars.RemoveAll(p => p.car == null);
		for (int i = 0; i < m_cars.Count; i++)
		{
			UpdateCar(m_cars[i]);
		}
	}

	private void UpdateCar(CarProgress progress)
	{
		RaceCar car = progress.car;
		if (!car.isActiveAndEnabled || progress.finished)
		{
			return;
		}
		float along = ProjectAlong(car);
		if (!progress.hasLast)
		{
			progress.lastAlong = along;
			progress.hasLast = true;
			return;
		}
		float step = along - progress.lastAlong;
		if (closedTrack)
		{
			// the shorter way round
			step = Mathf.Repeat(step + trackLength * 0.5f, trackLength) - trackLength * 0.5f;
		}
		float before = progress.lastAlong - GetStartLineDistance();
		if (closedTrack)
		{
			before = Mathf.Repeat(before + trackLength * 0.5f, trackLength) - trackLength * 0.5f;
		}
		progress.lastAlong = along;

		if (!progress.started)
		{
			// the start line is crossed forwards (a car exactly on the line is still before it)
			if (before <= 0f && before + step > 0f && step < MAX_STEP_DISTANCE)
			{
				progress.started = true;
				// on an open track the start line begins each lap: the race's clock and laps go on
				if (progress.lap == 0)
				{
					progress.startTime = Time.time;
				}
				progress.lapStartTime = Time.time;
				progress.progress = progress.lap * GetTrackConfigurationLength(car) + before + step;
				progress.nextCheckpoint = 0;
				OnRaceStart?.Invoke(car);
			}
			return;
		}

		float lapLength = GetTrackConfigurationLength(car);
		float lapProgressBefore = progress.progress - progress.lap * lapLength;
		progress.progress += step;
		float lapProgress = progress.progress - progress.lap * lapLength;

		// the gates passed in this step
		int passed = 0;
		while (progress.nextCheckpoint < m_checkpoints.Count && lapProgress >= CheckpointOffset(m_checkpoints[progress.nextCheckpoint]))
		{
			int index = progress.nextCheckpoint;
			if (step > MAX_STEP_DISTANCE && lapProgressBefore < CheckpointOffset(m_checkpoints[index]) && passed > 0)
			{
				OnCheckpointMissed?.Invoke(car, progress.lap, index - 1, index, index + 1);
			}
			progress.nextCheckpoint++;
			passed++;
			car.positionOnSpline.SetNextCheckpointIndex(progress.nextCheckpoint);
			OnCheckpointReached?.Invoke(car, progress.lap, index);
		}

		if (lapProgress >= lapLength)
		{
			CompleteLap(progress);
		}
	}

	private void CompleteLap(CarProgress progress)
	{
		float lapTime = Time.time - progress.lapStartTime;
		bool personalBest = lapTime < progress.bestLapTime;
		bool absoluteBest = lapTime < m_absoluteBestLap;
		progress.bestLapTime = Mathf.Min(progress.bestLapTime, lapTime);
		m_absoluteBestLap = Mathf.Min(m_absoluteBestLap, lapTime);
		progress.lap++;
		progress.nextCheckpoint = 0;
		// the lap's readers see the lap just driven (the current lap time is still its time)
		OnLapCompleted?.Invoke(progress.car, progress.lap, lapTime, personalBest, absoluteBest);

		if (lapsToFinish > 0 && progress.lap >= lapsToFinish)
		{
			progress.finished = true;
			progress.finishTime = Time.time;
			m_classification.Add(progress.car);
			if (m_cars.TrueForAll(p => p.finished))
			{
				OnRaceEnd?.Invoke(m_classification.ToArray());
			}
		}
		else
		{
			// the next lap: its clock starts and the clipping zones pay again
			progress.lapStartTime = Time.time;
			ResetClippingObjects();
			if (!closedTrack)
			{
				// an open track: the next lap starts from the start line again
				progress.started = false;
				progress.hasLast = false;
			}
		}
	}
}
