using System.Collections.Generic;
using PelvaLix.Gameplay.ClippingZone;
using UnityEngine;

// The gates of a track configuration: its start line, its checkpoints by distance and its clipping zones,
// found under the configuration's root.
public class CheckpointsData : MonoBehaviour
{
	public StartLine GetStartLine()
	{
		return GetComponentInChildren<StartLine>(true);
	}

	public List<Checkpoint> GetCheckpoints()
	{
		var checkpoints = new List<Checkpoint>(GetComponentsInChildren<Checkpoint>(true));
		checkpoints.Sort((a, b) => a.distance.CompareTo(b.distance));
		return checkpoints;
	}

	public List<BaseClipping> GetClippingObjects()
	{
		return new List<BaseClipping>(GetComponentsInChildren<BaseClipping>(true));
	}
}
