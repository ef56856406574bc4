using System;
using UnityEngine;

namespace TrackLayout.Data
{
	// What a track configuration puts on the road: the path, spawn points, checkpoints, XDS rules and sectors,
	// clipping zones, the perfect line, movable props and extra objects. Read from JSON (Resources or a map mod).
	public class TrackLayoutData : ScriptableObject
	{
		public PathData path = new PathData();
		public float networkSubraceTime;
		public SpawnPointData[] spawnPoints = new SpawnPointData[0];
		public CheckpointData[] checkpoints = new CheckpointData[0];
		public RuleData[] rules = new RuleData[0];
		public ClipZoneData[] clipZones = new ClipZoneData[0];
		public SectorData[] sectors = new SectorData[0];
		public PerfectLineData perfectLine = new PerfectLineData();
		public PropData[] props = new PropData[0];
		public GameObject[] extras = new GameObject[0];
		// the gates reach this far past the borders, m
		public float triggerAdditionalWidth = 2f;
		// the speed the XDS judges ask for at the start, km/h
		public float initialMinSpeed = 40f;

		// a layout from its JSON text (null when the text is not a layout)
		public static TrackLayoutData FromJson(string json, string layoutName)
		{
			var layout = CreateInstance<TrackLayoutData>();
			layout.name = layoutName;
			try
			{
				SimpleJSON.JSON.Parse(json, layout, false);
			}
			catch (Exception e)
			{
				GameLog.Print(AlertLevel.Error, "Track", $"Layout {layoutName} is broken: {e.Message}", null);
				Destroy(layout);
				return null;
			}
			return layout;
		}
	}
}
