/*
 * Runs server-driven votes to ban, kick, or change the map, night mode or light preset. A vote
 * starts with the "sv" server command and ends with "vf", which are wired up in Attach.
 * OnVoteStart builds the typed vote object, and OnVoteFinished hands the result to that object
 * before DestroyCurrentVote resets the tally. Room property changes drive the night mode and light
 * preset, map reloads and room renames, and any such change cancels the active vote. The master
 * client also handles the room's VoteMapLocked option: it sets the option after a reconnect and
 * clears it once a timer set in Update's clock runs out.
 */
using GameOverlay;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;

namespace SyncMultiplayer
{
    public class NetGameServerVoteSystem : BaseNetGameSystem
    {
        /// <summary>
        /// Set when a map change arrives while a load is already running. Update polls until
        /// loading ends and then loads the race.
        /// </summary>
        private bool m_needWaitToLoadRace = false;
        /// <summary>
        /// Set by UpdateRoomCaption and UpdateCurrentMap from the room name. OnReconnect consumes
        /// it only on the master client.
        /// </summary>
        private bool m_placeLock = false;
        private NetworkGame m_game;
        /// <summary>
        /// Absolute unscaled time at which the master clears VoteMapLocked, where 0 means nothing
        /// is scheduled.
        /// </summary>
        private float m_checkLockTime = 0f;

        public const float DEFAULT_VOTE_TIME = 60f;
        /// <summary>
        /// Short keys shared with the server's vote messages. VOTE_REASON and VOTE_RESULT carry the
        /// same key and are read from different commands.
        /// </summary>
        public const string START_VOTE_CMD = "sv";
        public const string VOTE_FINISHED_CMD = "vf";
        public const string VOTE_SERVER_TYPE = "vt";
        public const string VOTE_REASON = "vr";
        public const string VOTE_CLIENT_TYPE = "vc";
        public const string VOTE_RESULT = "vr";

        /// <summary>
        /// Unscaled time when the last start message arrived. ValidateCurrentVote drops votes older
        /// than DEFAULT_VOTE_TIME.
        /// </summary>
        public float voteStarted;

        public IServerVote currentVote = null;

        public event System.Action onVoteFinished;
        public event System.Action<VoteType, string> onVoteStart;

        public string voteText = "";
        public string reasonVote = string.Empty;

        public bool forceUpdateNightMode;
        public bool forceUpdateLightPreset;

        public override void Attach(NetGameSystemsManager owner)
        {
            base.Attach(owner);

            m_game = owner.host;

            m_game.SubscribeOnServerCommand(START_VOTE_CMD, OnVoteStart);
            m_game.SubscribeOnServerCommand(VOTE_FINISHED_CMD, OnVoteFinished);
        }

        public override void OnGameConnect()
        {
            // Clearing the vote first means OnReconnect skips validation on a fresh connect.
            currentVote = null;
            reasonVote = string.Empty;
            OnReconnect();
            ClearVoteState();
        }

        public override void OnReconnect()
        {
            if (m_game.LocalPlayer.IsMasterClient && m_placeLock)
            {
                m_placeLock = false;

                // Sets VoteMapLocked on a clone of the room options and schedules CancelVoteLock
                // for 10 s later.
                var roomOptions = m_game.CurrentRoomOptions.Clone();
                roomOptions.VoteMapLocked = true;
                m_game.SendChangedRoomOptions(roomOptions);

                m_checkLockTime = Time.unscaledTime + 10f;
            }

            if (currentVote != null)
            {
                ValidateCurrentVote();
            }
        }

        public override void DoPlayerLeave(NetworkPlayer player)
        {
            UpdateVoteText();
        }

        public override void ChangeMasterState(bool isMaster)
        {
            if (!isMaster) {
                return;
            }

            // A client that becomes master while the lock is still set, with no cancel scheduled,
            // clears it 2 s later. For example, taking over at time 100 clears it once the time
            // passes 102.
            if (m_checkLockTime == 0f && m_game.CurrentRoomOptions.VoteMapLocked) {
                m_checkLockTime = Time.unscaledTime + 2f;
            }
        }

        private void CancelVoteLock() {
            if (m_game.CurrentRoomOptions.VoteMapLocked) {
                var roomOptions = m_game.CurrentRoomOptions.Clone();
                roomOptions.VoteMapLocked = false;
                m_game.SendChangedRoomOptions(roomOptions);
            }
        }

