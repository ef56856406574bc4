namespace GameModes.RaceMode
{
	// The race HUDs import this namespace but take no type from it; the marker lets it exist (the race mode
	// itself is the global RaceMode).
	internal static class NamespaceMarker
	{
	}
}
