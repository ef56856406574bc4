using UnityEngine;

// Vector helpers for the camera code that runs every frame: cached constants and normalising in place.
public static class MathExt
{
	public static readonly Vector3 vZero = Vector3.zero;
	public static readonly Vector3 vUp = Vector3.up;

	private const float MIN_SQR_LENGTH = 1e-12f;

	public static float Clamp(float value, float min, float max)
	{
		if (value < min)
			return min;
		return value > max ? max : value;
	}

	// normalises in place (a zero vector stays zero)
	public static void FastNormalize(ref Vector3 v)
	{
		float sqr = v.x * v.x + v.y * v.y + v.z * v.z;
		if (sqr < MIN_SQR_LENGTH)
			return;
		float inv = 1f / Mathf.Sqrt(sqr);
		v.x *= inv;
		v.y *= inv;
		v.z *= inv;
	}

	// normalises in place; a vector too short to have a direction becomes forward
	public static void FastNormalizeSafe(ref Vector3 v)
	{
		float sqr = v.x * v.x + v.y * v.y + v.z * v.z;
		if (sqr < MIN_SQR_LENGTH)
		{
			v = Vector3.forward;
			return;
		}
		FastNormalize(ref v);
	}
}
