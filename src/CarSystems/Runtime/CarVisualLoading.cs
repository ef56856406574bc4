namespace CarSystems.Runtime
{
	// The loading of a car's visual (parts, wheels, paints, vinyls): started by CarVisualManager with a hash of
	// what it applies, finished by the car once its model has loaded every part.
	public class CarVisualLoading
	{
		public bool inProgress { get; private set; }

		// whether a visual has been loaded once
		public bool loaded { get; private set; }

		public int lastHash { get; private set; }

		public void Start(int hash)
		{
			lastHash = hash;
			inProgress = true;
		}

		public void Finish()
		{
			if (!inProgress)
			{
				return;
			}
			inProgress = false;
			loaded = true;
		}
	}
}
