/*
 * Drives one sub-room through its states once per frame in Update: WaitingPlayers, WaitingStart,
 * Race, WaitingResults and Finished, after which the room is destroyed through
 * NetGameSubroomsSystem. The creator starts the race through SelfStartRaceInvoke; StartRace places
 * the local car and subscribes to checkpoint events when the local player races. The local race
 * ends on lap completion or disqualification through OnRaceEnd, which records and reports the
 * result; other players' results arrive through ReceiveResult, and FinalizeRace validates and
 * sorts all of them. Every state change goes through ChangeSubroomState, which raises
 * OnChangeSubroomState and refreshes camera tracks. The subclasses replace the result calculation
 * and car preparation for each mode.
 */
using GameOverlay;
using System;
using System.Collections.Generic;
using PelvaLixDriftSpec;
using ArrayExtension;
using UnityEngine;

namespace SyncMultiplayer {
    public abstract class SubroomController {

        /// <summary>
        /// Arguments are (new state, previous state).
        /// </summary>
        public event Action<SubroomState, SubroomState> OnChangeSubroomState;

        public SubroomInfo room { get; private set; }

        protected NetworkGame m_game;

        protected NetGameSubroomsSystem m_system;

        public NetworkPlayer selfPlayer {
            get { return m_game.LocalPlayer; }
        }

        public bool isSelfCreator {
            get { return selfPlayer.PlayerId == room.creatorId; }
        }

        /// <summary>
        /// When false the local player only watches this room: car handling, countdown display,
        /// stats and checkpoint subscriptions are skipped.
        /// </summary>
        public bool iPlayInThisRoom;

        /// <summary>
        /// Set to WAITING_START_TIMER_CAP whenever the room enters WaitingStart or
        /// WaitingSecondRace; Update destroys the room if it reaches zero before the race starts.
        /// </summary>
        protected float m_waitingStartTimer;

        protected const float WAITING_START_TIMER_CAP = 5f;

        /// <summary>
        /// Null until set; while it is null StartRace places the local player at the start and
        /// takes the duration from the track, so setting it beforehand skips that placement.
        /// </summary>
        protected float? m_raceDuration;

        public float raceDuration {
            set { this.m_raceDuration = value; }
        }

        /// <summary>
        /// The handlers are subscribed here, so OnChangeSubroomState always has at least one
        /// subscriber when ChangeSubroomState invokes it.
        /// </summary>
        public SubroomController(SubroomInfo roomInfo, NetGameSubroomsSystem system, NetworkGame game) {
            room = roomInfo;
            m_game = game;
            m_system = system;
            OnCountdownOver += OnCountdownOverHandler;
            OnChangeSubroomState += OnChangeSubroomStateHandler;
        }

        public Action OnCountdownOver;

        void OnCountdownOverHandler() {
            ResetSplinePositionForCars();
        }

        public virtual void Release(bool releaseCar) {
            UnsubscribeChekpoints();
            if (releaseCar) {
                ReleaseCar(this.selfPlayer?.userCar);
            }
            OnCountdownOver -= OnCountdownOverHandler;
        }

        private bool m_smokeCleared;

        /// <summary>
        /// Returns false without raising the event when the state is unchanged. Resetting
        /// m_smokeCleared lets ClearSmokeOnAllCars run once more in the new state.
        /// </summary>
        protected bool ChangeSubroomState(SubroomState state) {
            if(room.state == state) {
                return false;
            }
            m_smokeCleared = false;
            var previousState = room.state;
            room.state = state;
            OnChangeSubroomState.Invoke(state, previousState);
            foreach (var p in this.room.runtimePlayers) {
                m_system.CameraUpdateNetworkTrack(this.room, p);
            }
            return true;
        }

        protected virtual void OnChangeSubroomStateHandler(SubroomState newState, SubroomState prevState) {
            if (newState == SubroomState.WaitingStart || newState == SubroomState.WaitingSecondRace) {
                m_waitingStartTimer = WAITING_START_TIMER_CAP;
            }
        }

        private SyncNetFreerideRaceModeState m_raceState;

        protected SyncNetFreerideRaceModeState raceState {
            get {
                // A cached value that tests false is looked up again on the next access, so this
                // stays unset until the current main state is a SyncNetFreerideRaceModeState.
                if (!m_raceState) {
                    m_raceState = States.mainCurrent as SyncNetFreerideRaceModeState;
                }
                return m_raceState;
            }
        }

