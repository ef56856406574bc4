using System;

namespace TrackLayout.Data
{
	// A clipping zone beside the road, from distance along the centre line for length metres. bias puts it
	// at the left (0) or the right (1) border; width reaches from the border into the road. factor is the
	// zone's points factor; height lifts it; triggerWidth widens its fail gate.
	[Serializable]
	public struct ClipZoneData
	{
		public TrackLayout.ClipZoneType type;
		public ClipZoneFlagType flag;
		public float distance;
		public float length;
		public float width;
		public float bias;
		public float height;
		public float factor;
		public float triggerWidth;
	}
}
