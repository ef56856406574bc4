using System;
using UnityEngine;

namespace SplineLogic
{
	// A line through points, straight between them; a closed line joins its last point to its first.
	public class PolySpline : ISpline
	{
		private readonly Vector3[] m_points;
		private readonly float[] m_distances;
		private readonly bool m_closed;
		private readonly float m_length;

		public PolySpline(Vector3[] points, bool closed)
		{
			if (points == null || points.Length == 0)
			{
				points = new[] { Vector3.zero, Vector3.forward };
			}
			else if (points.Length == 1)
			{
				points = new[] { points[0], points[0] + Vector3.forward };
			}
			m_closed = closed && points.Length > 2;
			int count = m_closed ? points.Length + 1 : points.Length;
			m_points = new Vector3[count];
			Array.Copy(points, m_points, points.Length);
			if (m_closed)
			{
				m_points[count - 1] = points[0];
			}
			m_distances = new float[count];
			for (int i = 1; i < count; i++)
			{
				m_distances[i] = m_distances[i - 1] + Vector3.Distance(m_points[i - 1], m_points[i]);
			}
			m_length = Mathf.Max(m_distances[count - 1], 0.001f);
		}

		public float length => m_length;

		public bool closed => m_closed;

		public int segmentCount => m_points.Length - 1;

		public Vector3[] points => m_points;

		public Projection ProjectPoint(Vector3 point, out Vector3 position, out Vector3 direction)
		{
			int segment = -1;
			Projection projection = ProjectPoint(point, ref segment, out float along, out _, -1);
			SamplePoint(along, out position, out direction);
			return projection;
		}

		public Projection ProjectPoint(Vector3 point, out float distanceAlong, out float distanceAcross)
		{
			int segment = -1;
			return ProjectPoint(point, ref segment, out distanceAlong, out distanceAcross, -1);
		}

		public Projection ProjectPoint(Vector3 point, ref int segmentIndex, out float distanceAlong, out float distanceAcross, int maxSegment)
		{
			int last = maxSegment < 0 ? segmentCount - 1 : Mathf.Min(maxSegment, segmentCount - 1);
			int first = segmentIndex < 0 ? 0 : Mathf.Clamp(segmentIndex, 0, last);
			float best = float.MaxValue;
			int bestSegment = 0;
			float bestT = 0f;
			// search from the hint to the limit, then the rest, so a hint keeps the result near the last one
			for (int pass = 0; pass < 2; pass++)
			{
				int from = pass == 0 ? first : 0;
				int to = pass == 0 ? last : first - 1;
				for (int i = from; i <= to; i++)
				{
					float t = SegmentParameter(point, i);
					Vector3 onLine = Vector3.Lerp(m_points[i], m_points[i + 1], t);
					float distance = (point - onLine).sqrMagnitude;
					if (distance < best - 0.0001f)
					{
						best = distance;
						bestSegment = i;
						bestT = t;
					}
				}
			}
			segmentIndex = bestSegment;
			Vector3 a = m_points[bestSegment];
			Vector3 b = m_points[bestSegment + 1];
			Vector3 tangent = (b - a).normalized;
			Vector3 nearest = Vector3.Lerp(a, b, bestT);
			Vector3 right = Vector3.Cross(Vector3.up, tangent).normalized;
			distanceAcross = Vector3.Dot(point - nearest, right);
			distanceAlong = Mathf.Lerp(m_distances[bestSegment], m_distances[bestSegment + 1], bestT);
			if (m_closed)
			{
				return Projection.Inside;
			}
			float ahead = Vector3.Dot(point - nearest, tangent);
			if (bestSegment == 0 && bestT <= 0f && ahead < -0.001f)
			{
				return Projection.Before;
			}
			if (bestSegment == segmentCount - 1 && bestT >= 1f && ahead > 0.001f)
			{
				return Projection.After;
			}
			return Projection.Inside;
		}

		public void SamplePoint(float distance, out Vector3 point)
		{
			SamplePoint(distance, out point, out _);
		}

		public void SamplePoint(float distance, out Vector3 point, out Vector3 direction)
		{
			int segment = FindSegment(ref distance, 0);
			float t = SegmentT(segment, distance);
			point = Vector3.Lerp(m_points[segment], m_points[segment + 1], t);
			direction = (m_points[segment + 1] - m_points[segment]).normalized;
		}

		public void SamplePoint(float distance, ref SampleCache cache, out Vector3 point, out Vector3 firstDerivative, out Vector3 secondDerivative)
		{
			int segment = FindSegment(ref distance, cache.valid ? cache.segment : 0);
			cache.segment = segment;
			cache.valid = true;
			float t = SegmentT(segment, distance);
			point = Vector3.Lerp(m_points[segment], m_points[segment + 1], t);
			firstDerivative = (m_points[segment + 1] - m_points[segment]).normalized;
			// the turn of the direction from this segment to the next, per metre
			int next = segment + 1 < segmentCount ? segment + 1 : (m_closed ? 0 : segment);
			Vector3 nextDirection = (m_points[next + 1] - m_points[next]).normalized;
			float span = Mathf.Max(0.001f, (m_distances[segment + 1] - m_distances[segment] + m_distances[next + 1] - m_distances[next]) * 0.5f);
			secondDerivative = next == segment ? Vector3.zero : (nextDirection - firstDerivative) / span;
		}

		private float SegmentParameter(Vector3 point, int segment)
		{
			Vector3 a = m_points[segment];
			Vector3 ab = m_points[segment + 1] - a;
			float lengthSq = ab.sqrMagnitude;
			return lengthSq < 0.000001f ? 0f : Mathf.Clamp01(Vector3.Dot(point - a, ab) / lengthSq);
		}

		private float SegmentT(int segment, float distance)
		{
			float span = m_distances[segment + 1] - m_distances[segment];
			return span < 0.000001f ? 0f : Mathf.Clamp01((distance - m_distances[segment]) / span);
		}

		// the segment the distance falls in; a closed line wraps the distance round, an open one clamps it
		private int FindSegment(ref float distance, int hint)
		{
			distance = m_closed ? Mathf.Repeat(distance, m_length) : Mathf.Clamp(distance, 0f, m_length);
			int segment = Mathf.Clamp(hint, 0, segmentCount - 1);
			while (segment > 0 && distance < m_distances[segment])
			{
				segment--;
			}
			while (segment < segmentCount - 1 && distance > m_distances[segment + 1])
			{
				segment++;
			}
			return segment;
		}
	}
}
