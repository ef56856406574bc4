using System;

namespace TrackLayout.Data
{
	// A gate across the road at a distance along the centre line; the start gate is the start line. zoneID
	// picks the minimap's picture of that part of the track.
	[Serializable]
	public struct CheckpointData
	{
		public float distance;
		public CheckpointType type;
		public int zoneID;
	}
}
