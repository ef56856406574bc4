/*
 * Holds the state of one multiplayer sub-room: its members, keyed by PlayerId with a cached
 * display name each, the set of players ready to start, race results, and the start and race
 * timing. Fields without JsonIgnore are the serialized part; the JsonIgnore fields are filled in
 * locally during play. The constructor that takes settings builds a fresh room with the local
 * player already added as creator and marked ready. GetLiveTime derives one remaining-time value
 * from createTime, launchTime and raceTime. SubroomModeExtension groups the SubroomMode values
 * into the categories the controllers branch on.
 */
using GameOverlay;
using System.Collections.Generic;
using System;
using SimpleJSON;

namespace SyncMultiplayer {
    public class SubroomInfo {
        /// <summary>
        /// Used both as the window for gathering players before launch (GetLiveTime) and as the
        /// default raceTime until a real race duration is assigned.
        /// </summary>
        public const float ROOM_LIVE_TIME = 60.0f;
        public const float ROOM_RACE_IGNITION_TIME = 5.0f;
        public const float ROOM_TANDEM_IGNITION_TIME = 7.0f;
        public const float ROOM_WAIT_RESULT_TIME = 5.0f;
        public string id;
        public string version = "1";
        public PlayerId creatorId;
        public float createTime;
        public float launchTime;
        public SubroomState state;
        public SubroomSettings settings;
        /// <summary>
        /// Membership is the key set of this map; the value is the player's filtered nickname with
        /// platform icon, which GetFilteredNickName may refresh when it is empty.
        /// </summary>
        public Dictionary<PlayerId, string> players = new Dictionary<PlayerId, string>();
        /// <summary>
        /// IsAllPlayersReady compares only counts, so RemovePlayer drops an id from this set
        /// together with players to keep the two in step.
        /// </summary>
        public HashSet<PlayerId> readyToStartPlayers = new HashSet<PlayerId>();
        public DisqualifyReason disqualifyReason;
        public TandemState tandemState;
        [JsonIgnore]
        public IReadOnlyCollection<PlayerId> playersIds { get { return players.Keys; } }
        [JsonIgnore]
        public IReadOnlyCollection<String> playersNames { get { return players.Values; } }
        [JsonIgnore]
        public int playersCount { get { return players.Count; } }
        [JsonIgnore]
        public int validatedTimedOut;
        [JsonIgnore]
        public float raceTime = ROOM_LIVE_TIME;
        [JsonIgnore]
        public Dictionary<PlayerId, SubroomInfoRaceResult> roomResults = new Dictionary<PlayerId, SubroomInfoRaceResult>();
        [JsonIgnore]
        public int resultsCount { get { return roomResults.Count; } }
        [JsonIgnore]
        public List<ValidatedRoomResult> validatedResults = new List<ValidatedRoomResult>();
        [JsonIgnore]
        public HashSet<NetworkPlayer> runtimePlayers = new HashSet<NetworkPlayer>();
        [JsonIgnore]
        public PlayerId tandemLeadId;
        /// <summary>
        /// Start order of player ids; index in this list selects the grid slot in
        /// PlaceLocalPlayerAtStart.
        /// </summary>
        [JsonIgnore]
        public List<PlayerId> positions = new List<PlayerId>();

        /// <summary>
        /// Fills only createTime and a default settings object; id, creatorId and the player
        /// collections stay unset or empty.
        /// </summary>
        public SubroomInfo() {
            createTime = UnityEngine.Time.unscaledTime;
            settings = new SubroomSettings();
        }

        /// <summary>
        /// The new room gets a fresh GUID id and the local player as creator, added and marked
        /// ready, so it starts with one ready member.
        /// </summary>
        public SubroomInfo(SubroomSettings settings) {
            var thisGamer = NetworkController.InstanceGame.LocalPlayer;
            createTime = UnityEngine.Time.unscaledTime;
            this.settings = settings;
            id = Guid.NewGuid().ToString();
            creatorId = thisGamer.PlayerId;
            AddPlayer(thisGamer);
            AddPlayerIsReady(creatorId);
        }

