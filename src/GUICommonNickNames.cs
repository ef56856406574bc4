/*
 * Keeps one floating nickname widget per race car, keyed by the car's transform and created as a
 * child of the single live manager. The static spawn, rename, visibility and dispose calls use
 * shared static collections, and a car that is already present is not spawned twice. Each
 * LateUpdate sorts the widgets farthest first and reorders their siblings so nearer names draw on
 * top. It then registers CustomUpdate with UICustomUpdater, which calls CustomUpdate on every
 * widget.
 */
using System.Collections.Generic;
using UnityEngine;
using SyncMultiplayer;

public class GUICommonNickNames : MonoBehaviour
{
	[SerializeField] UICarPlayerName m_nickNamePrefab;
	public float fadeStart = 200;
	public float fadeDist = 100;
	public float heightDist = 50;
	public float heightBiass = .2f;

	private static Dictionary<Transform, UICarPlayerName> m_map = new Dictionary<Transform, UICarPlayerName>();
	private static List<UICarPlayerName> m_list = new List<UICarPlayerName>();

	private static GUICommonNickNames m_instance;

	private System.Action m_customUpdateAction;

	private void Awake()
	{
		m_instance = this;
		// The delegate is cached so that LateUpdate registers the same object each frame instead
		// of allocating a new one.
		m_customUpdateAction = CustomUpdate;
	}

	private void OnDestroy()
	{
		m_instance = null;
	}

	private void LateUpdate()
	{
		// dist is the squared distance to the camera. Comparing x2 to x1 sorts in descending
		// order, so the farthest name gets sibling index 0 and renders beneath the others.
		m_list.Sort((UICarPlayerName x1, UICarPlayerName x2) => x2.dist.CompareTo(x1.dist));

		for (int i = 0; i < m_list.Count; i++)
			m_list[i].transform.SetSiblingIndex(i);

		UICustomUpdater.RegisterAction(m_customUpdateAction);
	}

	private void CustomUpdate()
	{
		for (int i = 0; i < m_list.Count; i++)
			m_list[i].CustomUpdate();
	}

	public static void UpdateNickName(RaceCar parent, string name)
	{
		if (parent == null || m_instance == null)
			return;

		UICarPlayerName nick;
		if (m_map.TryGetValue(parent.transform, out nick))
		{
			nick.UpdateNickName(name);
		}
	}

	public static void SpawnNickName(RaceCar parent, string name)
	{
		if (parent == null || m_instance == null)
			return;

		if (m_map.ContainsKey(parent.transform))
			return;
		
		if (m_instance.m_nickNamePrefab)
		{
			var nick = Instantiate(m_instance.m_nickNamePrefab, m_instance.transform);
			m_map.Add(parent.transform, nick);
			m_list.Add(nick);
			nick.Set(m_instance, parent, name);
		}
		else
			Debug.LogError("GUICommonNickNames.SpawnNickName() - m_nickNamePrefab == null");
	}

	public static void SetVisibleNick(RaceCar parent, bool show)
	{
		UICarPlayerName nick;
		if (m_map.TryGetValue(parent.transform, out nick))
		{
			nick.SetVisible(show);
		}
	}

	public static void DisposeNick(RaceCar parent)
	{
		UICarPlayerName nick;
		if (m_map.TryGetValue(parent.transform, out nick))
		{
			m_list.Remove(nick);
			m_map.Remove(parent.transform);
			// Unity's null check skips Destroy if the widget object is already gone, but both
			// collection entries are still removed.
			if (nick)
			{
				Destroy(nick.gameObject);
			}
		}
	}


}
