/*
 * Tracks the subrooms (small races held inside one multiplayer session) that this client knows of,
 * and which one the local player is in. Room data lives in m_roomInfos and a SubroomController per
 * room lives in m_roomCtrls; both are keyed by room id and filled or emptied together by AddRoom
 * and RemoveRoom. Incoming Subroom packets are held back until time sync is done.
 * DispatchSubroomPacket then routes each one by the operation byte under key "1" to a RECV_
 * method, and the matching SEND_ methods build those packets. Update runs each frame: it detects a
 * change of the local room, sends pending notifications one player at a time and ticks every
 * controller. Local listeners learn of room changes through onSubroomOperation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP.Extensions;
using CarSystems;
using DG.Tweening;
using FMODUnity;
using GameOverlay;
using GameOverlay.Notifications;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Util;
using TrackLayout.Behaviours;
using Tracks;
using UnityEngine;

namespace SyncMultiplayer {
    /// <summary>
    /// Hooked into a NetGameSystemsManager through Attach, which must run before Update or any
    /// packet handler, since those use the sibling systems it resolves.
    /// </summary>
    public class NetGameSubroomsSystem : BaseNetGameSystem {
        /// <summary>
        /// Seconds JoinRoom waits after a join request before it allows another. The wait ends
        /// early because m_lastActiveRequest is set back to 0 on a negative reply, on the local
        /// player's own Join, on OnGameConnect and when the local room is destroyed.
        /// </summary>
        public const float REQUEST_DELAY = 10f;

        #region NetGameSystemsManager Implementation

        /// <summary>
        /// NetworkIDs of players who still need the local room id. Update sends to at most one of
        /// them per frame, and a broadcast from SEND_ChangeRoomID empties the whole set.
        /// </summary>
        private HashSet<int> m_notInformedPlayers_ChangeRoomID = new HashSet<int>();
        /// <summary>
        /// NetworkIDs that should get a Spawn packet for the local room. SpawnRoom, InformPlayers
        /// and DoPlayerEnter fill it, and each call of UpdateNotInformedPlayers_RoomSpawn sends to
        /// at most one of them.
        /// </summary>
        private HashSet<int> m_notInformedPlayers_RoomSpawn = new HashSet<int>();
        /// <summary>
        /// NetworkIDs that should get the local player's last race result. Update sends to one per
        /// frame until m_lastResultClearTime passes.
        /// </summary>
        private HashSet<int> m_notInformedPlayers_RaceResult = new HashSet<int>();
        /// <summary>
        /// Room id to room info. Dictionary.Add throws on a duplicate id, so RECV_SubroomSpawn
        /// removes a known room before it adds the new copy.
        /// </summary>
        private Dictionary<string, SubroomInfo> m_roomInfos = new Dictionary<string, SubroomInfo>();
        /// <summary>
        /// Room id to point name, filled by the "ku" server command and emptied by "kr"; ShowMap
        /// looks names up here by the player's collide group.
        /// </summary>
        private Dictionary<string, string> m_roomPointsInfos = new Dictionary<string, string>();
        /// <summary>
        /// A clone of the local result, kept so it can be resent to late or pending receivers; the
        /// clone stops later edits to the caller's object from changing what gets sent.
        /// </summary>
        private SubroomInfoRaceResult m_myLastResult = new SubroomInfoRaceResult();
        private NetworkGame m_game;
        private NetGameSyncTimeSystem m_timeSync;
        private NetGameSyncPosSystem m_posSync;
        private NetGameSyncPointsSystem m_points;
        private DataSyncManager m_dataSync;
        private DelayedPacketManager m_delayedPackets = new DelayedPacketManager();
        /// <summary>
        /// Unscaled time of the last join request; JoinRoom compares it with REQUEST_DELAY.
        /// </summary>
        private float m_lastActiveRequest;
        /// <summary>
        /// Id whose point name is still awaited. HandlePointUpdate shows the map when that id
        /// arrives and the local player has no room.
        /// </summary>
        private string m_lastRequestedID = string.Empty;
        private SubroomInfo m_myLastResultRoom;
        /// <summary>
        /// Unscaled time after which the pending race-result queue is dropped; LocalFinished sets
        /// it to launch time plus race time plus 5 s.
        /// </summary>
        private float m_lastResultClearTime;
        private NetGameCollisionManager m_collisions;

        /// <summary>
        /// Resolves the sibling systems from the owner and registers for the Subroom packet id and
        /// the "ku"/"kr" server commands.
        /// </summary>
        public override void Attach(NetGameSystemsManager owner) {
            base.Attach(owner);
            m_game = owner.host;

            m_timeSync = owner.Get<NetGameSyncTimeSystem>();
            m_points = owner.Get<NetGameSyncPointsSystem>();
            m_collisions = owner.Get<NetGameCollisionManager>();

            m_posSync = owner.Get<NetGameSyncPosSystem>();
            m_dataSync = owner.Get<DataSyncManager>();

            m_game.packetHandler.Subscribe(PacketId.Subroom, RECV_SubroomPacket);

            m_game.SubscribeOnServerCommand("ku", HandlePointUpdate);
            m_game.SubscribeOnServerCommand("kr", HandlePointRemove);
        }

        /// <summary>
        /// Last room Update saw, compared by reference. OnDisconnect and RestartSingleRace set it
        /// to null so that the next Update treats the room as changed and broadcasts again.
        /// </summary>
        private SubroomInfo m_prevRoom;
        /// <summary>
        /// Runs in this order: one pending ChangeRoomID, then room change handling, then controller
        /// ticks, then one pending race result, then any delayed packets once time sync is done.
        /// </summary>
        public override void Update() {
            UpdateNotInformedPlayers_ChangeRoomID();

            // When the local room changes, including to or from null, the new id (or an empty id)
            // goes to everyone, the sender included. Players outside the room are switched on only
            // when there is no room; ForceActivateCarIfNeed returns false, so in a room they are
            // switched off.
            if(myRoom != m_prevRoom) {
                m_prevRoom = myRoom;
                SEND_ChangeRoomID(null, myRoom != null ? myRoom.id : string.Empty);
                ActivatePlayersExceptSelf(myRoom == null || ForceActivateCarIfNeed());
            }
            UpdateRoomCtrls();
            UpdateNotInformedPlayers_RaceResult();

            // RECV_SubroomPacket buffers packets until initial sync; this drains that buffer on a
            // frame with no new packet.
            if(m_timeSync.initialSyncDone) {
                if(m_delayedPackets.count > 0) {
                    m_delayedPackets.Handle(DispatchSubroomPacket);
                }
            }
        }
        
        /// <summary>
        /// Returns false as written, so MustHidePlayer never leaves early through it and Update
        /// turns other players on only when the local player has no room.
        /// </summary>
        private bool ForceActivateCarIfNeed() {
            return false;
        }

        /// <summary>
        /// Compares rooms by reference. A null player makes the ?. expression null, which cannot
        /// equal a non-null myRoom, so the result is false.
        /// </summary>
        public bool IsPlayerInMyRoom(NetworkPlayer player) {
            return myRoom != null && player?.attachedRoom == myRoom;
        }

        /// <summary>
        /// A player counts as finished once the room holds any result for them, and DoPlayerLeave
        /// adds a PlayerOut disqualification as a result.
        /// </summary>
        public bool IsFinishedPlayerInMyRoom(NetworkPlayer player) {
            return IsPlayerInMyRoom(player) && myRoom.ContainsResult(player);
        }

        /// <summary>
        /// With no local room nobody is hidden; with a room, players outside it are hidden. For
        /// players inside it, the last rule compares the room's tandem leader with the local
        /// player, not with the argument. So when it holds (XDS mode, no XDSCollide flag, local
        /// player leading, not WaitingSecondRace) every player in the room is hidden.
        /// </summary>
        public bool MustHidePlayer(NetworkPlayer player) {
            if(ForceActivateCarIfNeed()) {
                return false;
            }
            if(myRoom == null) {
                return false;
            }
            if(!IsPlayerInMyRoom(player)) {
                return true;
            }
            //Hide tandem leader in XDS mode if not subroom collide
            return !myRoom.subroomFlags.HasFlag(SubroomFlags.XDSCollide)
                 && myRoom.subroomMode.IsXDS()
                 && myRoom.tandemLeadId == m_game.LocalPlayer.PlayerId
                 && myRoom.state != SubroomState.WaitingSecondRace;
        }

        /// <summary>
        /// Fires the Spawn operation again, through the local event only, for each room still at or
        /// before Unready; no packet is sent.
        /// </summary>
        public void ResendAllSpawnRoomOperations() {
            foreach(var info in roomInfos) {
                if(info.state <= SubroomState.Unready) {
                    InvokeSubroomOperation(info, SubroomOperation.Spawn);
                }
            }
        }

        /// <summary>
        /// Runs in this order: leave the XDS UI, forget point names and buffered packets, forget
        /// m_prevRoom, and detach the local player. The local room is then forced to Finished so
        /// that InternalDestroyRoom's state guard passes even mid-race, and finally every room is
        /// dropped.
        /// </summary>
        public override void OnDisconnect() {
            if(States.mainCurrent as SyncNetFreerideRaceModeState) {
                UIXDSInfoContext.instance.DiscardRace(true);
            }
            if(m_roomPointsInfos.Count > 0) {
                m_roomPointsInfos.Clear();
            }
            m_lastRequestedID = "";
            m_delayedPackets.GameLost();

            m_prevRoom = null;

            var lp = m_game.LocalPlayer;
            RemovePlayerFromRooms(lp);
            if(myRoom != null) {
                myRoom.state = SubroomState.Finished;
                InternalDestroyRoom(myRoom);
            }

            ClearRooms();
        }

        /// <summary>
        /// After ClearRooms only the local room can survive. It is put back with its existing
        /// controller when it is in Race state and not in a tandem; in any other state it is
        /// destroyed locally and released.
        /// </summary>
        public override void OnReconnect() {
            ClearRooms();
            m_notInformedPlayers_RoomSpawn.Clear();

            // Stays true unless a kept race is still counting down, so the car is unlocked only
            // when no countdown is pending.
            var lockRaceCar = true;
            if(myRoom != null) {
                var destroyRoom = myRoom.state != SubroomState.Race;
                
                if(!destroyRoom) {
                    if(myRoom.tandemState == TandemState.None) {
                        // Example: launchTime 50 and now 48 means the race has not launched yet,
                        // so the car stays locked for the countdown.
                        if(Time.unscaledTime < myRoom.launchTime) {
                            lockRaceCar = false;
                        }
                        m_roomInfos.Add(myRoom.id, myRoom);
                        m_roomCtrls.Add(myRoom.id, m_myRoomCtrl);
                    }
                    else {
                        destroyRoom = true;
                    }
                }
                if(destroyRoom) {
                    // No RemoveRoom is needed because ClearRooms already emptied the dictionaries;
                    // listeners still get the Destroy operation.
                    InvokeSubroomOperation(myRoom, SubroomOperation.Destroy);
                    ReleaseMyRoom();
                }
            }

            if(States.mainCurrent is SyncNetFreerideRaceModeState state) {
                state.SetupTimeLimit(0);
            }

            var lplayer = m_game.LocalPlayer;

            // Resets the map unless the session room has the championship flag; with no session
            // room the reset is unconditional.
            if(m_game?.CurrentRoom == null || !m_game.CurrentRoomOptions.RoomSettings.HasFlag(RoomData.RoomSettingFlags.CHAMPIONSHIP_MODE))
                lplayer.FlushMapToDefault();

            // Traction control is turned off, and the car unlocked unless the kept race is still
            // before launch.
            if(lplayer.userCar) {
                lplayer.userCar.useTC = false;
                if(lplayer.userCar.lockState && lockRaceCar) {
                    lplayer.userCar.lockState = false;
                }
            }
        }

        /// <summary>
        /// Starts from a clean state. ReleaseMyRoom runs before ClearRooms so the local controller
        /// still gets its Release call before the dictionaries are emptied.
        /// </summary>
        public override void OnGameConnect() {
            m_roomPointsInfos.Clear();
            m_lastRequestedID = "";
            ReleaseMyRoom();
            ClearRooms();
            m_notInformedPlayers_RaceResult.Clear();
            m_lastActiveRequest = 0;

            var car = m_game.LocalPlayer.userCar;
            if(car) {
                car.useTC = false;
                car.lockState = false;
            }
        }

        /// <summary>
        /// The map is keyed by the player's collide group, which RECV_ChangeRoomID sets from the
        /// room id. If no point name is known yet, an empty map is shown and, for a player with no
        /// attached room, the group is remembered so HandlePointUpdate can show the map when the
        /// name arrives.
        /// </summary>
        public void ShowMap(NetworkPlayer player) {
            if(m_roomPointsInfos.TryGetValue(player.collideGroup, out var pointName)) {
                player.ShowMap(pointName);
            }
            else {
                player.ShowMap("");
                m_lastRequestedID = player.attachedRoom == null ? player.collideGroup : "";
            }
        }

        /// <summary>
        /// Recreates a single-player room with the same settings. Calls less than 1 s apart are
        /// ignored, and the timestamp is updated before the other checks. Example: calls at t=10.0
        /// and t=10.6 mean the second returns at once, even if the first did nothing because there
        /// was no room.
        /// </summary>
        public void RestartSingleRace() {
            if(Time.unscaledTime < m_lastDiscardSingleRaceCallTime + 1) {
                return;
            }
            m_lastDiscardSingleRaceCallTime = Time.unscaledTime;
            if(myRoom == null) {
                return;
            }
            if(myRoom.settingsPlayersCount != 1) {
                return;
            }
            if(UIXDSInfoContext.instance) {
                UIXDSInfoContext.instance.DiscardRace(true);
            }

            // Settings are read before InternalDestroyRoom clears myRoom, because SpawnRoom needs
            // them afterwards.
            var settings = myRoom.settings;

            m_lastRequestedID = "";
            // With m_prevRoom null, the next Update sees the new room as a change and broadcasts
            // its id.
            m_prevRoom = null;

            var lp = m_game.LocalPlayer;
            RemovePlayerFromRooms(lp);
            // Finished lets InternalDestroyRoom's state guard pass even if the race is running.
            myRoom.state = SubroomState.Finished;
            InternalDestroyRoom(myRoom);

            SpawnRoom(settings);
        }

        public void ForceRaceEnd() {
            m_myRoomCtrl?.ForceRaceEnd();
        }

        /// <summary>
        /// Example: launchTime 100 and raceTime 60 give a clear time of 165, so result sends stop
        /// after that. The result is cloned for later resends. Listeners and other clients are
        /// told, and every remote player is queued to receive the result one per frame.
        /// </summary>
        public void LocalFinished(SubroomInfo room, SubroomInfoRaceResult result) {
            m_points.UpdatePoints();

            m_lastResultClearTime = room.launchTime + room.raceTime + 5;
            m_myLastResultRoom = room;
            m_myLastResult = result.Clone();
            InvokeSubroomOperation(room, SubroomOperation.LocalFinished);
            SEND_OtherFinished(m_game.LocalPlayer, room.id);

            m_notInformedPlayers_RaceResult.Clear();
            foreach(var player in m_game.Players) {
                if(!player.IsLocal) {
                    m_notInformedPlayers_RaceResult.Add(player.NetworkID);
                    GameLog.Print(AlertLevel.Notify, "Multiplayer", "RaceEnd> player " + player.FilteredNickName + " in send list");
                }
            }

            // In championship mode the track placement is reset and the map is left as it is;
            // otherwise the map returns to default.
            if(m_game?.CurrentRoom != null && m_game.CurrentRoomOptions != null) {
                if(m_game.CurrentRoomOptions.RoomSettings.HasFlag(RoomData.RoomSettingFlags.CHAMPIONSHIP_MODE)) {
                    TrackLayoutController.instance.ResetPlacementOnAdditionalScene(true);
                    return;
                }
            }
            m_game.LocalPlayer.FlushMapToDefault();
        }

        /// <summary>
        /// Ids of controllers removed while UpdateRoomCtrls is enumerating m_roomCtrls. Removing
        /// them at once would change the dictionary during enumeration and throw
        /// InvalidOperationException.
        /// </summary>
        private List<string> m_destroyRoomCtrls = new List<string>();
        private bool m_isUpdateRoomCtrls;

        /// <summary>
        /// While the flag is set, RemoveRoom only queues ids, so a controller's Update can destroy
        /// rooms safely; the queued ids are removed after the loop.
        /// </summary>
        private void UpdateRoomCtrls() {
            m_isUpdateRoomCtrls = true;
            foreach(var item in m_roomCtrls.Values) {
                item.Update();
            }
            m_isUpdateRoomCtrls = false;
            if(m_destroyRoomCtrls.Count > 0) {
                foreach(var id in m_destroyRoomCtrls) {
                    m_roomCtrls.Remove(id);
                }
                m_destroyRoomCtrls.Clear();
            }
        }

        /// <summary>
        /// The controller records the disqualification. Only BadConnection also tears down the
        /// local membership.
        /// </summary>
        public void DisqualifyYourself(DisqualifyReason reason) {
            m_myRoomCtrl?.DisqualifyYourself(reason);
            if(reason == DisqualifyReason.BadConnection) {
                DestroyRoomByDisqualify();
            }
        }

        /// <summary>
        /// Detaches the local player from the room without sending a packet and without calling
        /// RemoveRoom. The room info and controller stay in the dictionaries, with iPlayInThisRoom
        /// false, so a later RemoveRoom calls Release(false).
        /// </summary>
        private void DestroyRoomByDisqualify() {
            if(myRoom == null) {
                return;
            }
            var info = myRoom;
            InvokeSubroomOperation(info, SubroomOperation.Destroy);
            m_game.LocalPlayer.attachedRoom = null;
            m_myRoom = null;
            m_myRoomCtrl.iPlayInThisRoom = false;
            m_myRoomCtrl = null;
        }

        // Ensure to that someone received ChangeRoomID packet from me
        private void UpdateNotInformedPlayers_ChangeRoomID() {
            if(m_notInformedPlayers_ChangeRoomID.Count > 0) {
                NetworkPlayer player = null;
                foreach(var networkId in m_notInformedPlayers_ChangeRoomID) {
                    player = m_game.FindPlayerByNetworkId(networkId);
                    if(player != null) {
                        break;
                    }
                }
                if(player == null) {
                    return;
                }
                m_notInformedPlayers_ChangeRoomID.Remove(player.NetworkID);
                SEND_ChangeRoomID(player, myRoom == null ? "" : myRoom.id);
            }
        }

        // Ensure that someone from the route received RaceResult
        private void UpdateNotInformedPlayers_RaceResult() {
            if(m_notInformedPlayers_RaceResult.Count > 0) {
                NetworkPlayer player = null;
                foreach(var networkId in m_notInformedPlayers_RaceResult) {
                    player = m_game.FindPlayerByNetworkId(networkId);
                    if(player != null) {
                        break;
                    }
                }
                if(player == null) {
                    return;
                }
                m_notInformedPlayers_RaceResult.Remove(player.NetworkID);
                SEND_SubroomResult(player);
                if(Time.unscaledTime > m_lastResultClearTime) {
                    m_notInformedPlayers_RaceResult.Clear();
                }
            }
        }

        // In case of server OverheadQueue roomSpawn packet could arrive after playerJoin packet.
        // Instead of resending packet we push notification about new joined player to roomSpawn receivers.
        public void UpdateNotInformedPlayers_RoomSpawn() {
            if(m_notInformedPlayers_RoomSpawn.Count > 0) {
                int networkId = 0;
                foreach(var id in m_notInformedPlayers_RoomSpawn) {
                    networkId = id;
                    break;
                }
                var player = m_game.FindPlayerByNetworkId(networkId);
                if(player != null) {
                    m_notInformedPlayers_RoomSpawn.Remove(networkId);
                    SEND_SubroomSpawn(myRoom, player.NetworkID);
                }
            }
        }

        /// <summary>
        /// ShowTrack mode only shows the map and creates no room. For other modes the room is added
        /// with a controller and bound as the local room. Its Spawn packet reaches others through
        /// the RoomSpawn queue, filled here only when more than one player is expected.
        /// </summary>
        public void SpawnRoom(SubroomSettings settings) {
            var localPlayer = m_game.LocalPlayer;
            if(myRoom != null) {
                GameLog.Print(AlertLevel.Warning, "Multiplayer", "SpawnRoom> already have attached room!");
                return;
            }

            if(settings.subroomMode == SubroomMode.ShowTrack) {
                m_game.LocalPlayer.ShowMap(settings.pointName);
                return;
            }
                
            AnalyticsService.MultiplayerRoomSpawned(settings.subroomMode.ToString(), settings.pointName);

            var info = new SubroomInfo(settings);
            // Stamps the local mode version that CheckRoomVersion on receivers compares against.
            info.version = GetLocalRoomModeVersion(settings.subroomMode);
            // include self
            AddRoom(info);
            InitMyRoom(info);
            
            //Inform other players inside room about myself after few seconds. The packet could arrive faster than PlayerJoin packet
            if(settings.playersCount > 1) {
                InformPlayers();
            }
            // include self
            InvokeSubroomOperation(info, SubroomOperation.Spawn);
            CameraSwitch.instance.SetCar(PlayerCarControl.instance.car, false);
        }

        private void InformPlayers() {
            foreach(var player in m_game.Players) {
                if(!player.IsLocal) {
                    m_notInformedPlayers_RoomSpawn.Add(player.NetworkID);
                }
            }
        }

        /// <summary>
        /// Only a request is sent here; the local player joins when the creator's Join packet comes
        /// back. Example: after a request at t=20, calls before t=30 are refused unless a negative
        /// reply or a Join resets the timer.
        /// </summary>
        public void JoinRoom(SubroomInfo info) {
            if(Time.unscaledTime < m_lastActiveRequest + NetGameSubroomsSystem.REQUEST_DELAY) {
                GameLog.Print(AlertLevel.Warning, "Multiplayer", "JoinRoom> wait!");
                return;
            }
            if(myRoom != null) {
                GameLog.Print(AlertLevel.Warning, "Multiplayer", "JoinRoom> already have room!");
                return;
            }
            if(info.state >= SubroomState.Active) {
                GameLog.Print(AlertLevel.Warning, "Multiplayer", "JoinRoom> room started!");
                return;
            }

            SEND_RequestPlayerJoin(info);
        }

        /// <summary>
        /// Does nothing unless info is the local room. Others are told first, then the player is
        /// removed locally, which destroys the room if it becomes empty.
        /// </summary>
        public void SelfPlayerLeaveRoom(SubroomInfo info) {
            if(myRoom != info) {
                return;
            }
            SEND_PlayerLeave(m_game.LocalPlayer, info.id);
            RemovePlayerFromRooms(m_game.LocalPlayer);
            ReleaseMyRoom();
        }

        public void QuitMyRoom() {
            m_myRoomCtrl?.DisqualifyYourself(DisqualifyReason.PlayerOut);
            DestroyRoomByDisqualify();
            SoundController.PlayMusic(JukeBox.MusicSignal.MPIdle);
        }

        /// <summary>
        /// The packet goes out before the local guard in InternalDestroyRoom is checked, so
        /// receivers apply the same state guard on their side.
        /// </summary>
        public void DestroyRoom(SubroomInfo info) {
            SEND_RoomDestroy(info.id);
            InternalDestroyRoom(info);
        }

        /// <summary>
        /// Changes only players with a car who are not in the local room; the local player and room
        /// mates keep their state.
        /// </summary>
        private void ActivatePlayersExceptSelf(bool active) {
            var self = m_game.LocalPlayer;
            foreach(var item in m_game.Players) {
                if(item == self) {
                    continue;
                }
                if(item.userCar == null) {
                    continue;
                }
                if(IsPlayerInMyRoom(item)) {
                    continue;
                }
                m_posSync.SetPlayerActive(item, active);
            }
        }

        /// <summary>
        /// Refuses rooms at Race or later unless they are Finished or WaitingSecondRace, which
        /// relies on the order of the SubroomState values. For the local room it also resets music,
        /// the join timer and the car before releasing. Destroy fires after RemoveRoom, so
        /// listeners find the room already gone.
        /// </summary>
        public void InternalDestroyRoom(SubroomInfo info) {
            if(info == null) {
                return;
            }
            // Tandem race is not remove room yourself on finished
            if(info.state >= SubroomState.Race
                && info.state != SubroomState.Finished
                && info.state != SubroomState.WaitingSecondRace) {
                return;
            }

            if(info == myRoom) {
                if(States.mainCurrent is SyncNetFreerideRaceModeState) {
                    m_points.UpdatePoints();
                    // fix to discard xds race end dialog after results
                    UIXDSInfoContext.instance.DiscardRace(true);
                }
                SoundController.PlayMusic(JukeBox.MusicSignal.MPIdle);
                m_lastActiveRequest = 0;
                var car = m_game.LocalPlayer.userCar;
                if(car) {
                    car.lockState = false;
                    car.useTC = false;
                }
                ReleaseMyRoom();
            }
            RemoveRoom(info);
            InvokeSubroomOperation(info, SubroomOperation.Destroy);
        }

        /// <summary>
        /// A newcomer is queued for the local room's spawn data and room id, and for the last
        /// result when the local room is at Finished or later.
        /// </summary>
        public override void DoPlayerEnter(NetworkPlayer player) {
            m_notInformedPlayers_RoomSpawn.Add(player.NetworkID);
            m_notInformedPlayers_ChangeRoomID.Add(player.NetworkID);
            if(myRoom != null && myRoom.state >= SubroomState.Finished) {
                m_notInformedPlayers_RaceResult.Add(player.NetworkID);
            }
        }

        /// <summary>
        /// Drops that player's buffered packets. If they leave a room without a result, a 0 result
        /// with PlayerOut is recorded, through the controller when one exists. They then leave the
        /// queues and rooms, and the camera goes back to the local car if it was following them.
        /// </summary>
        public override void DoPlayerLeave(NetworkPlayer player) {
            m_delayedPackets.PlayerLost(player);
            var room = player.attachedRoom;
            if(room != null) {
                if(!room.ContainsResult(player)) {
                    var result = new SubroomInfoRaceResult(0, DisqualifyReason.PlayerOut);
                    if(!TryGetRoomCtrl(room.id, out var roomCtrl)) {
                        room.AddResult(player, result);
                    }
                    else {
                        roomCtrl.ReceiveResult(player, result);
                    }
                }
            }
            m_notInformedPlayers_RoomSpawn.Remove(player.NetworkID);
            m_notInformedPlayers_RaceResult.Remove(player.NetworkID);
            RemovePlayerFromRooms(player);

            if(CameraSwitch.instance) {
                if(CameraSwitch.instance.GetCar() == player.userCar) {
                    CameraSwitch.instance.SetCar(PlayerCarControl.instance.car, false);
                }
            }
        }

        #endregion

        #region Collision handle

        /// <summary>
        /// Removing the player from other rooms first keeps them in at most one room. When it is
        /// the local player, the Join operation fires and the room becomes the local room.
        /// </summary>
        private void MovePlayerToRoom(NetworkPlayer player, SubroomInfo room) {
            if(room != null) {
                RemovePlayerFromRooms(player);
                room.AddPlayer(player);
                if(m_game.LocalPlayer.NetworkID == player.NetworkID) {
                    InvokeSubroomOperation(room, SubroomOperation.Join);
                    InitMyRoom(room);
                }
            }
        }

        /// <summary>
        /// Only the first room that contains the player is handled. The player is taken out of the
        /// list only while the room is at or before Ready, so started rooms keep their roster. A
        /// leaving creator hands the role to the next player, written straight into info.creatorId,
        /// and an empty room is destroyed.
        /// </summary>
        private void RemovePlayerFromRooms(NetworkPlayer player) {
            player.attachedRoom = null;
            foreach(var info in roomInfos) {
                if(info.ContainsPlayer(player)) {
                    if(info.state <= SubroomState.Ready) {
                        info.RemovePlayer(player);
                    }
                    if(info.creatorId == player.PlayerId) {
                        if(info.GetNextCreatorPlayer(out info.creatorId, player.PlayerId)) {
                            // When the local player becomes creator of its own room, pending spawn
                            // notices are dropped.
                            if(m_game.LocalPlayer.PlayerId == info.creatorId) {
                                if(myRoom == info) {
                                    m_notInformedPlayers_RoomSpawn.Clear();
                                }
                            }
                        }
                    }
                    if(info.playersCount == 0) {
                        InternalDestroyRoom(info);
                    }
                    break;
                }
            }
        }

        #endregion

        #region Operation OtherFinished

        /// <summary>
        /// Keys: "1" operation, "2" room id, "3" sender PlayerId as text.
        /// </summary>
        private void SEND_OtherFinished(NetworkPlayer sender, string subroomId) {
            var package = new SmartfoxDataPackage((byte)PacketId.Subroom);
            package.Add("1", (byte)SubroomOperation.OtherFinished);
            package.Add("2", subroomId);
            package.Add("3", sender.PlayerId.ToString());
            m_game.SendOthers(package, true);
        }

        /// <summary>
        /// Ignores unknown rooms and unknown or local players; otherwise only the local event
        /// fires.
        /// </summary>
        private void RECV_OtherFinished(NetworkPlayer sender, SmartfoxDataPackage data) {
            var subroomId = data.Data.GetText("2");
            var playerId = PlayerId.Parse(data.Data.GetUtfString("3"));

            var room = GetRoom(subroomId);
            if(room == null) {
                return;
            }
            var player = m_game.FindPlayer(playerId);
            if(player == null || player.IsLocal) {
                return;
            }
            InvokeSubroomOperation(room, SubroomOperation.OtherFinished);
        }

        #endregion

        #region Operation RequestJoin

        /// <summary>
        /// The request goes only to the room creator. The timer starts only after a send, so a lost
        /// creator leaves JoinRoom free to retry at once.
        /// </summary>
        private void SEND_RequestPlayerJoin(SubroomInfo info) {
            var dest = m_game.FindPlayer(info.creatorId);
            if(dest == null) {
                GameLog.Print(AlertLevel.Warning, "Multiplayer", "SEND_RequestPlayerJoin> creator lost");
                return;
            }
            var package = new SmartfoxDataPackage((byte)PacketId.Subroom);
            package.Add("1", (byte)SubroomOperation.RequestJoin);
            package.Add("2", info.id);
            m_game.SendOthers(package, true, dest.NetworkID);
            m_lastActiveRequest = Time.unscaledTime;
        }

        /// <summary>
        /// The local client answers only as creator of the named room, and only while the room is
        /// below Ready and not full. Example: settingsPlayersCount 2 with 2 players already present
        /// gets a negative reply. On accept the sender is moved locally and Join is broadcast, so
        /// the requester and everyone else move them too.
        /// </summary>
        private void RECV_RequestPlayerJoin(NetworkPlayer sender, SmartfoxDataPackage data) {
            var player = m_game.LocalPlayer;
            var roomId = data.Data.GetText("2");

            if(myRoom == null || myRoom.creatorId != player.PlayerId
                || myRoom.state >= SubroomState.Ready
                || myRoom.id != roomId
                || myRoom.playersCount >= myRoom.settingsPlayersCount) {
                SEND_PlayerJoinNegative(sender);
            }
            else {
                MovePlayerToRoom(sender, myRoom);
                SEND_PlayerJoin(sender, roomId);
            }
        }

        private void SEND_ConfirmReadyToStart(NetworkPlayer player, string subroomId) {
            var package = new SmartfoxDataPackage((byte)PacketId.Subroom);
            package.Add("1", (byte)SubroomOperation.ConfirmReadyToStart);
            package.Add("2", subroomId);
            package.Add("3", player.PlayerId.ToString());
            m_game.SendOthers(package, true);
        }

        /// <summary>
        /// Marks the named player ready in the room; unknown rooms or players are logged and
        /// skipped.
        /// </summary>
        private void RECV_ConfirmReadyToStart(NetworkPlayer sender, SmartfoxDataPackage data) {
            var subroomId = data.Data.GetText("2");
            var playerId = PlayerId.Parse(data.Data.GetUtfString("3"));

            var room = GetRoom(subroomId);
            if(room == null) {
                GameLog.Print(AlertLevel.Error, "Multiplayer", "RECV_ConfirmReadyToStart> Unknown room!");
                return;
            }
            var player = m_game.FindPlayer(playerId);
            if(player == null) {
                GameLog.Print(AlertLevel.Error, "Multiplayer", "RECV_ConfirmReadyToStart> Unknown player!");
                return;
            }
            room.AddPlayerIsReady(playerId);
        }

        #endregion

        #region Operation Join

        private void SEND_PlayerJoin(NetworkPlayer player, string subroomId) {
            var package = new SmartfoxDataPackage((byte)PacketId.Subroom);
            package.Add("1", (byte)SubroomOperation.Join);
            package.Add("2", subroomId);
            package.Add("3", player.PlayerId.ToString());
            m_game.SendOthers(package, true);
        }

        /// <summary>
        /// When the joined player is the local one, the request timer resets, the camera returns to
        /// the own car, and readiness is broadcast after the move.
        /// </summary>
        private void RECV_PlayerJoin(NetworkPlayer sender, SmartfoxDataPackage data) {
            var subroomId = data.Data.GetText("2");
            var playerId = PlayerId.Parse(data.Data.GetUtfString("3"));

            SubroomInfo info;
            if(!TryGetRoom(subroomId, out info)) {
                GameLog.Print(AlertLevel.Error, "Multiplayer", "RECV_PlayerJoin> Unknown room!");
                return;
            }

            var player = m_game.FindPlayer(playerId);
            if(player == null) {
                GameLog.Print(AlertLevel.Error, "Multiplayer", "RECV_PlayerJoin> Unknown player!");
                return;
            }
            var reactivateSelfCar = false;
            if(player.NetworkID == m_game.LocalPlayer.NetworkID) {
                reactivateSelfCar = true;
                m_lastActiveRequest = 0;
                CameraSwitch.instance.SetCar(PlayerCarControl.instance.car, false);
            }
            MovePlayerToRoom(player, info);
            if(reactivateSelfCar) {
                SEND_ConfirmReadyToStart(player, info.id);
            }
        }

        #endregion

        #region Operation RequestJoinNegative

        private void SEND_PlayerJoinNegative(NetworkPlayer player) {
            var package = new SmartfoxDataPackage((byte)PacketId.Subroom);
            package.Add("1", (byte)SubroomOperation.RequestJoinNegative);
            m_game.SendOthers(package, true, player.NetworkID);
        }

        /// <summary>
        /// Only resets the timer, so JoinRoom can be retried at once.
        /// </summary>
        private void RECV_PlayerJoinNegative(NetworkPlayer sender, SmartfoxDataPackage data) {
            m_lastActiveRequest = 0;
        }

        #endregion

        #region Operation Leave

        private void SEND_PlayerLeave(NetworkPlayer player, string subroomId) {
            var package = new SmartfoxDataPackage((byte)PacketId.Subroom);
            package.Add("1", (byte)SubroomOperation.Leave);
            package.Add("2", subroomId);
            m_game.SendOthers(package, true);
        }

        /// <summary>
        /// The room id in the packet is not read; the sender leaves whatever room it is in.
        /// </summary>
        private void RECV_PlayerLeave(NetworkPlayer sender, SmartfoxDataPackage data) {
            RemovePlayerFromRooms(sender);
        }

        #endregion

        #region Operation Spawn

        /// <summary>
        /// A target of -1 sends to all others, any other value only to that NetworkID. Room data is
        /// serialized together with the time sync system.
        /// </summary>
        private void SEND_SubroomSpawn(SubroomInfo info, int target = -1) {
            if(info == null) {
                GameLog.Print(AlertLevel.Warning, "Multiplayer", "SEND_SubroomSpawn: null subroom");
                return;
            }
            GameLog.Print(AlertLevel.Notify, "Multiplayer", "SEND_SubroomSpawn: target=" + target);
            var package = new SmartfoxDataPackage((byte)PacketId.Subroom);
            package.Add("1", (byte)SubroomOperation.Spawn);
            package.Add("2", CustomTypes.SerializeSubroom(m_timeSync, info));
            if(target == -1) {
                m_game.SendOthers(package, true);
            }
            else {
                m_game.SendOthers(package, true, target);
            }
        }

        /// <summary>
        /// Rooms that fail to deserialize or carry another mode version are dropped. A known id is
        /// replaced by a fresh room and controller, rebound if it is the local room, and listeners
        /// get Destroy before the Spawn below. Listed players known here are attached to the room.
        /// </summary>
        private void RECV_SubroomSpawn(NetworkPlayer sender, SmartfoxDataPackage data) {
            var room = CustomTypes.DeserializeSubroom(m_timeSync, data.Data.GetByteArray("2").Bytes);
            if(room == null) {
                return;
            }
            if(!CheckRoomVersion(room)) {
                return;
            }
            if(ContainsRoom(room.id)) {
                RemoveRoom(room.id);
                AddRoom(room);
                if(myRoom?.id == room.id) {
                    InitMyRoom(room);
                }
                InvokeSubroomOperation(room, SubroomOperation.Destroy);
            }
            else {
                AddRoom(room);
            }

            foreach(var playerId in room.playersIds) {
                var player = m_game.FindPlayer(playerId);
                if(player != null) {
                    player.attachedRoom = room;
                }
            }

            //Updating NickName because owner of networkPlayer could be unknown at attach moment
            room.UpdateRuntimePlayersNickName();

            InvokeSubroomOperation(room, SubroomOperation.Spawn);
        }

        #endregion

        #region Operation Destroy

        private void SEND_RoomDestroy(string subroomId) {
            var package = new SmartfoxDataPackage((byte)PacketId.Subroom);
            package.Add("1", (byte)SubroomOperation.Destroy);
            package.Add("2", subroomId);
            m_game.SendOthers(package, true);
        }

        /// <summary>
        /// Unknown ids are ignored; a known room still passes through InternalDestroyRoom's state
        /// guard.
        /// </summary>
        private void RECV_RoomDestroy(NetworkPlayer sender, SmartfoxDataPackage data) {
            var subroomId = data.Data.GetText("2");
            SubroomInfo info;
            if(TryGetRoom(subroomId, out info)) {
                GameLog.Print(AlertLevel.Notify, "Multiplayer", "Room destroyed by network command");
                InternalDestroyRoom(info);
            }
        }

        #endregion

        #region Operation StartRace

        /// <summary>
        /// The launch time is sent in model time so each receiver can convert it to its own clock.
        /// Sending to self as well means the sender's controller starts through the same RECV path.
        /// The room's point name is also stored in the data sync under the room id with the value
        /// 60.
        /// </summary>
        public void SEND_RoomStartRace(SubroomInfo room) {
            var package = new SmartfoxDataPackage((byte)PacketId.Subroom);
            package.Add("1", (byte)SubroomOperation.StartRace);
            package.Add("2", room.id);
            package.Add("3", m_timeSync.ConvertToModel(room.launchTime));
            package.Add("4", CustomTypes.SerializePlayerIdList(room.positions));
            m_game.SendIncludeSelf(package, true);
            var d = new Sfs2X.Entities.Data.SFSObject();
            d.PutUtfString("p", room.pointName);
            m_dataSync.AddData(room.id, 60, d);
        }
        
        private void RECV_RoomStartRace(NetworkPlayer sender, SmartfoxDataPackage data) {
            var subroomId = data.Data.GetText("2");
            var room = GetRoom(subroomId);
            if(room == null) {
                return;
            }
            // Without time sync the launch time cannot be converted, so the room is dropped
            // instead of started.
            if(!m_timeSync.initialSyncDone) {
                InternalDestroyRoom(room);
                GameLog.Print(AlertLevel.Error, "Multiplayer", "RECV_RoomStartRace> have no time sync. Room destroyed. Race canceled!");
                return;
            }
            if(isChampionshipMode) {
                var players = string.Join(" ", room.playersNames);
                NetworkChat.RecvMessage(NetworkChat.ChannelType.Room, NetworkChat.Message.SystemMessage("Start: "+ players, Color.red, NetworkChat.MessageContext.Unknown));
            }
            SubroomController ctrl;
            if(TryGetRoomCtrl(subroomId, out ctrl)) {
                var launchTime = m_timeSync.ConvertToLocal(data.Data.GetFloat("3"));
                var positions = CustomTypes.DeserializePlayerIdList(data.Data.GetByteArray("4").Bytes);
                ctrl.StartRace(launchTime, positions);
            }
        }

        #endregion

        #region Operation RaceResult

        /// <summary>
        /// Does nothing until LocalFinished has stored a result. Receivers outside the room get it
        /// without detailedResult; the finally block puts the details back even if serialization
        /// throws.
        /// </summary>
        private void SEND_SubroomResult(NetworkPlayer receiver) {
            if(m_myLastResultRoom == null || m_myLastResult == null) {
                return;
            }
            var package = new SmartfoxDataPackage((byte)PacketId.Subroom);
            package.Add("1", (byte)SubroomOperation.RaceResult);
            package.Add("2", m_myLastResultRoom.id);
            var saveResult = m_myLastResult.detailedResult;
            if(!m_myLastResultRoom.ContainsPlayer(receiver)) {
                m_myLastResult.detailedResult = null;
                try {
                    package.Add("3", SimpleJSON.JSON.Serialize(m_myLastResult));
                }
                finally {
                    m_myLastResult.detailedResult = saveResult;
                }
            }
            else {
                package.Add("3", SimpleJSON.JSON.Serialize(m_myLastResult));
            }
            m_game.SendOthers(package, true, receiver.NetworkID);
            GameLog.Print(AlertLevel.Notify, "Multiplayer", "Send race result to " + receiver.FilteredNickName
                + " " + m_myLastResult.asString + " " + m_myLastResult.disqualifyReason);
        }

        /// <summary>
        /// The result reaches the controller only when both the room and its controller are known.
        /// In championship mode a chat line is added, with the "r" and "2r" entries in brackets
        /// when both exist, yellow during a tandem first race and red otherwise.
        /// </summary>
        private void RECV_SubroomResult(NetworkPlayer sender, SmartfoxDataPackage data) {
            var subroomId = data.Data.GetText("2");
            var resultJson = data.Data.GetText("3");
            var netResult = SimpleJSON.JSON.Parse<SubroomInfoRaceResult>(resultJson, false);

            SubroomInfo room;
            if(!TryGetRoom(subroomId, out room)) {
                return;
            }
            SubroomController ctrl;
            if(!TryGetRoomCtrl(subroomId, out ctrl)) {
                return;
            }

            ctrl.ReceiveResult(sender, netResult);
            GameLog.Print(AlertLevel.Notify, "Multiplayer", $"Received race result from {sender.FilteredNickName} {netResult.asString} {netResult.disqualifyReason}");

            if(isChampionshipMode) {
                var result = netResult.asString;

                if(netResult.detailedResult != null) {
                    var detailResult = netResult.detailedResult;
                    if(detailResult.TryGetValue("r", out var firstRace) && detailResult.TryGetValue("2r", out var re)) {
                        result += $" ({firstRace} - {re})";
                    }
                }
                var color = room.tandemState == TandemState.FirstRace ? Color.yellow : Color.red;
                var message = !netResult.isFinished
                    ? $"{sender.FilteredNickName}[{LocalizationKeys.network_race_player_disqualified.Localized()} {netResult.disqualifyReason}]: {result}"
                    : $"{sender.FilteredNickName}: {result}";

                NetworkChat.RecvMessage(NetworkChat.ChannelType.Room, NetworkChat.Message.SystemMessage(message, color, NetworkChat.MessageContext.Unknown));
            }


        }

        #endregion

        #region Operation ChangeRoomID

        /// <summary>
        /// A non-empty id must parse as a Guid or the constructor throws FormatException; an empty
        /// id becomes a zero-length array. A broadcast covers everyone, so the pending set is
        /// emptied; a targeted send removes only that receiver.
        /// </summary>
        private void SEND_ChangeRoomID(NetworkPlayer receiver, string roomid) {
            var package = new SmartfoxDataPackage((byte)PacketId.Subroom);
            package.Add("1", (byte)SubroomOperation.ChangeRoomID);
            var bytes = string.IsNullOrEmpty(roomid)
                ? new byte[] { }
                : new Guid(roomid).ToByteArray();
            package.Data.PutByteArray("2", new ByteArray(bytes));
            if(receiver == null) {
                m_notInformedPlayers_ChangeRoomID.Clear();
                m_game.SendIncludeSelf(package, true);
            }
            else {
                m_notInformedPlayers_ChangeRoomID.Remove(receiver.NetworkID);
                m_game.SendOthers(package, true, receiver.NetworkID);
            }
        }

        /// <summary>
        /// A zero-length array means no room. Otherwise the Guid is turned back into its string
        /// form, which must match the keys of m_roomInfos for the room to be found. The sender's
        /// collider group follows the id even when the room is unknown here.
        /// </summary>
        private void RECV_ChangeRoomID(NetworkPlayer sender, SmartfoxDataPackage data) {
            var bytes = data.Data.GetByteArray("2");
            string roomid = (bytes.Length == 0) 
                ? "" 
                : new Guid(bytes.Bytes).ToString();
            m_collisions.MovePlayerToColliderGroup(roomid, sender);
            SubroomInfo info;
            if(TryGetRoom(roomid, out info)) {
                sender.attachedRoom = info;
            }
            else {
                sender.attachedRoom = null;
            }
            CameraUpdateNetworkTrack(info, sender);
        }

        /// <summary>
        /// Refreshes the camera's track only when the room is gone or at Start or later, and only
        /// if the camera follows this sender's car.
        /// </summary>
        public void CameraUpdateNetworkTrack(SubroomInfo info, NetworkPlayer sender) {
            if(info == null || info.state >= SubroomState.Start) {
                if(CameraSwitch.instance != null) {
                    if(CameraSwitch.instance.GetCar() == sender.userCar) {
                        CameraSwitch.instance.UpdateNetworkTrack();
                    }
                }
            }
        }

        #endregion

        #region

        /// <summary>
        /// Packets before initial sync are buffered. Afterwards the buffer is drained before the
        /// new packet so the arrival order is kept.
        /// </summary>
        private void RECV_SubroomPacket(NetworkPlayer sender, SmartfoxDataPackage data) {
            if(!m_timeSync.initialSyncDone) {
                m_delayedPackets.RegisterPacket(sender, data);
                return;
            }
            if(m_delayedPackets.count > 0) {
                m_delayedPackets.Handle(DispatchSubroomPacket);
            }
            DispatchSubroomPacket(sender, data);
        }

        /// <summary>
        /// Chooses the handler by the operation byte under key "1"; unknown values are logged with
        /// the sender and dropped.
        /// </summary>
        private void DispatchSubroomPacket(NetworkPlayer sender, SmartfoxDataPackage data) {
            var op = (SubroomOperation)data.Data.GetByte("1");
            switch(op) {
            case SubroomOperation.Spawn: RECV_SubroomSpawn(sender, data); break;
            case SubroomOperation.Destroy: RECV_RoomDestroy(sender, data); break;
            case SubroomOperation.Join: RECV_PlayerJoin(sender, data); break;
            case SubroomOperation.Leave: RECV_PlayerLeave(sender, data); break;
            case SubroomOperation.RequestJoin: RECV_RequestPlayerJoin(sender, data); break;
            case SubroomOperation.RequestJoinNegative: RECV_PlayerJoinNegative(sender, data); break;
            case SubroomOperation.StartRace: RECV_RoomStartRace(sender, data); break;
            case SubroomOperation.RaceResult: RECV_SubroomResult(sender, data); break;
            case SubroomOperation.ChangeRoomID: RECV_ChangeRoomID(sender, data); break;
            case SubroomOperation.ConfirmReadyToStart: RECV_ConfirmReadyToStart(sender, data); break;
            case SubroomOperation.OtherFinished: RECV_OtherFinished(sender, data); break;


            default:
                GameLog.Print(AlertLevel.Error, "Multiplayer", string.Format("RECV_SubroomPacket> Unknown packet[{0}] from: {1}|{2}",
                    op, sender?.FilteredNickName, sender?.PlayerId.platform));
                break;
            }
        }

        #endregion

        #region GameAdditionalInfo

        /// <summary>
        /// "ki" carries the room id and "p" inside "kd" the point name. The data sync subscribes
        /// when the id is the local room. An awaited id shows the map right away if the local
        /// player has no room.
        /// </summary>
        private void HandlePointUpdate(ISFSObject data) {
            var id = data.GetText("ki");
            if(myRoom != null && myRoom.id == id) {
                m_dataSync.Subscribe(id);
            }
            var point = data.GetSFSObject("kd").GetText("p");
            m_roomPointsInfos[id] = point;
            if(m_lastRequestedID == id) {
                m_lastRequestedID = string.Empty;
                if(myRoom == null) {
                    m_game.LocalPlayer.ShowMap(point);
                }
            }
        }

        private void HandlePointRemove(ISFSObject data) {
            var id = data.GetText("ki");
            m_roomPointsInfos.Remove(id);
        }

        #endregion

        #region Events

        /// <summary>
        /// Local notification of room operations; nothing here sends packets.
        /// </summary>
        public event Action<SubroomInfo, SubroomOperation> onSubroomOperation;

        public void InvokeSubroomOperation(SubroomInfo info, SubroomOperation operation) {
            onSubroomOperation.SafeCall(info, operation);
        }

        #endregion

        #region Rooms logic

        /// <summary>
        /// A live view of the dictionary values, not a copy, so it reflects later adds and removes.
        /// </summary>
        public IReadOnlyCollection<SubroomInfo> roomInfos { get { return m_roomInfos.Values; } }

        public SubroomInfoRaceResult myLastResult { get { return m_myLastResult; } }

        public SubroomInfo myRoom { get { return m_myRoom; } }

        public bool iPlayedInRoom { get { return m_myRoom != null; } }
        /// <summary>
        /// Reads the console flag on each access, so changes take effect immediately.
        /// </summary>
        public bool isChampionshipMode => GameConsole.Bool["ChampionshipMode"];

        private Dictionary<string, SubroomController> m_roomCtrls = new Dictionary<string, SubroomController>();
        private float m_lastDiscardSingleRaceCallTime;

        /// <summary>
        /// Any mode without a case gets null. SpawnRoom returns before this for ShowTrack.
        /// </summary>
        private SubroomController CreateController(SubroomInfo info) {
            switch(info.subroomMode) {
            case SubroomMode.Challenge: return new ChallengeSubroomController(info, this, m_game);
            case SubroomMode.TimeAttack: return new TimeAttackSubroomController(info, this, m_game);
            case SubroomMode.ClippingDuel: return new ClippingDuelSubroomController(info, this, m_game);
            case SubroomMode.XDS: return new XDSSubroomController(info, this, m_game);
            case SubroomMode.Tandem: return new TandemSubroomController(info, this, m_game);
            case SubroomMode.TandemXDS: return new TandemXDSSubroomController(info, this, m_game);
            }

            return null;
        }

        private SubroomInfo m_myRoom;
        private SubroomController m_myRoomCtrl;

        /// <summary>
        /// Must run after AddRoom, because it reads the controller from m_roomCtrls and sets its
        /// flag.
        /// </summary>
        private void InitMyRoom(SubroomInfo info) {
            m_myRoom = info;
            TryGetRoomCtrl(info.id, out m_myRoomCtrl);
            m_myRoomCtrl.iPlayInThisRoom = true;
        }

        /// <summary>
        /// Releases the local controller with true but leaves both dictionaries untouched.
        /// InternalDestroyRoom removes the room afterwards, and its RemoveRoom then calls
        /// Release(false) because the flag is already cleared.
        /// </summary>
        private void ReleaseMyRoom() {
            m_myRoom = null;
            if(m_myRoomCtrl != null) {
                m_myRoomCtrl.iPlayInThisRoom = false;
                m_myRoomCtrl.Release(true);
                m_myRoomCtrl = null;
            }
            m_notInformedPlayers_RoomSpawn.Clear();
        }

        /// <summary>
        /// Empties both dictionaries without releasing controllers and keeps m_myRoom and
        /// m_myRoomCtrl, which OnReconnect relies on to put the local room back.
        /// </summary>
        private void ClearRooms() {
            m_roomInfos.Clear();
            m_roomCtrls.Clear();
        }

        public bool ContainsRoom(SubroomInfo roomInfo) {
            if(roomInfo == null) {
                return false;
            }
            return ContainsRoom(roomInfo.id);
        }

        public bool ContainsRoom(string roomInfoId) {
            return m_roomInfos.ContainsKey(roomInfoId);
        }

        private bool TryGetRoom(string roomInfoId, out SubroomInfo info) {
            return m_roomInfos.TryGetValue(roomInfoId, out info);
        }
        public bool TryGetRoomCtrl(string roomInfoId, out SubroomController ctrl) {
            return m_roomCtrls.TryGetValue(roomInfoId, out ctrl);
        }

        private SubroomInfo GetRoom(string roomInfoId) {
            SubroomInfo info;
            TryGetRoom(roomInfoId, out info);
            return info;
        }
        public SubroomController GetRoomCtrl(string roomInfoId) {
            SubroomController ctrl;
            TryGetRoomCtrl(roomInfoId, out ctrl);
            return ctrl;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate id, so callers remove an existing room first.
        /// </summary>
        private void AddRoom(SubroomInfo roomInfo) {
            m_roomInfos.Add(roomInfo.id, roomInfo);
            m_roomCtrls.Add(roomInfo.id, CreateController(roomInfo));
        }

        private void RemoveRoom(SubroomInfo roomInfo) {
            RemoveRoom(roomInfo.id);
        }

        /// <summary>
        /// The info goes at once. The controller is released, with true only when the local player
        /// plays in it, and while UpdateRoomCtrls is running its removal is deferred to
        /// m_destroyRoomCtrls.
        /// </summary>
        private void RemoveRoom(string roomInfoId) {
            m_roomInfos.Remove(roomInfoId);
            SubroomController ctrl;
            if(m_roomCtrls.TryGetValue(roomInfoId, out ctrl)) {
                ctrl.Release(ctrl.iPlayInThisRoom);
                if(m_isUpdateRoomCtrls) {
                    m_destroyRoomCtrls.Add(roomInfoId);
                }
                else {
                    m_roomCtrls.Remove(roomInfoId);
                }
            }
        }

        /// <summary>
        /// A remote room is accepted only when its version string equals the local one for the same
        /// mode.
        /// </summary>
        private bool CheckRoomVersion(SubroomInfo remoteRoomInfo) {
            var localUpdate = GetLocalRoomModeVersion(remoteRoomInfo.subroomMode);
            var remoteUpdate = remoteRoomInfo.version;
            var mode = remoteRoomInfo.subroomMode;
            return localUpdate == remoteUpdate;
        }

        /// <summary>
        /// Gives "1" for every mode, so only rooms stamped "1" pass CheckRoomVersion.
        /// </summary>
        private string GetLocalRoomModeVersion(SubroomMode subroomMode) {
            return "1";
        }

        #endregion
    }

}
