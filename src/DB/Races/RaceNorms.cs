using System.Collections.Generic;
using DB.Meta;

namespace DB.Races
{
	// Finds the cup norms of a race among the norm records: the record of the track and mode that names the
	// car and setup wins over the one that names only the car, which wins over the one for any car.
	public static class RaceNorms
	{
		public static RaceResultNorm Find(IEnumerable<RaceResultNorm> norms, int carId, int profileId, int trackId, RaceMode mode)
		{
			RaceResultNorm best = null;
			int bestScore = -1;
			foreach (RaceResultNorm norm in norms)
			{
				if (norm.trackId != trackId || norm.raceMode != mode)
				{
					continue;
				}
				if ((norm.carId != 0 && norm.carId != carId) || (norm.profileId != 0 && norm.profileId != profileId))
				{
					continue;
				}
				int score = (norm.carId != 0 ? 2 : 0) + (norm.profileId != 0 ? 1 : 0);
				if (score > bestScore)
				{
					best = norm;
					bestScore = score;
				}
			}
			return best;
		}
	}
}
