using System;
using System.Collections.Generic;
using UnityEngine;

// The drift scoring tables, read from Resources/Settings/DriftControllerStats.json: how drift points are
// earned, the combo multiplier and its sequence of points, the drift quality thresholds, the backward
// limits and the bonus table of each drift achievement (x: what the achievement measures, y: its points).
public class DriftControllerStats : ScriptableSingleton<DriftControllerStats>
{
	private const string DATA_PATH = "Settings/DriftControllerStats";

	[Serializable]
	public class DpProgressInfo
	{
		// points per second needed for the combo bar to grow
		public float thresholdDpSpeed = 40f;
		// seconds the full bar takes to empty when the drift is slower
		public float decreaseTime = 3f;
	}

	[Serializable]
	public class AchievementTable
	{
		public BaseDriftAchievement.AchievementType type;
		public Vector2[] table = new Vector2[0];
	}

	public float drBeginTimeLimit = 0.3f;
	public float drNoTimeLimit = 0.8f;
	public float calcDpCoeff = 0.2f;
	public bool useSpeedMultiplier = true;
	public float minCombo = 1f;
	public float maxCombo = 5f;
	public float comboDelta = 1f;
	public int[] sequenceDp = { 500, 1000, 1500, 2000, 3000 };
	public DpProgressInfo[] dpProgress = { new DpProgressInfo() };
	public float qualityDpSpeed_1 = 100f;
	public float qualityDpSpeed_2 = 200f;
	public float qualityDpSpeed_3 = 350f;
	public float angleBackwardLimit = 120f;
	public float angleBackwardMin = 90f;
	public List<AchievementTable> achievements = new List<AchievementTable>();

	public int sequenceDpLength => sequenceDp != null ? sequenceDp.Length : 0;

	private void OnEnable()
	{
		var text = Resources.Load<TextAsset>(DATA_PATH);
		if (text != null)
		{
			SimpleJSON.JSON.Parse(text.text, this);
		}
	}

	public int GetSequenceDp(int index)
	{
		if (sequenceDp == null || sequenceDp.Length == 0)
		{
			return 0;
		}
		return sequenceDp[Mathf.Clamp(index, 0, sequenceDp.Length - 1)];
	}

	// the combo bar's rule at a combo level (the last one for higher levels)
	public DpProgressInfo GetDpProgressInfo(int level)
	{
		if (dpProgress == null || dpProgress.Length == 0)
		{
			return new DpProgressInfo();
		}
		return dpProgress[Mathf.Clamp(level, 0, dpProgress.Length - 1)];
	}

	public Vector2[] GetAchievementTable(BaseDriftAchievement.AchievementType type)
	{
		AchievementTable entry = achievements.Find(a => a.type == type);
		return entry != null ? entry.table : new Vector2[0];
	}
}