        public override void Update()
        {
            if (m_game.CurrentRoom == null)
            {
                return;
            }

            // Runs only on the master and only once per scheduled time, because the time is reset
            // to 0 before the cancel is sent.
            if (m_game.LocalPlayer.IsMasterClient && m_checkLockTime != 0f && Time.unscaledTime > m_checkLockTime) {
                m_checkLockTime = 0f;
                CancelVoteLock();
            }

            if (m_needWaitToLoadRace)
            {
                if (NetworkController.CheckIsLoadingState())
                {
                    return;
                }
                else
                {
                    // Runs the deferred reload once loading is over, then drops the flag so it
                    // runs a single time.
                    NetworkController.ForceContinuePlayIfNeed();
                    m_game.DefineRaceMode(RaceMode.NetworkFreeride);
                    m_game.LoadRace(false);
                    m_needWaitToLoadRace = false;
                }
            }
        }

        private void ValidateCurrentVote()
        {
            if (Time.unscaledTime - voteStarted > DEFAULT_VOTE_TIME)
            {
                DestroyCurrentVote();
            }
        }

        public void StartVote(VoteType voteType, VoteReason voteReason, Dictionary<string, string> parameters)
        {
            if (m_game.Client == null)
            {
                UnityEngine.Debug.Log("Vote disabled. Currently in offline.");
                return;
            }

            // Writes into the caller's dictionary: the type as its byte number, the reason as its
            // enum name and the local uid under "h". The ban and kick builders also read "id" and
            // "name" from it. Types outside the switch send nothing.
            parameters["voteType"] = ((byte)voteType).ToString();
            parameters["voteReason"] = voteReason.ToString();
            parameters["h"] = m_game.LocalPlayer.PlayerId.uid.ToString();
            switch (voteType)
            {
                case VoteType.Ban:
                    ServerVoteBan.StartVote(m_game, parameters);
                    break;
                case VoteType.Kick:
                    ServerVoteKick.StartVote(m_game, parameters);
                    break;
                case VoteType.Map:
                    ServerVoteMap.StartVote(m_game, parameters);
                    break;
                case VoteType.Night:
                    ServerVoteNight.StartVote(m_game, parameters);
                    break;
                case VoteType.Light:
                    ServerVoteLightPreset.StartVote(m_game, parameters);
                    break;
            }
        }

        public void OnVoteStart(ISFSObject parameters)
        {
            // The time is stamped before any check, so even a malformed start message resets the
            // age that ValidateCurrentVote measures.
            voteStarted = Time.unscaledTime;

            if (parameters == null)
            {
                GameLog.Print(AlertLevel.Error, "Vote", "OnVoteStart: void params");
                return;
            }

            if (!parameters.ContainsKey(VOTE_CLIENT_TYPE))
            {
                GameLog.Print(AlertLevel.Error, "Vote", "OnVoteStart: unknown vote type");
                return;
            }

            var typeStr = string.Empty;
            if (parameters.ContainsKey(VOTE_CLIENT_TYPE))
            {
                typeStr = parameters.GetUtfString(VOTE_CLIENT_TYPE);
            }

            if (parameters.ContainsKey(VOTE_REASON))
            {
                reasonVote = parameters.GetUtfString(VOTE_REASON);
            }

            byte typeVote;
            // The type travels as a decimal string, so "1" parses to 1 and is cast to VoteType.
            // Text that isn't a number from 0 to 255 is logged and dropped.
            if (!byte.TryParse(typeStr, out typeVote))
            {
                GameLog.Print(AlertLevel.Error, "Vote", "OnVoteStart: error vote type");
                return;
            }

            var playerIdStr = parameters.ContainsKey("h") ? parameters.GetUtfString("h") : string.Empty;

            var vt = (VoteType)typeVote;
            try
            {
                // A type outside the switch leaves currentVote as it was. A builder that rejects
                // the target returns null, so currentVote becomes null.
                switch (vt)
                {
                    case VoteType.Ban:
                        currentVote = ServerVoteBan.VoteStarted(m_game, parameters);
                        break;
                    case VoteType.Map:
                        currentVote = ServerVoteMap.VoteStarted(m_game, parameters);
                        break;
                    case VoteType.Kick:
                        currentVote = ServerVoteKick.VoteStarted(m_game, parameters);
                        break;
                    case VoteType.Night:
                        currentVote = ServerVoteNight.VoteStarted(m_game, parameters);
                        break;
                    case VoteType.Light:
                        currentVote = ServerVoteLightPreset.VoteStarted(m_game, parameters);
                        break;
                }

                if (ulong.TryParse(playerIdStr, out var playerId))
                {
                    var voter = m_game.FindPlayer(playerId);
                    if (voter != null)
                    {
                        GUICommonGodVoice.ShowText(LocalizationKeys.vote_started.LocalizedFormat(voter.FilteredNickNameWithPlatformIcon));

                        // The player who started the vote automatically votes yes.
                        if (m_game.LocalPlayer == voter)
                            SetVote(true);
                    }
                }
            }
            finally {
                // The tally is reset even if a builder throws. In that case the exception carries
                // on and onVoteStart is not raised.
                ClearVoteState();
            }

            onVoteStart?.Invoke(vt, playerIdStr);
        }

