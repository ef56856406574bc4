using System;

// A replay of a top league battle: the two players, their ratings and cars, the league and the map.
[Serializable]
public class TopReplay
{
	[Serializable]
	public class CarData
	{
		public int carId;
		public int profileId;
	}

	[Serializable]
	public class MapInfo
	{
		public string mapName = string.Empty;
	}

	// 0: the best of all leagues
	public int leagueId;
	public MapInfo mapInfo = new MapInfo();
	public string userName = string.Empty;
	public int? userElo;
	public CarData userData = new CarData();
	public string oppName = string.Empty;
	public int? oppElo;
	public CarData oppData = new CarData();
	public GhostData userGhost;
	public GhostData oppGhost;
}
