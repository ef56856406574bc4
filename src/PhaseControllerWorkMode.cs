// How a phase runs: once to its end, over and over, or there and back.
public enum PhaseControllerWorkMode
{
	Once,
	Loop,
	PingPong
}
