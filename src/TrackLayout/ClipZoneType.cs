namespace TrackLayout
{
	// What a clipping zone asks of the driver: to clip it (Normal), to keep out (Bad), to drift through it for
	// a points factor (PointsFactor), or to hold the speed without braking (SpeedControl).
	public enum ClipZoneType
	{
		Normal,
		Bad,
		PointsFactor,
		SpeedControl
	}
}
