// What a race mode is.
public static class RaceModeExtensions
{
	// a race in a room (against other players over the network)
	public static bool IsNetworkRace(this RaceMode mode)
	{
		return mode == RaceMode.NetworkFreeride || mode == RaceMode.Top32NetRace;
	}

	// a race for cups (drift points or lap time against the norms)
	public static bool HasCups(this RaceMode mode)
	{
		return mode == RaceMode.Drift || mode == RaceMode.TimeAttack;
	}
}
