/*
 * Holds received packets with their senders in arrival order until Handle replays them to a
 * callback; a lost player's packets are discarded, and losing the game discards all of them.
 */
using System;
using System.Collections.Generic;

namespace SyncMultiplayer
{
    public class DelayedPacketManager
    {
        public class DelayedData
        {
            public NetworkPlayer sender;

            public SmartfoxDataPackage data;
        }

        private List<DelayedData> m_delayedPackets = new List<DelayedData>();

        public int count => m_delayedPackets.Count;

        public void RegisterPacket(NetworkPlayer sender, SmartfoxDataPackage data)
        {
            m_delayedPackets.Add(new DelayedData
            {
                sender = sender,
                data = data
            });
        }

        public void PlayerLost(NetworkPlayer player)
        {
            m_delayedPackets.RemoveAll(itr => itr.sender == player);
        }

        public void GameLost()
        {
            m_delayedPackets.Clear();
        }

        /// <summary>
        /// If the handler throws at index i, entries 0 to i are removed, so the failing packet is
        /// dropped and the rest wait for the next call; with five packets and a throw on the third,
        /// two remain.
        /// </summary>
        public void Handle(Action<NetworkPlayer, SmartfoxDataPackage> handler)
        {
            var i = 0;
            try
            {
                for (; i < m_delayedPackets.Count; i++)
                {
                    var data = m_delayedPackets[i];
                    handler(data.sender, data.data);
                }
                m_delayedPackets.Clear();
            }
            catch
            {
                m_delayedPackets.RemoveRange(0, i + 1);
            }
        }
    }
}
