using UnityEngine;

// A ride in a multiplayer room: no time limit, no laps and no countdown; the room's competitions are run by
// the network code, and the player ends the ride from the pause menu.
[AddComponentMenu("Scripts/States/NetworkRace")]
public class NetworkRaceState : BaseRaceModeState
{
	public override RaceMode raceMode => RaceMode.NetworkFreeride;

	protected override bool isCountdownEnabled => false;

	protected override bool isGhostEnabled => false;

	protected override bool isGhostRecordEnabled => false;

	protected override bool isStoppingOnFinish => true;

	protected override void Init()
	{
		base.Init();
		m_totalTimeLimitSeconds = 0f;
	}

	protected override void SetupScene()
	{
		base.SetupScene();
		if (checkpointManager != null)
		{
			checkpointManager.lapsToFinish = 0;
		}
	}
}
