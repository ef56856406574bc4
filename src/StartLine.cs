using SplineLogic;
using UnityEngine;

// The start gate of a track configuration, at a distance along the centre line; cars line up behind it.
public class StartLine : MonoBehaviour
{
	public ISpline spline;
	public float distance;
}
