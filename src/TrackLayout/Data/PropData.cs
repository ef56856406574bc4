using System;
using UnityEngine;

namespace TrackLayout.Data
{
	// A movable object standing on the track (a cone): knocked over, it is put back in its place.
	[Serializable]
	public struct PropData
	{
		public string name;
		public Vector3 position;
		public Quaternion rotation;
		public Vector3 size;
	}
}
