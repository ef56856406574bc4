using System.Collections.Generic;
using SyncMultiplayer;
using UnityEngine;

namespace HUD
{
	// The room's players for the stats and watch screens: one item a player (kept in join order), the player
	// selected in the list, and the players' avatars once loaded. The list is made again when the room's
	// players change.
	public class RaceStatsPlayersContainer
	{
		private readonly List<UIRaceStatsContext.PlayerStatsItem> m_players = new List<UIRaceStatsContext.PlayerStatsItem>();
		private readonly Dictionary<ulong, Texture2D> m_avatars = new Dictionary<ulong, Texture2D>();
		private readonly List<NetworkPlayer> m_listedPlayers = new List<NetworkPlayer>();
		private int m_selectedIndex = -1;

		public List<UIRaceStatsContext.PlayerStatsItem> playersList => m_players;

		private static List<NetworkPlayer> roomPlayers
		{
			get
			{
				NetworkGame game = NetworkController.InstanceGame;
				return game != null ? game.Players : new List<NetworkPlayer>();
			}
		}

		public void FillPlayersList()
		{
			m_players.Clear();
			m_listedPlayers.Clear();
			int number = 1;
			foreach (NetworkPlayer player in roomPlayers)
			{
				if (player == null)
				{
					continue;
				}
				m_players.Add(new UIRaceStatsContext.PlayerStatsItem(this, player, number++));
				m_listedPlayers.Add(player);
			}
			m_selectedIndex = Mathf.Clamp(m_selectedIndex, -1, m_players.Count - 1);
		}

		// the list is made again when the room's players are not those listed; true when it was
		public bool UpdateListIfNeed()
		{
			List<NetworkPlayer> players = roomPlayers;
			int count = 0;
			foreach (NetworkPlayer player in players)
			{
				if (player == null)
				{
					continue;
				}
				if (count >= m_listedPlayers.Count || m_listedPlayers[count] != player)
				{
					FillPlayersList();
					return true;
				}
				count++;
			}
			if (count != m_listedPlayers.Count)
			{
				FillPlayersList();
				return true;
			}
			return false;
		}

		public void RefreshListViewData()
		{
			foreach (UIRaceStatsContext.PlayerStatsItem item in m_players)
			{
				item.Refresh();
			}
		}

		// keeps the list up to date (for the watch screen)
		public void Update()
		{
			if (!UpdateListIfNeed())
			{
				RefreshListViewData();
			}
		}

		// the item of the player whose car the camera watches (0 when none)
		public int GetItemWithSelectedCar()
		{
			RaceCar watched = CameraSwitch.instance != null ? CameraSwitch.instance.GetCar() : null;
			int index = m_players.FindIndex(item => item.player != null && item.player.userCar == watched);
			return Mathf.Max(0, index);
		}

		public void SetSelectedIndex(int index)
		{
			m_selectedIndex = Mathf.Clamp(index, -1, m_players.Count - 1);
		}

		public void SetSelectedIndex(UIRaceStatsContext.PlayerStatsItem item)
		{
			m_selectedIndex = m_players.IndexOf(item);
		}

		public UIRaceStatsContext.PlayerStatsItem GetSelectedItem()
		{
			if (m_players.Count == 0)
			{
				return null;
			}
			return m_players[Mathf.Clamp(m_selectedIndex, 0, m_players.Count - 1)];
		}

		// the next (or previous) player with a car on the road, selected
		public UIRaceStatsContext.PlayerStatsItem GetNextTarget(bool forward = false)
		{
			if (m_players.Count == 0)
			{
				return null;
			}
			int start = Mathf.Clamp(m_selectedIndex, 0, m_players.Count - 1);
			for (int step = 1; step <= m_players.Count; step++)
			{
				int index = (start + (forward ? step : -step) + m_players.Count * 2) % m_players.Count;
				UIRaceStatsContext.PlayerStatsItem item = m_players[index];
				if (item.player != null && item.player.userCar != null && item.player.userCar.gameObject.activeSelf)
				{
					m_selectedIndex = index;
					return item;
				}
			}
			return GetSelectedItem();
		}

		public bool ContainsAvatar(ulong uid)
		{
			return m_avatars.ContainsKey(uid);
		}

		public Texture2D GetCachedAvatar(ulong uid)
		{
			return m_avatars.TryGetValue(uid, out Texture2D texture) ? texture : null;
		}

		public void CacheAvatar(ulong uid, Texture2D texture)
		{
			if (texture != null)
			{
				m_avatars[uid] = texture;
			}
		}

		public void ClearData()
		{
			m_players.Clear();
			m_listedPlayers.Clear();
			m_avatars.Clear();
			m_selectedIndex = -1;
		}
	}
}
