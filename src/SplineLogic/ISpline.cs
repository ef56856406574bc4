using UnityEngine;

namespace SplineLogic
{
	// A line along the track (centre line, borders, racing line): distances are measured along it from its
	// start; a point off the line projects onto its nearest point, with the signed distance across it
	// (positive to the right of the line's direction).
	public interface ISpline
	{
		float length { get; }

		bool closed { get; }

		Projection ProjectPoint(Vector3 point, out Vector3 position, out Vector3 direction);

		Projection ProjectPoint(Vector3 point, out float distanceAlong, out float distanceAcross);

		// segmentIndex: the segment found last time (-1: none), searched around first; maxSegment: the last
		// segment to look at (-1: all)
		Projection ProjectPoint(Vector3 point, ref int segmentIndex, out float distanceAlong, out float distanceAcross, int maxSegment);

		void SamplePoint(float distance, out Vector3 point);

		void SamplePoint(float distance, out Vector3 point, out Vector3 direction);

		// the point with the first and second derivatives of the line by distance
		void SamplePoint(float distance, ref SampleCache cache, out Vector3 point, out Vector3 firstDerivative, out Vector3 secondDerivative);
	}
}
