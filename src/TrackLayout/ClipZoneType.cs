namespace TrackLayout
{
	// What a clipping zone asks of the driver: to clip it (Normal), to keep out (Bad), to drift through it for
	// a points factor (PointsFactor), to hold the speed without braking (SpeedControl), or to be judged in
	// the XDS sectors' time (Time).
	public enum ClipZoneType
	{
		Normal,
		Bad,
		PointsFactor,
		SpeedControl,
		Time
	}
}
