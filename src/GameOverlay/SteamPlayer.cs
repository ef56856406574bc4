using Steamworks;
using UnityEngine;

namespace GameOverlay
{
	// The local Steam user. SteamOverlay.Init sets its id; until then steamId is 0 and the overlay is not ready.
	public class SteamPlayer : IPlayer
	{
		private PlayerId m_id = PlayerId.Invalid;
		private string m_nickName;

		public PlayerId id
		{
			get { return m_id; }
			set { m_id = value; }
		}

		public SteamId steamId
		{
			get { return m_id.platform == UserPlatform.Id.Steam ? m_id.uid : 0ul; }
		}

		public Texture2D avatar { get; set; }

		// the persona name of the signed-in user unless one was set
		public string nickName
		{
			get { return string.IsNullOrEmpty(m_nickName) ? SteamClient.Name : m_nickName; }
			set { m_nickName = value; }
		}

		public PlayerState state { get; set; } = PlayerState.Online;
	}
}
