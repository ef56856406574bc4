/*
 * Requests a reconnect when the client stays joined in freeride without finishing time sync for
 * over UNSYNC_TIME_TO_RECONNECT seconds. The count restarts on reconnect, on race load and after
 * each request.
 */
using UnityEngine;
namespace SyncMultiplayer
{
	public class NetGameSyncSupport : BaseNetGameSystem
	{
		public const float UNSYNC_TIME_TO_RECONNECT = 3;

		NetworkGame m_game;
		NetGameSyncTimeSystem m_timeSync;

		float m_unsyncTime = 0;
		public override void Attach(NetGameSystemsManager owner)
		{
			base.Attach(owner);

			m_game = owner.host;
			m_timeSync = owner.Get<NetGameSyncTimeSystem>();
		}

		public override void Update()
		{
			if (m_game.State == ClientState.Joined && !m_timeSync.initialSyncDone && States.current is SyncNetFreerideRaceModeState)
			{
				// Each frame adds at most 0.33 s, so one long hitch cannot trigger a reconnect by
				// itself.
				m_unsyncTime += Mathf.Min(Time.unscaledDeltaTime, 0.33f);

				if (m_unsyncTime > UNSYNC_TIME_TO_RECONNECT)
				{
					ResetUnsyncTime();
					NetworkController.TryReconnect();
				}
			}
		}

		public override void OnReconnect()
		{
			ResetUnsyncTime();
		}

		public override void OnRaceLoaded()
		{
			ResetUnsyncTime();
		}

		void ResetUnsyncTime()
		{
			m_unsyncTime = 0;
		}
	}
}
