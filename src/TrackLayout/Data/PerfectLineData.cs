using System;
using SplineLogic;
using UnityEngine;

namespace TrackLayout.Data
{
	// The ideal drift line that can be drawn on the road.
	[Serializable]
	public class PerfectLineData
	{
		public Vector3[] points = new Vector3[0];
		public bool closed;

		public ISpline BuildSpline()
		{
			return new PolySpline(points, closed);
		}
	}
}
