using System.Collections.Generic;
using UnityEngine;

// The exhaust pipes of a car model: the points where the exhaust pops and smokes come out.
public class CarPopExhaust : MonoBehaviour
{
	private readonly List<Transform> m_points = new List<Transform>();

	// adds a pipe found in the model before the exhaust starts working
	public void PreAddExhaustPoint(Transform point)
	{
		if (point != null && !m_points.Contains(point))
		{
			m_points.Add(point);
		}
	}
}
