using System;
using UnityEngine;

namespace TrackLayout.Style
{
	// How the outline of a clipping zone of a type is drawn on the road.
	[Serializable]
	public class ClipZoneStyle
	{
		public ClipZoneType type;
		public float width = 0.3f;
		public float bias;
		public float slopeSize;
		public float normalBias = 0.02f;
		public Material material;
		public Vector2 uvScale = Vector2.one;
		public Vector2 uvBias = Vector2.zero;
	}
}
