using System.Collections.Generic;
using UnityEngine;

// Something the minimap shows (a car, a checkpoint): every enabled icon is on the list the minimap HUD draws,
// checkpoints first; the list is marked dirty when it changes.
public class MinimapIcon : MonoBehaviour
{
	public static readonly List<MinimapIcon> list = new List<MinimapIcon>();
	public static bool dirtyList;

	public Component host;
	public bool isCheckpoint;
	public int typeIndex;
	public Color color = Color.white;
	public float size = 8f;

	private Transform m_cachedTransform;

	public Transform cachedTransform => m_cachedTransform != null ? m_cachedTransform : (m_cachedTransform = transform);

	// checkpoints under the cars, then by kind
	public static void SortList()
	{
		list.RemoveAll(icon => icon == null);
		list.Sort((a, b) => a.isCheckpoint != b.isCheckpoint ? (a.isCheckpoint ? -1 : 1) : a.typeIndex.CompareTo(b.typeIndex));
	}

	private void OnEnable()
	{
		if (!list.Contains(this))
		{
			list.Add(this);
			dirtyList = true;
		}
	}

	private void OnDisable()
	{
		if (list.Remove(this))
		{
			dirtyList = true;
		}
	}
}
