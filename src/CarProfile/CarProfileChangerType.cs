namespace CarProfile
{
	// How a changer turns the slider's phase into a value: one of fixed values, values in steps, or any value
	// between the two ends.
	public enum CarProfileChangerType
	{
		Fixed,
		Discrete,
		Interpolated,
	}
}
