using System;
using TrackLayout.Data;
using UnityEngine;

namespace TrackLayout.Style
{
	// A checkpoint of a type on the radar picture.
	[Serializable]
	public class RadarCheckpointStyle
	{
		public CheckpointType type;
		public Color color = Color.white;
		public float size = 4f;
		public Texture texture;
	}
}
