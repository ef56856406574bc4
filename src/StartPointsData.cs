using System.Collections.Generic;
using UnityEngine;

// The spawn points of a track configuration, found under the configuration's root.
public class StartPointsData : MonoBehaviour
{
	public List<StartPosition> GetStartPositions()
	{
		return new List<StartPosition>(GetComponentsInChildren<StartPosition>(true));
	}

	// the spawn point by its number (wrapping round), or null when there is none
	public StartPosition GetStartPosition(int index)
	{
		List<StartPosition> positions = GetStartPositions();
		return positions.Count == 0 ? null : positions[Mathf.Abs(index) % positions.Count];
	}
}
