using System;
using System.Collections.Generic;
using SimpleJSON;
using StatMath.Managed;

namespace TrackLayout.Data
{
	// A configuration of a track for a race mode: its layout, the race's time limit and its reward table.
	// Kept in the player's globals as the last one raced; the layout itself is read from TrackMetaDB.
	[Serializable]
	public class TrackMetaConfig
	{
		public string name = "Default";
		public string scene = string.Empty;
		public string configuration = "Default";
		public RaceMode raceMode = RaceMode.Drift;
		public string layout = string.Empty;
		// the race's time, s (0: no limit)
		public float timeLimit;
		// laps to drive in a time attack
		public int laps = 1;
		// scores ascending
		public List<RewardNode> rewards = new List<RewardNode>();

		[JsonIgnore]
		public TrackLayoutData data => TrackMetaDB.GetLayout(layout);

		// the key of the records of this configuration in the player's stats
		public string EncodeName(RaceMode mode, string sceneName)
		{
			return $"{sceneName}:{mode}:{name}".ToLowerInvariant();
		}

		public string GetLocalizedName()
		{
			string key = "track_config_" + name.ToLowerInvariant();
			string text = LocalizationService.Localize(key);
			return string.IsNullOrEmpty(text) || text == key ? name : text;
		}

		public List<RewardNode> GetRewardListFor(RaceMode mode)
		{
			return mode == raceMode ? rewards : new List<RewardNode>();
		}

		// the highest step the score reaches (no reward below the first)
		public RewardNode GetRewardFor(RaceMode mode, float score)
		{
			RewardNode result = null;
			foreach (RewardNode node in GetRewardListFor(mode))
			{
				if (score >= node.value && (result == null || node.value >= result.value))
				{
					result = node;
				}
			}
			return result ?? new RewardNode(0f, 0, 0);
		}
	}
}
