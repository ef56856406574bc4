using System;
using UnityEngine;

namespace TrackLayout.Style
{
	// A mark on the radar picture.
	[Serializable]
	public class RadarBlipStyle
	{
		public float size = 6f;
		public Color color = Color.red;
		public Texture texture;
	}
}
