using DI;
using TrackLayout;
using UnityEngine;

// A state in which the player drives on a race scene: the player's car, the checkpoints of the track, the
// pause menu (LoseFocus), putting the car back on the road, and the ways a race is finished or started again.
public class BaseRaceState : BaseGameState
{
	// how far above the road a car is put back
	private const float RESPAWN_HEIGHT = 0.5f;

	// the next race (and the scene now) is driven at night
	public static bool NightModeActive { get; set; }

	[Dependency] protected GamePrefs m_prefs;
	[Dependency] protected DB.BaseModel m_model;

	public RaceCar userCar { get; protected set; }

	public CheckpointManager checkpointManager { get; protected set; }

	// the player may put the car back on the road during the race
	public virtual bool allowCarRespawnInRace => true;

	public bool isRaceEnded { get; protected set; }

	// the player has left the loading screen (the race has begun)
	public bool startPlayPressed { get; protected set; }

	public override void OnInit()
	{
		base.OnInit();
		DependencyInjector.MakeDependenciesInjected(this);
	}

	public override void OnEnter()
	{
		base.OnEnter();
		if (GameManager.instance != null)
		{
			GameManager.instance.SetGamePause(false);
		}
		isRaceEnded = false;
		startPlayPressed = false;
	}

	// the player left the race for a moment: the pause menu opens over it
	public virtual void LoseFocus()
	{
		if (States.current == this)
		{
			InGameMenuState.Show();
		}
	}

	public virtual void ForceFinishRace()
	{
		isRaceEnded = true;
	}

	public virtual void RestartRace()
	{
	}

	// the race goes on without the player leaving the loading screen
	public virtual void ForceContinuePlay()
	{
		startPlayPressed = true;
	}

	// the movable objects of the track back in their places, and the car back on the road
	public virtual void ResetMap()
	{
		TrackLayoutController.instance.ResetPlacementOnAdditionalScene(true);
		RespawnCar();
	}

	// the player's car back on the centre line where it is nearest, heading along the track, still
	public virtual void RespawnCar()
	{
		if (userCar == null || !allowCarRespawnInRace)
		{
			return;
		}
		Track track = Track.instance;
		Transform carTransform = userCar.getTransform;
		if (track != null && track.centerLine != null)
		{
			track.centerLine.ProjectPoint(carTransform.position, out Vector3 position, out Vector3 direction);
			direction.y = 0f;
			if (direction.sqrMagnitude < 0.0001f)
			{
				direction = carTransform.forward;
			}
			carTransform.SetPositionAndRotation(position + Vector3.up * RESPAWN_HEIGHT, Quaternion.LookRotation(direction.normalized, Vector3.up));
		}
		userCar.AlignCarPositionAtSpawn(true);
		userCar.ResetSteer();
		userCar.positionOnSpline.SetDirty();
		if (userCar.attachedDriftController != null)
		{
			userCar.attachedDriftController.StopDrift();
		}
	}
}