        /// <summary>
        /// Count comparison only: a stored result from a player who has since been removed still
        /// counts toward resultsCount.
        /// </summary>
        public bool HasAllPlayersResult() {
            return resultsCount == playersCount;
        }

        public bool IsFullRoom() {
            return playersCount == settingsPlayersCount;
        }

        public bool IsAllPlayersReady() {
            return readyToStartPlayers.Count == playersCount;
        }

        /// <summary>
        /// Linear scan of runtimePlayers by id; returns null when no such runtime player is
        /// present.
        /// </summary>
        public NetworkPlayer GetRuntimePlayer(PlayerId playerId) {
            foreach (var pid in runtimePlayers) {
                if(pid.PlayerId == playerId) {
                    return pid;
                }
            }
            return null;
        }

        /// <summary>
        /// Writing the nickname entry is what adds the player to players; runtimePlayers is not
        /// touched here.
        /// </summary>
        public void AddPlayer(NetworkPlayer player) {
            player.attachedRoom = this;
            UpdatePlayerNickName(player);
        }

        public void AddPlayerIsReady(PlayerId playerId) {
            readyToStartPlayers.Add(playerId);
        }

        public void UpdateRuntimePlayersNickName() {
            foreach (var pid in runtimePlayers) {
                UpdatePlayerNickName(pid);
            }
        }

        public void UpdatePlayerNickName(NetworkPlayer player) {
            players[player.PlayerId] = player.FilteredNickNameWithPlatformIcon; 
        }

        /// <summary>
        /// The back-reference is cleared only when it points to this room, so a player already
        /// attached elsewhere keeps that link.
        /// </summary>
        public void RemovePlayer(NetworkPlayer player) {
            if(player.attachedRoom == this) {
                player.attachedRoom = null;
            }
            var id = player.PlayerId;
            players.Remove(id);
            readyToStartPlayers.Remove(id);
        }

        /// <summary>
        /// Picks the member with the smallest uid other than ignored; for uids 7, 3 and 9 with 3
        /// ignored the result is 7. Returns false when no other member exists.
        /// </summary>
        public bool GetNextCreatorPlayer(out PlayerId result, PlayerId ignored) {
            ulong least = UInt64.MaxValue;
            result = PlayerId.Invalid;
            foreach (var pid in this.playersIds) {
                if (pid != ignored && pid.uid < least) {
                    result = pid;
                    least = pid.uid;
                }
            }
            return result != PlayerId.Invalid;
        }
        
        public bool ContainsPlayer(NetworkPlayer player) {
            return players.ContainsKey(player.PlayerId);
        }
        
        public void AddResult(NetworkPlayer player, SubroomInfoRaceResult result) {
            AddResult(player.PlayerId, result);
        }

        public void AddResult(PlayerId playerId, SubroomInfoRaceResult result) {
            roomResults[playerId] = result;
        }

        public bool ContainsResult(NetworkPlayer player) {
            return ContainsResult(player.PlayerId);
        }

        public bool ContainsResult(PlayerId playerId) {
            return roomResults.ContainsKey(playerId);
        }

        public bool TryGetResult(PlayerId playerId, out SubroomInfoRaceResult result) {
            return roomResults.TryGetValue(playerId, out result);
        }

        public void ClearResults() {
            roomResults.Clear();
        }

        public void ResultsForEach(Action<PlayerId, SubroomInfoRaceResult> action) {
            foreach (var pair in roomResults) {
                action(pair.Key, pair.Value);
            }
        }

        public void PlayersForEach(Action<PlayerId, String> action) {
            foreach(var pair in players) {
                action(pair.Key, pair.Value);
            }
        }


