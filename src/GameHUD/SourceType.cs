namespace GameHUD
{
	// Where a report was made from: the room the player is in, or the lobby's room list.
	public enum SourceType
	{
		NONE = 0,
		ROOM,
		LOBBY
	}
}