        public void OnVoteFinished(ISFSObject parameters)
        {
            try
            {
                var resultStr = parameters.GetUtfString(VOTE_RESULT);
                VoteResult result = VoteResult.no;
                // "yes" maps to yes, and any other text maps to no except "expired". That case
                // shows a notice and returns, but the finally block still tears the vote down.
                switch (resultStr)
                {
                    case "yes":
                        result = VoteResult.yes;
                        break;
                    case "expired":
                        GUICommonGodVoice.ShowText(LocalizationKeys.voteresult_expired.Localized());
                        return;
                }

                if (currentVote != null)
                {
                    currentVote.OnVoteFinished(result);
                }
            }
            finally
            {
                // Runs on every path, so a finish message always ends the local vote.
                DestroyCurrentVote();
            }
        }

        private void DestroyCurrentVote()
        {
            // Handlers run while currentVote is still set, so they can read it.
            onVoteFinished?.Invoke();
            currentVote = null;
            reasonVote = string.Empty;
            ClearVoteState();
        }

        public void SetVote(bool value)
        {
            // Publishes the vote as the public user variable "v", which OnUserPropsChanged watches
            // to refresh the tally text.
            var voteVariable = new SFSUserVariable("v", value);
            voteVariable.IsPrivate = false;

            m_game.SendRAW(new SetUserVariablesRequest(new List<UserVariable> { voteVariable }));
        }

        public void ClearVoteState()
        {
            // Resets the text to an empty tally and sets each player's vote back to null, meaning
            // no answer.
            voteText = "(0 : 0)";
            foreach (var player in m_game.Players)
            {
                player.PlayerProperties.Vote = null;
            }
        }

        public void OnRoomPropsChanged(SmartfoxRoomOptions props, HashSet<string> changed)
        {
            if (props == null)
            {
                return;
            }

            if (changed.Contains("nm") || forceUpdateNightMode) // RoomNightMode changed event
            {
                UpdateNightMode(props.RoomNightMode);
            }

            if (changed.Contains("lm") || forceUpdateLightPreset)
            {
                UpdateLightPreset(props, changed);
            }

            if (changed.Contains("2")) // trackId changed
            {
                UpdateCurrentMap();
            }

            if (changed.Contains("c")) // RoomName changed
            {
                GUICommonGodVoice.ShowText(LocalizationKeys.rejoin_to_room.Localized(), 2f);
                TimeController.StartNow(UpdateRoomCaption());
            }

            // Any room property change with non-null props ends an active vote, whichever keys
            // changed.
            if (currentVote != null)
            {
                DestroyCurrentVote();
            }
        }

        private void UpdateNightMode(bool isNight)
        {
            BaseRaceState.NightModeActive = isNight;
            m_game.lastRoomOptions.RoomNightMode = isNight;

            // A forced update during race loading only records the value. The flag is cleared, and
            // the scene isn't touched because the race that is loading reads NightModeActive.
            if (forceUpdateNightMode && States.current == States.State<LoadRaceState>()) {
                forceUpdateNightMode = false;
                return;
            }

            if (DayNightController.instance)
            {
                if (isNight)
                {
                    // The controller is passed the negation of isNight.
                    DayNightController.instance.SetDayNightMode(false);
                }
                else
                {
                    DayNightController.instance.SetDayNightMode(true);
                }

                var game = NetworkController.InstanceGame;
                if (game != null)
                {
                    foreach (var opp in game.Players)
                    {
                        // Headlights change only on remote players' cars, and the local car is
                        // left as is.
                        if (opp != null && opp.userCar != null && !opp.IsLocal)
                        {
                            opp.userCar.SetHeadlightsEnabled(isNight, false, true);
                        }
                    }
                }
            }

            forceUpdateNightMode = false;
        }

        private void UpdateLightPreset(SmartfoxRoomOptions props, HashSet<string> changed)
        {
            // These early returns leave forceUpdateLightPreset set, so a later props change
            // retries.
            if (States.mainCurrent is LoadRaceState || props.RoomLightPreset == "null")
                return;

            forceUpdateLightPreset = false;

            var globals = m_game.prefs.globals;
            var variants = ScriptableSingleton<TrackLightVariantsBase>.instance;
            var trackMeta = m_game.baseModel.GetById<DB.Meta.Track>(props.TrackID);

            if (trackMeta == null)
            {
                return;
            }

            var sceneName = variants.GetSceneName(trackMeta.scene, props.RoomNightMode);

            // When only the preset changed, the light transition starts only if it differs from
            // the stored preset name. When the track changed, the new preset is just stored for
            // the coming load. When only night mode changed, neither branch runs.
            if (!changed.Contains("2") && !changed.Contains("nm"))
            {
                if (props.RoomLightPreset != globals.lightPresetName)
                {
                    globals.sceneName = sceneName;
                    LightVariantController.instance.StartChangeLightCoroutine(props.RoomLightPreset);
                }
            }
            else if (changed.Contains("2"))
            {
                globals.sceneName = sceneName;
                globals.lightPresetName = props.RoomLightPreset;
            }

            // Set on every path past the track lookup.
            LightVariantController.instance.skipLightChange = true;
        }

