using System;
using UnityEngine;

namespace TrackLayout.Data
{
	// A place where a car is put on the track.
	[Serializable]
	public struct SpawnPointData
	{
		public Vector3 position;
		public Quaternion rotation;
	}
}
