namespace TrackLayout.Data
{
	// The lines of the track's path: its centre, its borders and the line the AI drives.
	public enum PathLaneType
	{
		Central,
		Left,
		Right,
		RaceAI
	}
}
