using Steamworks;
using UnityEngine;

namespace GameOverlay
{
	// A Steam friend of the local user, with the presence and avatar the overlay reported.
	public class SteamFriend : IPlayer
	{
		private readonly SteamId m_steamId;

		public SteamFriend(SteamId steamId)
		{
			m_steamId = steamId;
		}

		public SteamId steamId
		{
			get { return m_steamId; }
		}

		public PlayerId id
		{
			get { return new PlayerId(UserPlatform.Id.Steam, m_steamId); }
			set { Debug.LogWarning("SteamFriend > id: set not allowed!"); }
		}

		public Texture2D avatar { get; set; }

		public string nickName { get; set; }

		public PlayerState state { get; set; }
	}
}
