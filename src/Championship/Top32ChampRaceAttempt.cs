using System;

namespace Championship
{
	// An attempt of the Top 32 championship (training or qualification) kept in the player's prefs: on which
	// track, with which car, its points and when it was made.
	[Serializable]
	public class Top32ChampRaceAttempt
	{
		public int trackId;
		public int carId;
		public int profileId;
		public float points;
		// UTC ticks of the attempt
		public long time;

		public Top32ChampRaceAttempt()
		{
		}

		public Top32ChampRaceAttempt(int trackId, int carId, int profileId, float points)
		{
			this.trackId = trackId;
			this.carId = carId;
			this.profileId = profileId;
			this.points = points;
			time = DateTime.UtcNow.Ticks;
		}
	}
}