        /// <summary>
        /// For an unknown id TryGetValue sets fn to null, so null is returned; a known but empty
        /// name is refreshed from the runtime player and written back to the cache.
        /// </summary>
        public String GetFilteredNickName(PlayerId playerId) {
            string fn = string.Empty;
            if(players.TryGetValue(playerId, out fn) && string.IsNullOrEmpty(fn)) {
                var runtime = GetRuntimePlayer(playerId);
                if(runtime != null) {
                    fn = runtime.FilteredNickNameWithPlatformIcon;
                    players[runtime.PlayerId] = fn;
                }
            }
            return fn;
        }

        public float GetLiveTimeBound() {
            return ROOM_LIVE_TIME;
        }

        /// <summary>
        /// Before launch (launchTime is 0) this counts down createTime + 60 s; once launchTime is
        /// set it gives the time to launch and, after launch, the race time left. Example:
        /// launchTime 100, raceTime 90, now 130 gives 100 + 90 - 130 = 60. The result never drops
        /// below zero.
        /// </summary>
        public float GetLiveTime() {
            var passedTimeAfterCreating = 0.0f;
            if(launchTime > 0f) {
                passedTimeAfterCreating = launchTime - UnityEngine.Time.unscaledTime;
                if(passedTimeAfterCreating < 0f) {
                    passedTimeAfterCreating = launchTime + raceTime - UnityEngine.Time.unscaledTime;
                }
            } else {
                passedTimeAfterCreating = createTime + ROOM_LIVE_TIME - UnityEngine.Time.unscaledTime;
            }
            return passedTimeAfterCreating > 0f ? passedTimeAfterCreating : 0f;
        }

        /// <summary>
        /// Works on a copy of validatedResults, then appends every member with no validated entry,
        /// in ascending uid order, as a zero-point TimedOut result.
        /// </summary>
        public List<ValidatedRoomResult> GetAllPlayersValidatedResult() {
            var sortedPlayers = new List<PlayerId>(playersIds);
            sortedPlayers.Sort((x, y) => x.uid.CompareTo(y.uid));
            var results = new List<ValidatedRoomResult>(this.validatedResults);
            foreach(var playerId in sortedPlayers) {
                if(results.Find(x => x.playerId == playerId) == null) {
                    results.Add(new ValidatedRoomResult(playerId, new SubroomInfoRaceResult(0, DisqualifyReason.TimedOut)));
                }
            }
            return results;
        }

        [JsonIgnore]
        public SubroomMode subroomMode { get { return settings.subroomMode; } }

        [JsonIgnore]
        public SubroomFlags subroomFlags { get { return settings.xdsFlags;  } }

        [JsonIgnore]
        public string pointName { get { return settings.pointName; } }

        [JsonIgnore]
        public int settingsPlayersCount { get { return settings.playersCount; } }
    }

    public static class SubroomModeExtension {
        /// <summary>
        /// The cl_allowselfchallenge console flag overrides the mode check and allows a one-player
        /// room in every mode.
        /// </summary>
        public static bool AllowedSelfChallenge(this SubroomMode mode) {
            if (GameConsole.Bool["cl_allowselfchallenge"]) {
                return true;
            }
            switch (mode) {
            case SubroomMode.TimeAttack:
            case SubroomMode.Challenge:
            case SubroomMode.ClippingDuel:
            case SubroomMode.XDS:
                return true;
            }
            return false;
        }
        /// <summary>
        /// True only for ClippingDuel, Tandem and TandemXDS.
        /// </summary>
        public static bool DisableMoreTwoChallenge(this SubroomMode mode) {
            switch (mode) {
            case SubroomMode.ClippingDuel:
            case SubroomMode.Tandem:
            case SubroomMode.TandemXDS:
                return true;
            }
            return false;
        }

        public static bool IsTime(this SubroomMode subroomMode) {
            return subroomMode == SubroomMode.TimeAttack;
        }

        public static bool IsXDS(this SubroomMode subroomMode) {
            return subroomMode == SubroomMode.XDS || subroomMode == SubroomMode.TandemXDS;
        }

        public static bool IsTandem(this SubroomMode subroomMode) {
            return subroomMode == SubroomMode.Tandem || subroomMode == SubroomMode.TandemXDS;
        }
    }
}
