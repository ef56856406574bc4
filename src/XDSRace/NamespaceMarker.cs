namespace XDSRace
{
	// GamePrefs.cs and SyncMultiplayer/ServerVoteSubroom.cs import this namespace but take no type from it;
	// the marker lets it exist.
	internal static class NamespaceMarker
	{
	}
}
