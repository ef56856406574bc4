namespace TrackLayout.Data
{
	// What marks a clipping zone: nothing, a flag, or a single clipping point.
	public enum ClipZoneFlagType
	{
		None,
		Flag,
		Point
	}
}