        /// <summary>
        /// Outside Race, PrecombatLeft is called on the local car every frame before the per-state
        /// handling below.
        /// </summary>
        public virtual void Update() {
            var userCar = selfPlayer.userCar;
            if (this.room.state != SubroomState.Race) {
                if (userCar != null) {
                    userCar.engineController.PrecombatLeft();
                }
            }
            switch (room.state) {
            case SubroomState.WaitingPlayers:
                // Only the creator informs players who have not yet been told about the room's
                // spawn.
                if (isSelfCreator) {
                    m_system.UpdateNotInformedPlayers_RoomSpawn();
                }
                if (room.IsFullRoom()) {
                    if (iPlayInThisRoom && selfPlayer.userCar) {
                        selfPlayer.userCar.lockState = true;
                    }
                    ChangeSubroomState(SubroomState.WaitingStart);
                } else if (room.GetLiveTime() == 0f) {
                    if (room.playersCount < 1 || (room.playersCount == 1 && !room.subroomMode.AllowedSelfChallenge())) {
                        // Only the creator destroys the room through the system and reports the
                        // cancellation; other clients just drop their local copy.
                        if (isSelfCreator) {
                            m_system.DestroyRoom(room);
                            AnalyticsService.MultiplayerRoomCanceled();
                            GameLog.Print(AlertLevel.Notify, "Multiplayer", "Room destroyed by no players");
                        } else {
                            m_system.InternalDestroyRoom(room);
                        }
                    } else {
                        if (iPlayInThisRoom && selfPlayer.userCar) {
                            selfPlayer.userCar.lockState = true;
                        }
                        ChangeSubroomState(SubroomState.WaitingStart);
                    }
                }
                if (iPlayInThisRoom) {
                    ClearSmokeOnAllCars();
                }
                break;
            case SubroomState.WaitingStart:
                // Leaves WaitingStart in one of three ways: the creator starts once everyone is
                // ready, the 5 s timer runs out and the room is destroyed, or StartRace switches
                // the state to Race.
                if (room.playersCount <= 1 && !room.subroomMode.AllowedSelfChallenge()) {
                    m_system.InternalDestroyRoom(room);
                } else if (isSelfCreator && room.IsAllPlayersReady()) {
                    SelfStartRaceInvoke();
                } else if (m_waitingStartTimer > 0f) {
                    m_waitingStartTimer -= Time.unscaledDeltaTime;
                } else {
                    m_system.InternalDestroyRoom(room);
                }
                break;
            case SubroomState.Race:
                if (iPlayInThisRoom) {
                    ClearSmokeOnAllCars();
                    // While the car is still locked, the counter shows whole seconds to launch
                    // plus one, so a launch 2.3 s away shows 3. Once launchTime passes, the car is
                    // unlocked and OnCountdownOver fires; because lockState is then false, this
                    // happens only once.
                    if (userCar != null && userCar.lockState) {
                        userCar.engineController.StartEnginePrecombat();
                        var timerDelta = 0;
                        if (Time.unscaledTime > this.room.launchTime) {
                            userCar.lockState = false;
                            OnCountdownOver.SafeCall();
                        } else {
                            timerDelta = (int)Mathf.Max(0, this.room.launchTime - Time.unscaledTime) + 1;
                        }
                        var hideTimerLabel = true;
                        if (userCar != null) {
                            hideTimerLabel = userCar.lockedByCamera;
                        }
                        if (this.raceState) {
                            // -1 is passed to hide the label while the car is locked by the
                            // camera.
                            this.raceState.ShowCountDown(!hideTimerLabel ? timerDelta : -1);
                        }
                    }
                    // Past launchTime + raceTime the local player disqualifies itself as TimedOut,
                    // which ends its race through OnRaceEnd.
                    if (Time.unscaledTime > this.room.launchTime + this.room.raceTime) {
                        DisqualifyYourself(DisqualifyReason.TimedOut);
                    }
                } else {
                    // A non-racing client moves to WaitingResults at once, except in championship
                    // mode, where it first shows the countdown until launch.
                    if (m_system.isChampionshipMode) {
                        var timerDelta = 0;
                        if (Time.unscaledTime < this.room.launchTime) {
                            timerDelta = (int)Mathf.Max(0, this.room.launchTime - Time.unscaledTime) + 1;

                        }
                        if (this.raceState) {
                            this.raceState.ShowCountDown(timerDelta);
                        }
                        if (timerDelta > 0) {
                            break;
                        }
                    }
                    ChangeSubroomState(SubroomState.WaitingResults);
                }
                break;
            case SubroomState.WaitingResults:
                // Finalizes as soon as every member has a result, or 5 s after the race time ends;
                // with launchTime 100 and raceTime 60 that is any time after 165.
                if (room.HasAllPlayersResult()) {
                    GameLog.Print(AlertLevel.Notify, "Multiplayer", "Race results: ");
                    room.ResultsForEach((PlayerId playerId, SubroomInfoRaceResult result) => GameLog.Print(AlertLevel.Notify, "Multiplayer", $"---- {room.GetFilteredNickName(playerId)} => {result.asString}"));
                    FinalizeRace();
                } else if (Time.unscaledTime > room.launchTime + room.raceTime + 5f) {
                    GameLog.Print(AlertLevel.Notify, "Multiplayer", "Race> ignore results, timed out");
                    FinalizeRace();
                }
                break;
            case SubroomState.Finished:
                // Stats are sent before the room is destroyed, because SendStats reads
                // room.validatedResults.
                if (iPlayInThisRoom) {
                    SendStats();
                }
                GameLog.Print(AlertLevel.Notify, "Multiplayer", "Room destroyed by finish");
                m_system.InternalDestroyRoom(room);
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Runs at most once per state, because ChangeSubroomState resets m_smokeCleared.
        /// </summary>
        private void ClearSmokeOnAllCars() {
            if (room?.runtimePlayers != null && !m_smokeCleared) {
                foreach(var player in room.runtimePlayers) {
                    if(player == null || player.userCar == null) {
                        continue;
                    }
                    player.userCar.ClearSmoke();
                }
                m_smokeCleared = true;
            }
        }

        /// <summary>
        /// The creator sets launch 5 s ahead, shuffles the start order and sends both to the other
        /// players.
        /// </summary>
        protected void SelfStartRaceInvoke() {
            ChangeSubroomState(SubroomState.Race);
            room.launchTime = Time.unscaledTime + SubroomInfo.ROOM_RACE_IGNITION_TIME;
            InitStartPositions();
            m_system.SEND_RoomStartRace(room);
            GameLog.Print(AlertLevel.Notify, "Multiplayer", "RaceStart> ignition!");
            AnalyticsService.MultiplayerRoomStarted();
        }

        /// <summary>
        /// Index 0 of validatedResults is the winner, because OnValidateResult sorts by descending
        /// sortOrder. Friend stats are counted once for each result whose player is a friend.
        /// </summary>
        void SendStats() {
            if (room.validatedResults.Count == 0) {
                return;
            }
            if (selfPlayer == null) {
                return;
            }
            if (room.validatedResults[0].playerId == selfPlayer.PlayerId) {
                StatsManager.AddToStat(StatsManager.EStats.MpWins, 1);
                bool isWinterTrack = StatsManager.IsWinterfallTrackActive();
                if (room.subroomMode == SubroomMode.ClippingDuel && isWinterTrack) {
                    StatsManager.IncStat(StatsManager.EStats.WeatherHindrance);
                }
                if (isWinterTrack) {
                    StatsManager.IncStat(StatsManager.EStats.QuantityQuality);
                }
                room.ResultsForEach((PlayerId playerId, SubroomInfoRaceResult result) => {
                    if (Overlay.instance.IsFriend(playerId)) {
                        StatsManager.IncStat(StatsManager.EStats.MpFriendWins);
                        ActivityFeedService.ProcessStory(ActivityFeedService.StoryType.MPWonRaceVsFriend, null);
                    }
                });
            }
        }

        void OnCheckPoint(RaceCar car, int lap, int checkpoint) {
            if (!iPlayInThisRoom) {
                return;
            }
            var userCar = selfPlayer.userCar;
            if (userCar != car) {
                return;
            }
            // Traction control on the local car is switched off when checkpoint 0 is reached.
            if(checkpoint == 0) {
                userCar.useTC = false;
            }

        }

        /// <summary>
        /// Lap-completion handler for the local car; also reached through ForceRaceEnd. The car is
        /// released before the state check, so it is unlocked even when the race has already ended.
        /// Only during Race does it record and report the result and then move to WaitingResults.
        /// </summary>
        protected void OnRaceEnd(RaceCar car, int lap, float lapTime, bool isPersonalBestLap, bool isAbsoluteBestLap) {
            if (!iPlayInThisRoom) {
                return;
            }
            var userCar = selfPlayer.userCar;
            if (selfPlayer.userCar != car) {
                return;
            }
            ReleaseCar(userCar);
            if (room.state != SubroomState.Race) {
                return;
            }
            ChangeSubroomState(SubroomState.WaitingResults);
            var result = CalcSelfRaceResult();
            ReceiveResult(selfPlayer, result);
            OnSelfFinished(result);
            m_system.LocalFinished(room, result);
            if (this.raceState) {
                this.raceState.SetupTimeLimit(0);
                this.raceState.driftController.ResetClippingQueues();
                this.raceState.driftController.allowRepeatDrift = true;
                UnsubscribeChekpoints();
            }
        }

        protected void ShowRaceFinish(DisqualifyReason roomRsn) {
            if (!raceState) {
                return;
            }

            // TimedOut shows the finish screen with an empty key. Other reasons build a localized
            // key from the lowercased name of room.disqualifyReason.
            if (!roomRsn.IsEmpty()) {

                if(roomRsn == DisqualifyReason.TimedOut) {
                    raceState.ShowRaceFinish(string.Empty, true);
                    return;
                }

                var key = LocalizationKeys.xds_rsn_.AddLocalized(room.disqualifyReason.ToString().ToLower());
                raceState.ShowRaceFinish(key, true);
            }
            else {
                raceState.ShowRaceFinish("", false);
            }

        }
        
        void UnsubscribeChekpoints() {
            if (raceState == null)
                return;
            var cpManager = raceState.checkpointManager;
            cpManager.OnLapCompleted -= OnRaceEnd;
            cpManager.OnCheckpointReached -= OnCheckPoint;
        }

        void SubscribeChekpoints() {
            if (raceState == null)
                return;
            // Removing the handlers first prevents them being attached twice, which would run
            // OnRaceEnd twice per lap.
            UnsubscribeChekpoints();
            var cpManager = raceState.checkpointManager;
            cpManager.OnLapCompleted += OnRaceEnd;
            cpManager.OnCheckpointReached += OnCheckPoint;
        }

        protected virtual void OnSelfFinished(SubroomInfoRaceResult result) {
            ShowRaceFinish(this.room.disqualifyReason);
        }

        /// <summary>
        /// Subclasses can veto finalization; the post-race car cleanup in FinalizeRace runs even
        /// then.
        /// </summary>
        protected virtual bool TryFinalizeRace() {
            return true;
        }
        protected virtual void OnFinalizeRace() {
            ChangeSubroomState(SubroomState.Finished);
        }

        protected void FinalizeRace() {
            if (TryFinalizeRace()) {
                UpdateValidatedResults();
                OnFinalizeRace();
                m_system.InvokeSubroomOperation(room, SubroomOperation.RaceResult);
            }
            if (iPlayInThisRoom) {
                if (this.raceState) {
                    this.raceState.StopDrift();
                }
                var userCar = this.selfPlayer.userCar;
                if (userCar) {
                    userCar.useTC = false;
                    userCar.lockState = false;
                }
            }
        }

        /// <summary>
        /// Unfinished results only increase validatedTimedOut; finished ones are added and then
        /// sorted by descending sortOrder.
        /// </summary>
        protected virtual void OnValidateResult() {
            this.room.ResultsForEach((playerId, result) => {
                if (result.isFinished == false) {
                    this.room.validatedTimedOut++;
                } else {
                    this.room.validatedResults.Add(new ValidatedRoomResult(playerId, result));
                }
            });
            this.room.validatedResults.Sort((lhs, rhs) => -lhs.result.sortOrder.CompareTo(rhs.result.sortOrder));
        }

        protected void UpdateValidatedResults() {
            // Clearing first keeps repeated finalization from adding duplicate entries.
            this.room.validatedTimedOut = 0;
            this.room.validatedResults.Clear();
            OnValidateResult();
        }

        protected virtual void InitStartPositions() {
            this.room.positions.Clear();
            this.room.positions.AddRange(this.room.playersIds);
            // Random start order; the creator sends it to the other players in SEND_RoomStartRace.
            this.room.positions.Shuffle();
        }

        protected virtual void PrepareCarBeforeStarting(RaceCar userCar) {
            if (userCar) {
                userCar.useTC = false;
                userCar.lockState = true;
                // Reverse gear stays disabled until 3 s after launch.
                userCar.disableRGearTime = room.launchTime + 3;
                userCar.positionOnSpline.SetDirty();
            }
        }

        protected virtual void PrepareRoomBeforeStarting() {
            if (iPlayInThisRoom && this.raceState) {
                this.raceState.SetupTandemLead(null);
            }
            room.tandemLeadId = PlayerId.Invalid;
        }

        /// <summary>
        /// Resets disqualification and results, and takes the given positions list as the room's
        /// own. A client that is not racing asks the system to destroy its view of the room.
        /// PrepareRoomBeforeStarting runs in both cases.
        /// </summary>
        public virtual void StartRace(float startTime, List<PlayerId> positions) {
            ChangeSubroomState(SubroomState.Race);
            room.launchTime = startTime;
            room.disqualifyReason = DisqualifyReason.Unknown;
            room.positions = positions;
            room.ClearResults();
            if (iPlayInThisRoom) {
                CameraSwitch.instance.SetCar(PlayerCarControl.instance.car, false);
                foreach (var pair in room.runtimePlayers) {
                    if (pair.userCar != null) {
                        pair.userCar.positionOnSpline.SetDirty();
                        pair.userCar.pelvaLix.ResetTransmission();
                        pair.userCar.pelvaLix.gear = 1;
                    }
                }
                SoundController.Play2DUISoundIfFits(SoundSample.MPSubraceReady, room.launchTime + 2);
                SoundController.PlayMusic(JukeBox.MusicSignal.Subrace);
                var settings = m_game.baseModel.GetSingle<DB.Meta.GlobalGameSettings>();
                // The cast truncates, for example mp_challengeStart 10 times goldEFactor 1.25
                // gives 12.
                int addXp = (int)(settings.expSettings.mp_challengeStart * settings.goldEFactor);
                m_game.stats.xp += addXp;
                m_game.prefs.playerProfile.exp += addXp;
                GameLog.Print(AlertLevel.Notify, "PlayerProfile", $"(exp) challenge start, exp is {addXp.ToString()}");
                if (!m_raceDuration.HasValue) {
                    PlaceLocalPlayerAtStart(out float raceDuration);
                    m_raceDuration = raceDuration;
                }
                room.raceTime = m_raceDuration.Value;
                m_system.InvokeSubroomOperation(room, SubroomOperation.StartRace);
                if (raceState) {
                    PrepareCarBeforeStarting(selfPlayer.userCar);
                    // Set to int.MaxValue here and back to 0 in OnRaceEnd once the local race
                    // ends.
                    raceState.SetupTimeLimit(int.MaxValue);
                    SubscribeChekpoints();
                }
            } else {
                m_system.InvokeSubroomOperation(room, SubroomOperation.Destroy);
            }
            PrepareRoomBeforeStarting();
        }

        /// <summary>
        /// The base result uses the local player's drift points.
        /// </summary>
        protected virtual SubroomInfoRaceResult CalcSelfRaceResult() {
            return new SubroomInfoRaceResult(selfPlayer.points.driftPoints, room.disqualifyReason);
        }

        void ResetSplinePositionForCars() {
            foreach (var pair in room.runtimePlayers) {
                if (pair == null || pair.userCar == null || pair.userCar.positionOnSpline == null) {
                    GameLog.Print(AlertLevel.Error, "Multiplayer", $"Unable to set player '{pair}' on spline!");
                } else {
                    pair.userCar.positionOnSpline.SetDirty();
                }
            }
        }

        /// <summary>
        /// Only acts during Race; it ends the race through the same OnRaceEnd path as a completed
        /// lap.
        /// </summary>
        public virtual void DisqualifyYourself(DisqualifyReason reason) {
            if (room.state != SubroomState.Race)
                return;
            room.disqualifyReason = reason;
            GameLog.Print(AlertLevel.Notify, "Multiplayer", $"Race> stop by disqualify - reason: {reason}");
            ForceRaceEnd();
        }

        public void ForceRaceEnd() {
            if (selfPlayer != null) {
                // Passing the player's own car lets OnRaceEnd's car check pass.
                OnRaceEnd(selfPlayer.userCar, 0, 0, false, false);
            }
        }

        /// <summary>
        /// The result is always stored, so HasAllPlayersResult counts it; the hook runs only for a
        /// racing client.
        /// </summary>
        public void ReceiveResult(NetworkPlayer sender, SubroomInfoRaceResult result) {
            room.AddResult(sender, result);
            if (iPlayInThisRoom) {
                OnReceiveResult(sender.PlayerId, result);
            }
        }

        protected virtual void OnReceiveResult(PlayerId senderPlayerId, SubroomInfoRaceResult result) {

        }

        protected virtual void ReleaseCar(RaceCar car) {
            if (car) {
                car.useTC = false;
                car.lockState = false;
                car.positionOnSpline.SetDirty();
            }
        }

        protected void PlaceLocalPlayerAtStart(out float raceDuration) {
            raceDuration = NetworkSubraceDescriptor.DefaultRaceDuration;
            var pos = this.room.positions;
            // A player missing from positions falls back to slot 0.
            var posIdx = Mathf.Max(0, pos.IndexOf(selfPlayer.PlayerId));
            var mode = this.room.subroomMode;

            // In tandem modes only slot 1 gets an authoritative pose; in all other modes every
            // slot does.
            bool authoritativePose = !mode.IsTandem() || posIdx == 1;

            // The fourth argument is true only for the last slot when it is even; with 3 players
            // slot 2 qualifies, while with 2 players no slot does.
            var descriptor = selfPlayer.Restart(this.room.pointName, posIdx, posIdx % 2 == 0 && posIdx >= pos.Count - 1, mode.IsXDS(), authoritativePose, false);
            if (descriptor != null) {
                raceDuration = descriptor.raceTime;
            }
            m_game.OnLocalPlayerPlacedOnTrack();
        }
    }

    public class XDSSubroomController : SubroomController {

        public XDSSubroomController(SubroomInfo roomInfo, NetGameSubroomsSystem system, NetworkGame game) : base(roomInfo, system, game) { }

        /// <summary>
        /// The XDS result is built from the XDS UI controller; with a null room the default
        /// DisqualifyReason is used.
        /// </summary>
        protected override SubroomInfoRaceResult CalcSelfRaceResult() {

            var controller = UIXDSInfoContext.instance.controller;

            return new SubroomInfoRaceResult(controller, room?.disqualifyReason ?? default(DisqualifyReason), false);

        }

        protected override void OnSelfFinished(SubroomInfoRaceResult result) {
            UIXDSInfoContext.instance.HoldResult();
            base.OnSelfFinished(result);
        }

        protected override void PrepareCarBeforeStarting(RaceCar userCar) {
            base.PrepareCarBeforeStarting(userCar);
            if (userCar) {
                userCar.useTC = userCar.prefs.carSettings.GetTCForXDS(userCar.metaInfo.id);
            }
        }

        public override void StartRace(float startTime, List<PlayerId> positions) {
            if (iPlayInThisRoom) {
                // The XDS UI is given the seconds remaining until startTime before the base class
                // switches state.
                UIXDSInfoContext.instance.PrepareForStart(startTime - Time.unscaledTime);
            }
            base.StartRace(startTime, positions);
        }
    }

    public class TimeAttackSubroomController : SubroomController {
        public TimeAttackSubroomController(SubroomInfo roomInfo, NetGameSubroomsSystem system, NetworkGame game) : base(roomInfo, system, game) { }

        /// <summary>
        /// The result is penalty time plus the current lap time, with each missing part counted as
        /// 0.
        /// </summary>
        protected override SubroomInfoRaceResult CalcSelfRaceResult() {
            float points = 0.0f;
            if (raceState) {
                points = raceState.currentPenaltyTime ?? 0.0f;
                points += raceState.currentLapTime.HasValue ? raceState.currentLapTime.Value : 0.0f;
            }
            return new SubroomInfoRaceResult(points, room.disqualifyReason);
        }
    }

    /// <summary>
    /// Uses the base drift-points result unchanged.
    /// </summary>
    public class ChallengeSubroomController : SubroomController {
        public ChallengeSubroomController(SubroomInfo roomInfo, NetGameSubroomsSystem system, NetworkGame game) : base(roomInfo, system, game) { }
    }

    /// <summary>
    /// Uses the base behaviour unchanged.
    /// </summary>
    public class ClippingDuelSubroomController : SubroomController {
        public ClippingDuelSubroomController(SubroomInfo roomInfo, NetGameSubroomsSystem system, NetworkGame game) : base(roomInfo, system, game) { }
    }
}