        /// <summary>
        /// Coroutine started when the room is renamed. After a 1 s wait it does nothing unless a
        /// race state is current. Otherwise it finishes the race, clears points and reloads,
        /// deferring to Update if a load is running.
        /// </summary>
        IEnumerator UpdateRoomCaption()
        {
            yield return new WaitForSeconds(1);

            var state = States.mainCurrent as BaseRaceState;
            if (state == null)
            {
                yield break;
            }

            var player = m_game.LocalPlayer;

            m_placeLock = !m_game.CurrentRoom.Name.StartsWith("@");

            NetworkController.IsMapChanging = true;
            if (state != null)
            {
                state.ForceFinishRace();
                player.points.Clear(true);
            }

            if (NetworkController.CheckIsLoadingState())
            {
                m_needWaitToLoadRace = true;
                yield break;
            }

            m_game.DefineRaceMode(RaceMode.NetworkFreeride);
            m_game.LoadRace(true);
        }

        private void UpdateCurrentMap()
        {
            var state = States.mainCurrent as BaseRaceState;

            var player = m_game.LocalPlayer;

            // The console flag swaps the room's track for a fixed ID. A track that isn't allowed
            // ends the race and sends the player back through multiplayer entry instead of loading
            // it.
            var mapId = GameConsole.Bool["sv_crazyNetworkTracks"] ? 999 : m_game.CurrentRoomOptions.TrackID;
            if (!NetworkGame.IsTrackIDAllowed(mapId))
            {
                if (state != null)
                {
                    state.ForceFinishRace();
                    player.points.Clear(true);
                }

                NetworkController.TryEnterToMultiplayer(state != null? state.contextOwner : null, true);
                return;
            }

            m_game.lastRoomOptions.TrackID = mapId;

            var room = m_game.CurrentRoom;
            m_placeLock = room != null ? room.Name.StartsWith("@") : m_game.lastRoomOptions.Name.ToString().StartsWith("@");

            NetworkController.IsMapChanging = true;
            if (state != null)
            {
                // A popup on top is popped before the race is force-finished.
                if (States.current != null && States.current.isPopupState)
                {
                    States.Pop();
                }

                state.ForceFinishRace();
                player.points.Clear(true);
            }

            // Same deferral as UpdateRoomCaption: Update finishes the load once the current one is
            // done.
            if (NetworkController.CheckIsLoadingState())
            {
                m_needWaitToLoadRace = true;
                return;
            }

            m_game.DefineRaceMode(RaceMode.NetworkFreeride);
            m_game.LoadRace(false);
        }

        public void OnUserPropsChanged(SmartfoxPlayerProperties options, HashSet<string> changed)
        {
            // Handle vote value changed
            if (!changed.Contains("v"))
            {
                return;
            }

            UpdateVoteText();
        }

        public void GetVoteStats(out int pos, out int neg, out int empty, out bool? self)
        {
            pos = 0;
            neg = 0;
            empty = 0;
            // Each player with a true vote counts as positive, false as negative, and null as
            // empty. The local player's own vote is also returned separately as self.
            foreach (var opp in m_game.Players)
            {
                var voteState = opp.PlayerProperties.Vote;
                if (voteState.HasValue)
                {
                    if (voteState.Value)
                        pos += 1;
                    else
                        neg += 1;
                }
                else
                {
                    empty += 1;
                }
            }

            self = m_game.LocalPlayer.PlayerProperties.Vote;
        }

        private void UpdateVoteText()
        {
            int pos;
            int neg;
            int empty;
            bool? self;
            GetVoteStats(out pos, out neg, out empty, out self);

            // Colours the side the local player voted for. For example, pos 3, neg 1 and self true
            // give "([00FF00]3[-] : 1)".
            string posStr = self.HasValue && self.Value ? "[00FF00]" + pos + "[-]" : pos.ToString();
            string negStr = self.HasValue && !self.Value ? "[FF0000]" + neg + "[-]" : neg.ToString();

            voteText = "(" + posStr + " : " + negStr + ")";
        }
    }
}
