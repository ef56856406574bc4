using UnityEngine;

// A drift race: the laps of the configuration within its time limit; the drift points earned are the result,
// judged against the cup norms of the track, car and setup.
[AddComponentMenu("Scripts/States/Drift")]
public class DriftRaceModeState : BaseRaceModeState
{
	public override RaceMode raceMode => RaceMode.Drift;
}
