using System;

namespace TrackLayout.Data
{
	// An XDS rule gate: from its distance on, the judges want the drift to the target side (a
	// DriftControllerXDS.TargetSide value).
	[Serializable]
	public struct RuleData
	{
		public float distance;
		public int targetSide;
	}
}
