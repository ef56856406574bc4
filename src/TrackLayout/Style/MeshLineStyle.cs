using System;
using UnityEngine;

namespace TrackLayout.Style
{
	// How a line is laid on the road as a mesh strip: its width, its shift to the side (bias), the sloped
	// edge, the lift along the normal, whether it closes on itself, its material and texture mapping.
	[Serializable]
	public class MeshLineStyle
	{
		public float width = 0.5f;
		public float bias;
		public float slopeSize;
		public float normalBias = 0.02f;
		public bool closed;
		public Material material;
		public Vector2 uvScale = Vector2.one;
		public Vector2 uvBias = Vector2.zero;
	}
}
