/*
 * Asset listing stats, each paired with a float target value.
 */
using System;
using UnityEngine;

public class PS4TrophyData : ScriptableObject
{
	[Serializable]
	public class Item
	{
		public StatsManager.EStats type;
		public float targetValue;
	}

	public Item[] values;
}
