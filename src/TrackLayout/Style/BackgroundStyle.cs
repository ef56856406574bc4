using System;
using UnityEngine;

namespace TrackLayout.Style
{
	// The back of the radar picture.
	[Serializable]
	public class BackgroundStyle
	{
		public Color color = new Color(0f, 0f, 0f, 0.5f);
		public Texture texture;
		public float padding = 10f;
	}
}
