using System;
using System.Collections.Generic;

// The player's results on a track with a car and setup in a race mode (kept in the stats): the record of drift
// points, the lap times of the best race, and how many races were finished.
[Serializable]
public class RaceResult
{
	public float recordDriftPoints;
	public float lastDriftPoints;
	// the best lap ever (0: none)
	public float bestLapTime;
	public List<float> lapTimes = new List<float>();
	public int racesCount;

	public float GetBestLapTime()
	{
		float best = bestLapTime;
		foreach (float lap in lapTimes)
		{
			if (lap > 0f && (best <= 0f || lap < best))
			{
				best = lap;
			}
		}
		return best;
	}

	public float GetTotalTime()
	{
		float total = 0f;
		foreach (float lap in lapTimes)
		{
			total += lap;
		}
		return total;
	}

	// a finished race added to the results: the records kept, its laps kept when it was the faster race
	public void Add(float driftPoints, List<float> raceLapTimes)
	{
		racesCount++;
		lastDriftPoints = driftPoints;
		recordDriftPoints = Math.Max(recordDriftPoints, driftPoints);
		if (raceLapTimes == null || raceLapTimes.Count == 0)
		{
			return;
		}
		float raceBest = float.MaxValue;
		float raceTotal = 0f;
		foreach (float lap in raceLapTimes)
		{
			raceBest = Math.Min(raceBest, lap);
			raceTotal += lap;
		}
		if (bestLapTime <= 0f || raceBest < bestLapTime)
		{
			bestLapTime = raceBest;
		}
		if (lapTimes.Count == 0 || raceTotal < GetTotalTime())
		{
			lapTimes = new List<float>(raceLapTimes);
		}
	}
}
