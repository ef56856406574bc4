using System;
using UnityEngine;

namespace TrackLayout.Style
{
	// A line of the radar picture.
	[Serializable]
	public class GraphicLineStyle
	{
		public float width = 2f;
		public Color color = Color.white;
		public Texture texture;
	}
}
