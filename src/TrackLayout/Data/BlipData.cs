using System;
using UnityEngine;

namespace TrackLayout.Data
{
	// A mark on the radar picture of the track.
	[Serializable]
	public struct BlipData
	{
		public Vector3 position;
		public int styleIndex;
	}
}
