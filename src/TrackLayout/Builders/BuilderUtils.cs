using System.Collections.Generic;
using SplineLogic;
using TrackLayout.Data;
using UnityEngine;

namespace TrackLayout.Builders
{
	// Where a clipping zone lies on the road. A zone is width metres wide across the road; bias 0 puts it at the
	// left border, 1 at the right border, between them in proportion.
	public static class BuilderUtils
	{
		// the zone's left and right edges at a distance along the centre line
		public static void GetLeftRightPoints(ISpline centralSpline, ISpline leftSpline, ISpline rightSpline, ClipZoneData data,
			float distance, out Vector3 leftPoint, out Vector3 rightPoint)
		{
			centralSpline.SamplePoint(distance, out Vector3 center);
			leftSpline.ProjectPoint(center, out Vector3 leftBorder, out _);
			rightSpline.ProjectPoint(center, out Vector3 rightBorder, out _);
			Vector3 across = rightBorder - leftBorder;
			float roadWidth = across.magnitude;
			Vector3 direction = roadWidth > 0.0001f ? across / roadWidth : Vector3.right;
			float zoneWidth = data.width > 0f ? Mathf.Min(data.width, roadWidth) : roadWidth;
			float start = Mathf.Clamp01(data.bias) * (roadWidth - zoneWidth);
			leftPoint = leftBorder + direction * start;
			rightPoint = leftPoint + direction * zoneWidth;
		}

		// the zone's outline: its left edge from the start to the end, then its right edge back from the end to
		// the start (point i and point count - 1 - i lie across the road from each other)
		public static Vector3[] SampleClipZone(ISpline centralSpline, ISpline leftSpline, ISpline rightSpline, ClipZoneData data, float step)
		{
			float length = Mathf.Max(data.length, 0.01f);
			int segments = Mathf.Max(1, Mathf.CeilToInt(length / Mathf.Max(step, 0.01f)));
			var left = new List<Vector3>(segments + 1);
			var right = new List<Vector3>(segments + 1);
			for (int i = 0; i <= segments; i++)
			{
				float distance = data.distance + length * i / segments;
				GetLeftRightPoints(centralSpline, leftSpline, rightSpline, data, distance, out Vector3 pl, out Vector3 pr);
				left.Add(pl);
				right.Add(pr);
			}
			right.Reverse();
			left.AddRange(right);
			return left.ToArray();
		}
	}
}
