namespace PelvaLix.Gameplay.ClippingZone
{
	// How a car went through a clipping zone: the lowest drift speed in it, and the speed it came in with
	// (SpeedControl zones).
	public class ClippingZoneInfo
	{
		public float minSpeed;
		public float initialSpeed;
	}
}
