/*
 * Spawns queued players' cars in batches of at most BATCH_LOAD_LIMIT, at most one per Update. Each
 * spawn starts a coroutine that counts the car once its visuals have loaded. When every spawn so
 * far is counted, or a wait times out, the counters reset and the next batch may begin. A player
 * who leaves is dropped from the queue or counted as loaded, so a batch cannot stall.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SyncMultiplayer
{
	public class NetGameSyncSpawnSystem : BaseNetGameSystem
	{
		const int BATCH_LOAD_LIMIT = 7;
		const float LOAD_VISUAL_TIMEOUT = 20;

		Queue<NetworkPlayer> m_networkPlayersLoadQueue = new Queue<NetworkPlayer>();
		HashSet<NetworkPlayer> m_loadingPlayers = new HashSet<NetworkPlayer>();

		int m_spawnCounter = 0;
		int m_visualLoadCounter = 0;

		public override void OnReconnect()
		{
			base.OnReconnect();
			Reset();
		}

		public override void DoPlayerLeave(NetworkPlayer player)
		{
			HandleEarlyPlayerLeave(player);
		}

		public override void Update()
		{
			TrySpawnQueuePlayers();
		}

		public void TryEnqueuePlayer(NetworkPlayer player, Action<NetworkPlayer> onCarAttachedCallback)
		{
			// A player already in the queue is ignored, and its callback is not added twice.
			if(m_networkPlayersLoadQueue.Contains(player))
			{
				return;
			}
				

			player.OnCarAttached += onCarAttachedCallback;
			m_networkPlayersLoadQueue.Enqueue(player);
		}

		void TrySpawnQueuePlayers()
		{
			// The batch is complete when the load count has caught up with the spawn count, e.g. 7
			// of 7.
			if(m_visualLoadCounter != 0 && m_visualLoadCounter >= m_spawnCounter)
			{
				ResetCounters();
			}

			if(m_spawnCounter >= BATCH_LOAD_LIMIT)
			{
				return;
			}

			if(m_networkPlayersLoadQueue.Count == 0)
			{
				return;
			}

			m_spawnCounter++;

			NetworkPlayer toSpawn = m_networkPlayersLoadQueue.Dequeue();
			m_loadingPlayers.Add(toSpawn);

			TimeController.StartNow(TrySubscribeVisualLoad(toSpawn));
			toSpawn.NetworkSpawn();
		}

		IEnumerator TrySubscribeVisualLoad(NetworkPlayer networkPlayer)
		{
			var timestamp = Time.unscaledTime;

			// Waits up to 20 s of unscaled time for the car to exist. Running out resets the
			// counters and opens the next batch.
			while(networkPlayer != null && Time.unscaledTime - timestamp < LOAD_VISUAL_TIMEOUT)
			{
				if(networkPlayer.userCar == null)
				{
					yield return null;
					continue;
				}
				// a car that is handed over already loaded raises no load event
				if(networkPlayer.userCar.IsVisualLoaded)
				{
					if(m_loadingPlayers.Remove(networkPlayer))
						m_visualLoadCounter++;
					yield break;
				}
				Action<RaceCar> onVisualLoadFinished = null;
				onVisualLoadFinished = (car) =>
				{
					networkPlayer.userCar.OnCarVisualLoadFinishEvent -= onVisualLoadFinished;
					if(m_loadingPlayers.Remove(networkPlayer))
						m_visualLoadCounter++;
				};
				networkPlayer.userCar.OnCarVisualLoadFinishEvent += onVisualLoadFinished;
				yield break;
			}

			ResetCounters();
		}
		void ResetCounters()
		{
			m_visualLoadCounter = m_spawnCounter = 0;
			m_loadingPlayers.Clear();
		}

		void HandleEarlyPlayerLeave(NetworkPlayer networkPlayer)
		{
			if(m_networkPlayersLoadQueue.Contains(networkPlayer))
			{
				m_networkPlayersLoadQueue = new Queue<NetworkPlayer>(m_networkPlayersLoadQueue.Where(p => p != networkPlayer));
			}
			else if(m_loadingPlayers.Remove(networkPlayer) && m_spawnCounter > m_visualLoadCounter)
			{
				m_visualLoadCounter++;
			}
		}

		void Reset()
		{
			m_networkPlayersLoadQueue.Clear();
			ResetCounters();
		}
	}
}
