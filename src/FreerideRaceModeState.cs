using UnityEngine;

// Free driving (training): no time limit, no laps and no countdown; drift points are counted and the player
// ends the ride from the pause menu, which shows its results.
[AddComponentMenu("Scripts/States/Freeride")]
public class FreerideRaceModeState : DriftRaceModeState
{
	public override RaceMode raceMode => RaceMode.Freeride;

	protected override bool isCountdownEnabled => false;

	protected override bool isGhostEnabled => false;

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
