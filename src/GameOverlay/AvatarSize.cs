namespace GameOverlay
{
	// Avatar sizes of the platform (Steam: 32, 64 and 184 pixels).
	public enum AvatarSize
	{
		Small,
		Medium,
		Large
	}
}
