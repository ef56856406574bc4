using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DB.Meta
{
	// The cup norms of a race: the drift points (drift modes) or the lap time in seconds (time attack) that win
	// the gold, silver and bronze cup, and the coins each cup pays. carId / profileId 0 mean any car / setup.
	[Serializable]
	public class RaceResultNorm : IDBMeta
	{
		public const int NO_CUP = 0;
		public const int GOLD = 1;
		public const int SILVER = 2;
		public const int BRONZE = 3;

		[XmlAttribute] public int id { get; set; }

		[XmlAttribute] public int trackId { get; set; }

		[XmlAttribute, DefaultValue(0)] public int carId { get; set; }

		[XmlAttribute, DefaultValue(0)] public int profileId { get; set; }

		[XmlAttribute] public RaceMode raceMode { get; set; }

		[XmlAttribute] public float gold { get; set; }

		[XmlAttribute] public float silver { get; set; }

		[XmlAttribute] public float bronze { get; set; }

		[XmlAttribute] public int goldAward { get; set; }

		[XmlAttribute] public int silverAward { get; set; }

		[XmlAttribute] public int bronzeAward { get; set; }

		// a lap time wins a cup when it is at most the norm; drift points when they are at least the norm
		public bool isTime => raceMode == RaceMode.TimeAttack;

		// 1 gold, 2 silver, 3 bronze, 0 no cup
		public int GetCupIndex(float result)
		{
			for (int cup = GOLD; cup <= BRONZE; cup++)
			{
				float norm = GetNorm(cup);
				if (isTime ? result > 0f && result <= norm : result >= norm)
				{
					return cup;
				}
			}
			return NO_CUP;
		}

		public int GetCupIndex(float? result)
		{
			return result.HasValue ? GetCupIndex(result.Value) : NO_CUP;
		}

		public int GetCupIndex(RaceResult result)
		{
			if (result == null)
			{
				return NO_CUP;
			}
			return isTime ? GetCupIndex(result.GetBestLapTime()) : GetCupIndex(result.recordDriftPoints);
		}

		// the norm of a cup (1 gold, 2 silver, 3 bronze)
		public float GetNorm(int cup)
		{
			switch (cup)
			{
				case GOLD: return gold;
				case SILVER: return silver;
				case BRONZE: return bronze;
			}
			return 0f;
		}

		// the coins a cup pays (1 gold, 2 silver, 3 bronze)
		public int GetAward(int cup)
		{
			switch (cup)
			{
				case GOLD: return goldAward;
				case SILVER: return silverAward;
				case BRONZE: return bronzeAward;
			}
			return 0;
		}

		public float GetGoldTime()
		{
			return gold;
		}

		public float GetSilverTime()
		{
			return silver;
		}

		public float GetBronzeTime()
		{
			return bronze;
		}
	}
}
