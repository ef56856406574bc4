using System;
using SplineLogic;
using UnityEngine;

namespace TrackLayout.Data
{
	// The track's path: its centre points with the road width at each (or one width for all); the borders
	// are the centre moved half a width to each side. The racing line is its own points, or the centre.
	[Serializable]
	public class PathData
	{
		public Vector3[] points = new Vector3[0];
		public float width = 12f;
		public float[] widths = new float[0];
		public bool closed = true;
		public Vector3[] racingLine = new Vector3[0];

		public float GetWidth(int index)
		{
			return widths != null && index < widths.Length && widths[index] > 0f ? widths[index] : width;
		}

		public ISpline BuildSpline(PathLaneType lane)
		{
			if (lane == PathLaneType.RaceAI && racingLine != null && racingLine.Length > 1)
			{
				return new PolySpline(racingLine, closed);
			}
			if (lane == PathLaneType.Central || lane == PathLaneType.RaceAI || points == null || points.Length < 2)
			{
				return new PolySpline(points, closed);
			}
			float side = lane == PathLaneType.Left ? -0.5f : 0.5f;
			var shifted = new Vector3[points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				shifted[i] = points[i] + GetRight(i) * (GetWidth(i) * side);
			}
			return new PolySpline(shifted, closed);
		}

		// the right of the path at a point: across the mean direction of its two segments
		private Vector3 GetRight(int index)
		{
			int count = points.Length;
			Vector3 previous = index > 0 ? points[index - 1] : (closed ? points[count - 1] : points[index]);
			Vector3 next = index < count - 1 ? points[index + 1] : (closed ? points[0] : points[index]);
			Vector3 direction = next - previous;
			direction.y = 0f;
			if (direction.sqrMagnitude < 0.000001f)
			{
				direction = Vector3.forward;
			}
			return Vector3.Cross(Vector3.up, direction.normalized).normalized;
		}
	}
}
