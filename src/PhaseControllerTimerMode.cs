// Which clock a phase runs on: the game's (paused with it), the unscaled one, or real time.
public enum PhaseControllerTimerMode
{
	ScaledTime,
	UnscaledTime,
	RealTime
}
