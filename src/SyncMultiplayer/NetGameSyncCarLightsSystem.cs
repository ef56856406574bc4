/*
 * Keeps remote players' view of the local car's headlights in step over the network. Each remote
 * player has a LightsSyncCar entry. Update sends the local headlight state once, as a targeted
 * packet, to every player not yet marked synced. It also broadcasts with a send-back flag when the
 * headlight-sync preference has just turned on while entering the freeride race state. Incoming
 * Headlights packets are applied only while the preference is on, by a coroutine that waits for
 * the sender's car visuals to load. A send-back flag makes the receiver broadcast its own state in
 * reply.
 */
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Entities.Data;

namespace SyncMultiplayer
{
    public class NetGameSyncCarLightsSystem : BaseNetGameSystem
    {
        /// <summary>
        /// Keyed by NetworkID; rebuilt from the game's player list on reconnect and emptied on
        /// disconnect.
        /// </summary>
        private readonly Dictionary<int, LightsSyncCar> m_lightSyncPlayersIds = new Dictionary<int, LightsSyncCar>(16);
        /// <summary>
        /// Scratch list reused by Update each frame to avoid allocating a new list.
        /// </summary>
        private readonly List<int> m_playersIdsToSync = new List<int>(16);
        private const string LIGHTS_ENABLED_KEY = "l";
        private const string SEND_BACK_KEY = "sb";
        private NetworkGame m_game;
        private GamePrefs m_prefs;
        /// <summary>
        /// Set by the state handler and consumed once by the next Update.
        /// </summary>
        private bool m_forceSendLightPacket;
        /// <summary>
        /// Preference value seen at the last qualifying state activation, so only an off-to-on
        /// change forces a send.
        /// </summary>
        private bool m_isSyncedHeadlights;

        public override void Attach(NetGameSystemsManager systemOwner)
        {
            base.Attach(systemOwner);
            m_game = systemOwner.host;
            m_prefs = DI.DependencyInjector.Resolve<GamePrefs>();
            
            m_game.packetHandler.Subscribe(PacketId.Headlights, OnLightsDataReceived);
            
            #pragma warning disable 618
            States.onStateActivate += OnStateActivateHandler;
            #pragma warning restore 618
        }

        private void OnStateActivateHandler(BaseState state)
        {
            
            if (!(state is SyncNetFreerideRaceModeState))
            {
                return;
            }
            bool syncHeadlights = m_prefs.globals.syncHeadlights;
            // Example: stored false, preference true gives a forced send; true and true gives
            // none, so re-entering the state does not resend; a false preference never forces one.
            m_forceSendLightPacket = m_isSyncedHeadlights != syncHeadlights && syncHeadlights;
            m_isSyncedHeadlights = syncHeadlights;
        }
        
        public override void OnReconnect()
        {
            base.OnReconnect();
            m_lightSyncPlayersIds.Clear();

            foreach (NetworkPlayer player in m_game.Players)
            {
                if (player == null)
                {
                    continue;
                }

                // Add, unlike the indexer in DoPlayerEnter, throws if two listed players share a
                // NetworkID.
                m_lightSyncPlayersIds.Add(player.NetworkID, new LightsSyncCar(player));
            }
        }

        public override void OnDisconnect()
        {
            base.OnDisconnect();
            m_lightSyncPlayersIds.Clear();
        }

        public override void DoPlayerEnter(NetworkPlayer player)
        {
            base.DoPlayerEnter(player);
            
            if (player == null)
                return;

            // The indexer replaces any existing entry, so a returning player starts with
            // lightsSynced false and is sent the state again.
            m_lightSyncPlayersIds[player.NetworkID] = new LightsSyncCar(player);
        }

        public override void DoPlayerLeave(NetworkPlayer player)
        {
            if (player == null)
                return;
            
            if (m_lightSyncPlayersIds.ContainsKey(player.NetworkID))
                m_lightSyncPlayersIds.Remove(player.NetworkID);
        }

