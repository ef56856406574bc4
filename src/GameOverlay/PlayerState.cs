namespace GameOverlay
{
	// Presence of a platform user (SteamOverlay.ConvertPersonaState: offline and busy read Offline).
	public enum PlayerState
	{
		Offline = 0,
		Online = 1
	}
}
