/*
 * Holds one row of a room's player list as bindable properties. The constructor fixes the row
 * number. Fill copies a player's result, progress, local flag and disqualification on every call.
 * SetConnectionStatus sets the bad-connection flag on its own.
 */
using Binding;
using UnityEngine;

namespace HUD
{
	public class PlayerInRoomItem : BaseListElementData
	{
		private GameOverlay.PlayerId m_id;

		private StringProperty m_name = new StringProperty();

		private IntProperty m_number = new IntProperty();

		private BoolProperty m_self = new BoolProperty();

		private StringProperty m_result = new StringProperty();

		private IntProperty m_racePropgress = new IntProperty();

		private BoolProperty m_disqualified = new BoolProperty();

		private BoolProperty m_showPlatformIcon = new BoolProperty();

		public BoolProperty m_badConnection = new BoolProperty(false);

		private IntProperty m_platform = new IntProperty();

		public IntProperty playerInputType = new IntProperty();

		public PlayerInRoomItem(int number)
		{
			m_number.value = number;
		}

		public void SetConnectionStatus(bool connection)
		{
			m_badConnection.value = connection;
		}

		public void Fill(GameOverlay.PlayerId id, string nickName, string result, int progress, bool isLocal, bool disqualified)
		{
			// The nickname is copied only when the player id changes, so later fills for the same
			// id keep the first name even if a different one is passed.
			if (m_id != id)
			{
				m_id = id;
				m_name.value = nickName;
			}
			m_result.value = result;
			m_racePropgress.value = progress;
			m_self.value = isLocal;
			m_disqualified.value = disqualified;
		}
	}
}
