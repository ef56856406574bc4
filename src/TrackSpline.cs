using UnityEngine;

// Geometry of the track's lines.
public static class TrackSpline
{
	// the radius of the turn from the line's first and second derivatives by distance (a straight: infinity)
	public static float CalcCurvature(Vector3 firstDerivative, Vector3 secondDerivative)
	{
		float speed = firstDerivative.magnitude;
		float turn = Vector3.Cross(firstDerivative, secondDerivative).magnitude;
		if (turn < 0.000001f)
		{
			return float.PositiveInfinity;
		}
		return speed * speed * speed / turn;
	}
}
