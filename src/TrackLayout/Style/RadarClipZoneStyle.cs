using System;
using UnityEngine;

namespace TrackLayout.Style
{
	// A clipping zone of a type on the radar picture.
	[Serializable]
	public class RadarClipZoneStyle
	{
		public ClipZoneType type;
		public Color color = Color.yellow;
		public float width = 2f;
	}
}
