namespace CarProfile
{
	// The dyno categories of a setup's controllers (in the order of the dyno stand's tabs).
	public enum CarProfileControllerType
	{
		None = 0,
		Suspension,
		Wheels,
		Engine,
		Transmission,
		Brakes,
	}
}
