using System.Collections.Generic;

namespace PrefsModels
{
	// The player's statistics in the save: race counters and records, cups, best results per track, car and
	// setup, XDS tops, mileage, time in game, and the platform stats (Steam, PS4) kept locally.
	public class StatsModel : BasePrefsModel
	{
		public enum XDSStatRace
		{
			First,
			Second,
			Total
		}

		// the best XDS scores of a track configuration, best first
		public class XDSStat
		{
			public List<float> firstRaceTop = new List<float>();
			public List<float> secondRaceTop = new List<float>();
			public List<float> totalTop = new List<float>();
		}

		public const int XDS_TOP_SIZE = 5;

		public int cups1;
		public int cups2;
		public int cups3;

		public int driftRacesPlayed;
		public int timeAttackRacesPlayed;
		public int MPRacesPlayed;

		public float maxPointsPerRace;
		public float maxPointsPerDrift;
		public float averagePointsPerRace;

		// seconds played
		public long timeInGame;

		// miles driven per car id
		public Dictionary<int, float> carMileage = new Dictionary<int, float>();

		// the platform stats: PS4StatsWorker and SteamStatsWorker keep them here by stat name
		public Dictionary<string, float> fourStats = new Dictionary<string, float>();
		public Dictionary<string, float> steamStats = new Dictionary<string, float>();

		// how many times the player chose each multiplayer region
		public Dictionary<string, int> serversStats = new Dictionary<string, int>();

		// XDS tops by encoded track configuration
		public Dictionary<string, XDSStat> xdsRaceTop = new Dictionary<string, XDSStat>();

		// best results by RaceKey(track, car, setup, mode)
		public Dictionary<string, RaceResult> raceResults = new Dictionary<string, RaceResult>();

		// the mode last raced on each track
		public Dictionary<int, RaceMode> lastRaceModes = new Dictionary<int, RaceMode>();

		private uint m_cupSubscription;

		public override void Start()
		{
			// cups are counted as the race results hand them out
			GameEvents.OnRaceCupEarned.Unsubscribe(m_cupSubscription);
			m_cupSubscription = GameEvents.OnRaceCupEarned.Subscribe(GameEventFlag.Global, e => RegisterCup(e.cupIndex));
		}

		public static string RaceKey(int trackId, int carId, int profileId, RaceMode mode)
		{
			return $"{trackId}_{carId}_{profileId}_{mode}";
		}

		public RaceResult GetRaceResult(int trackId, int carId, int profileId, RaceMode mode)
		{
			RaceResult result;
			return raceResults.TryGetValue(RaceKey(trackId, carId, profileId, mode), out result) ? result : null;
		}

		public void SetRaceResult(int trackId, int carId, int profileId, RaceMode mode, RaceResult result)
		{
			raceResults[RaceKey(trackId, carId, profileId, mode)] = result;
			Save();
		}

		public RaceMode GetLastRaceModeForTrack(int trackId)
		{
			RaceMode mode;
			return lastRaceModes.TryGetValue(trackId, out mode) ? mode : RaceMode.Drift;
		}

		public void SetLastRaceModeForTrack(int trackId, RaceMode mode)
		{
			RaceMode last;
			if (lastRaceModes.TryGetValue(trackId, out last) && last == mode)
				return;
			lastRaceModes[trackId] = mode;
			Save();
		}

		// adds the scores to the configuration's top of that race, best first
		public void StoreXDSResult(string configurationKey, float scores, XDSStatRace race)
		{
			XDSStat stat;
			if (!xdsRaceTop.TryGetValue(configurationKey, out stat))
			{
				stat = new XDSStat();
				xdsRaceTop[configurationKey] = stat;
			}
			List<float> top = race == XDSStatRace.First ? stat.firstRaceTop : race == XDSStatRace.Second ? stat.secondRaceTop : stat.totalTop;
			int index = 0;
			while (index < top.Count && top[index] >= scores)
				index++;
			if (index >= XDS_TOP_SIZE)
				return;
			top.Insert(index, scores);
			if (top.Count > XDS_TOP_SIZE)
				top.RemoveRange(XDS_TOP_SIZE, top.Count - XDS_TOP_SIZE);
		}

		// the best total of the configuration (the best first race while no total is stored)
		public float GetXDSBestResult(string configurationKey)
		{
			XDSStat stat;
			if (!xdsRaceTop.TryGetValue(configurationKey, out stat))
				return 0f;
			if (stat.totalTop.Count > 0)
				return stat.totalTop[0];
			return stat.firstRaceTop.Count > 0 ? stat.firstRaceTop[0] : 0f;
		}

		// counts a cup won (0 none, 1 gold, 2 silver, 3 bronze)
		private void RegisterCup(int cupIndex)
		{
			switch (cupIndex)
			{
				case 1: cups1++; break;
				case 2: cups2++; break;
				case 3: cups3++; break;
				default: return;
			}
			Save();
		}
	}
}
