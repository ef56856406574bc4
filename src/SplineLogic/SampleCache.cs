namespace SplineLogic
{
	// The segment a line was sampled at last, so that the next sample near it starts there.
	public struct SampleCache
	{
		public int segment;
		public bool valid;

		public void Reset()
		{
			segment = 0;
			valid = false;
		}
	}
}