        public override void Update()
        {
            NetworkPlayer localPlayer = m_game.LocalPlayer;

            if (localPlayer == null || localPlayer.userCar == null)
            {
                return;
            }

            m_playersIdsToSync.Clear();
            
            foreach (KeyValuePair<int, LightsSyncCar> pair in m_lightSyncPlayersIds)
            {
                    // Entries without a car are skipped without being marked, so they are retried
                    // on later frames once the car exists; the local car is never a target.
                    if (pair.Value == null || pair.Value.player == null || pair.Value.player.userCar == null || pair.Value.player.userCar.isLocalPlayer)
                    {
                        continue;
                    }

                    if (!pair.Value.lightsSynced)
                    {
                        m_playersIdsToSync.Add(pair.Value.player.NetworkID);
                        // Marked before the send, so each entry gets this targeted packet at most
                        // once.
                        pair.Value.lightsSynced = true;
                    }
            }

            if (m_playersIdsToSync.Count > 0)
            {
                // Targeted send without the send-back flag, so these recipients do not reply.
                owner.host.Client?.Send(MakePackage(localPlayer.userCar.headlightsEnabled, false), true, m_playersIdsToSync.ToArray());
            }

            if (m_forceSendLightPacket)
            {
                m_forceSendLightPacket = false;
                // Broadcast with the send-back flag so every receiver answers with its own
                // headlight state.
                owner.host.Client?.Send(MakePackage(localPlayer.userCar.headlightsEnabled, true), true);
            }
        }

        public void SendToAll(bool headlightsEnabled)
        {
            owner.host.Client?.Send(MakePackage(headlightsEnabled), true);
        }

        private void OnLightsDataReceived(NetworkPlayer sender, SmartfoxDataPackage data)
        {
            if (!m_prefs.globals.syncHeadlights)
            {
                return;
            }

            // Applied through a coroutine because the sender's car may not be ready when the
            // packet arrives.
            TimeController.StartNow(SetHeadlightEnabledCoroutine(sender, data));
        }

        private IEnumerator SetHeadlightEnabledCoroutine(NetworkPlayer sender, SmartfoxDataPackage data)
        {
            if (sender == null)
            {
                yield break;
            }

            // Polls once per frame until the sender's car exists and has finished loading its
            // visuals.
            while (sender.userCar == null || sender.userCar.IsLoadingVisualInProgress)
            {
                yield return null;
            }
            
            bool headlightsEnabled =  data.Data.GetBool(LIGHTS_ENABLED_KEY);

            sender.userCar.SetHeadlightsEnabled(headlightsEnabled, false, false);

            // Replies go out through SendToAll, which never sets the flag, so a reply cannot
            // trigger another reply.
            if (data.Data.GetBool(SEND_BACK_KEY))
            {
                RaceCar myCar = m_game?.LocalPlayer.userCar;
                if (myCar)
                {
                    SendToAll(myCar.headlightsEnabled);
                }
            }
        }
        
        private static SmartfoxDataPackage MakePackage(bool headlightsEnabled, bool needResend = false)
        {
            SmartfoxDataPackage package = new SmartfoxDataPackage(PacketId.Headlights);
            
            package.Data.PutBool(LIGHTS_ENABLED_KEY, headlightsEnabled);
            // The send-back key is written only when true, so ordinary packets carry just the
            // lights value.
            if (needResend)
            {
                package.Data.PutBool(SEND_BACK_KEY, needResend);
            }

            return package;
        }

        /// <summary>
        /// Per-player record; lightsSynced tells whether the local headlight state has already been
        /// sent to that player.
        /// </summary>
        private class LightsSyncCar
        {
            public readonly NetworkPlayer player;
            public bool lightsSynced;

            public LightsSyncCar(NetworkPlayer networkPlayer)
            {
                player = networkPlayer;
            }
        }
    }
}
