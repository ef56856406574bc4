namespace GameOverlay
{
	// What a text to filter is: player nicknames and room names are filtered and cached apart.
	public enum TextFilterType
	{
		Undefined = 0,
		Nickname,
		Roomname
	}
}
