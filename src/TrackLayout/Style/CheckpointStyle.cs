using System;
using TrackLayout.Data;

namespace TrackLayout.Style
{
	// The marker put beside a checkpoint of a type: the prefab (by resource name) and where across the road
	// (bias > 0: from the right border, < 0: from the left, 0: the middle).
	[Serializable]
	public class CheckpointStyle
	{
		public CheckpointType type;
		public string referenceName = string.Empty;
		public float bias;
	}
}
