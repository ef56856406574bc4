/*
 * Adds the drift tandem mode on top of the two-race tandem flow, scoring each run with the drift
 * controller's breakdown and settling the winner from both players' lead and chase runs. Results
 * received during a race can end it, discard the local drift score or disqualify the local player,
 * depending on who was disqualified and whether collisions count. OnValidateResult fills missing
 * results, moves chaser-caused disqualifications onto the chaser and either ranks the pair or
 * leaves validatedResults empty. OnFinalizeRace turns an empty list into a fresh first race after
 * 10 seconds. While racing, a coroutine watches the local connection and disqualifies on a very
 * bad one.
 */
using System.Collections;
using System.Collections.Generic;
using PelvaLixCore.ExtraProject;
using GameOverlay;
using UnityEngine;

namespace SyncMultiplayer
{
    public static class DisqualifyReasonExtension
    {
        /// <summary>
        /// Reasons OnValidateResult blames on the chaser, moving them from a leader's run to the
        /// opponent's chase run.
        /// </summary>
        public static bool IsChaserGuilty(this DisqualifyReason reason)
        {
            return reason == DisqualifyReason.Overtaking || reason == DisqualifyReason.ChaserCarCollide || reason == DisqualifyReason.RaceStopped;
        }
        /// <summary>
        /// Unknown is the value for no disqualification throughout.
        /// </summary>
        public static bool IsEmpty(this DisqualifyReason reason)
        {
            return reason == DisqualifyReason.Unknown;
        }
    }
    
    public class TandemXDSSubroomController : TandemSubroomController
    {
        private Coroutine m_badConnectionDQCoroutine;

        /// <summary>
        /// True when collisions are not enabled for the room; blame moves between players only when
        /// it is false.
        /// </summary>
        public bool isSafeMode => !room.subroomFlags.HasFlag(SubroomFlags.XDSCollide); 

        public TandemXDSSubroomController(SubroomInfo roomInfo, NetGameSubroomsSystem system, NetworkGame game) : base(roomInfo, system, game)
        {
        }

        protected override SubroomInfoRaceResult CalcSelfRaceResult()
        {
            var isSelfFirstPlayer = selfPlayer.PlayerId == room.tandemLeadId;
            // The second race combines with the stored first result; otherwise, including a
            // missing first result, only the current run is recorded.
            if (room.tandemState == TandemState.SecondRace && m_firstResults.TryGetValue(selfPlayer.PlayerId, out var prevResult))
            {
                return prevResult.CombineWithSecondTandemRace(UIXDSInfoContext.instance.controller, room.disqualifyReason, isSelfFirstPlayer);
            }
            else
            {
                return new SubroomInfoRaceResult(UIXDSInfoContext.instance.controller, room.disqualifyReason, isSelfFirstPlayer);
            }
        }

        protected override void PrepareCarBeforeStarting(RaceCar userCar)
        {
            base.PrepareCarBeforeStarting(userCar);

            if (userCar)
            {
                userCar.useTC = userCar.prefs.carSettings.GetTCForXDS(userCar.metaInfo.id);
            }
        }

        public override void StartRace(float startTime, List<PlayerId> positions)
        {
            if (iPlayInThisRoom)
            {
                // Gives the drift UI the seconds left until the shared start time.
                UIXDSInfoContext.instance.PrepareForStart(startTime - Time.unscaledTime);
            }
            base.StartRace(startTime, positions);
        }

        /// <summary>
        /// Replaces the base handling: the result is stored, own results are ignored, and the rest
        /// depends on who sent it.
        /// </summary>
        protected override void OnReceiveResult(PlayerId senderPlayerId, SubroomInfoRaceResult result)
        {
            m_firstResults[senderPlayerId] = result;
            if (selfPlayer?.PlayerId == senderPlayerId)
            {
                return;
            }
            if (room.tandemLeadId == senderPlayerId)
            {
                if (result.disqualifyReason == DisqualifyReason.Unknown)
                {
                    return;
                }
                // A leader reporting a chaser collision puts the local chaser at fault: the local
                // score is discarded and the same reason is applied to this player.
                if (result.disqualifyReason == DisqualifyReason.ChaserCarCollide)
                {
                    UIXDSInfoContext.instance.DiscardRace(true);
                    DisqualifyYourself(result.disqualifyReason);
                }
                else
                {
                    // Any other leader disqualification ends the race with the local score kept.
                    DiscardRace(false);
                }
            }
            else if (result.disqualifyReason.IsChaserGuilty() && !isSafeMode)
            {
                DiscardRace(false);
            }
        }

        protected override void OnSelfFinished(SubroomInfoRaceResult result)
        {
            // Holding the UI result comes before any early return below.
            UIXDSInfoContext.instance.HoldResult();

            if (room.tandemLeadId == selfPlayer.PlayerId)
            {
                if (!isSafeMode)
                {
                    // As leader with collisions counting, the opponent is treated as out if this
                    // result already carries a chaser-guilty reason, or if the chaser's stored
                    // result does with any reason other than RaceStopped.
                    var left = result.disqualifyReason.IsChaserGuilty();
                    if (!left)
                    {
                        var otherSub = room.positions.Find((x) => x != room.tandemLeadId);
                        if (m_firstResults.TryGetValue(otherSub, out var res) && res.disqualifyReason.IsChaserGuilty() && res.disqualifyReason != DisqualifyReason.RaceStopped)
                        {
                            left = true;
                        }
                    }
                    if (left)
                    {
                        // Marked RaceStopped yet finished, and base.OnSelfFinished is skipped.
                        result.disqualifyReason = DisqualifyReason.RaceStopped;
                        result.isFinished = true;
                        raceState.ShowRaceFinish(LocalizationKeys.tandem_opponent_disqualified.Localized(), false);
                        return;
                    }
                }
            }
            else if (room.disqualifyReason.IsEmpty() && m_firstResults.TryGetValue(room.tandemLeadId, out var leadres) && !leadres.disqualifyReason.IsEmpty())
            {
                if (leadres.disqualifyReason.IsChaserGuilty())
                {
                    raceState.ShowRaceFinish(LocalizationKeys.tandem_race_stopped.Localized(), false);
                    return;
                }
                else
                {
                    raceState.ShowRaceFinish(LocalizationKeys.tandem_opponent_disqualified.Localized(), false);
                    return;
                }
            }
            
            base.OnSelfFinished(result);
        }

        /// <summary>
        /// Both callers in this class pass false, keeping the score; the instance check skips the
        /// UI step when there is no drift UI.
        /// </summary>
        private void DiscardRace(bool discardScore = true)
        {
            if (UIXDSInfoContext.instance)
            {
                UIXDSInfoContext.instance.DiscardRace(discardScore);
            }
            ForceRaceEnd();
        }

        protected override void OnValidateResult()
        {
            // Only participants validate; others return without touching the room.
            if (!iPlayInThisRoom)
            {
                GameLog.Print(AlertLevel.Notify, "Multiplayer", "Exiting OnValidateResult - we are not a participant of this subroom!", null);
                return;
            }
            
            DriftControllerXDS.instance.DiscardRace(true);
            
            foreach (var player in room.playersIds)
            {
                // Missing players and those marked PlayerOut get a PlayerOut result built from the
                // local drift controller, combined with their stored first result when there is
                // one.
                if (!room.TryGetResult(player, out var res) || res.disqualifyReason == DisqualifyReason.PlayerOut)
                {
                    if (m_firstResults.TryGetValue(player, out res))
                    {
                        res = res.CombineWithSecondTandemRace(DriftControllerXDS.instance, DisqualifyReason.PlayerOut, player == room.tandemLeadId);
                        room.AddResult(player, res);
                    }
                    else
                    {
                        res = new SubroomInfoRaceResult(DriftControllerXDS.instance, DisqualifyReason.PlayerOut, player == room.tandemLeadId);
                        room.AddResult(player, res);
                    }
                }
            }

            // A pair validated before the second race is handled as if it had reached it, so
            // tandemLeadId names the first race's chaser, as it would after TryFinalizeRace.
            if (room.tandemState == TandemState.FirstRace)
            {
                room.tandemState = TandemState.SecondRace;
                room.tandemLeadId = room.positions[0];
            }

            ValidatedRoomResult left = null, right = null;
            room.ResultsForEach((playerId, result) =>
            {
                var vres = new ValidatedRoomResult(playerId, result);
                // right is the player who led the second race; any other result goes to left, the
                // last one winning.
                if (playerId == room.tandemLeadId)
                {
                    right = vres;
                }
                else
                {
                    left = vres;
                }
            });

            // A lead total counts only if present and free of the + marker.
            bool TotalScoreIsValid(string totalScore)
            {
                if (string.IsNullOrEmpty(totalScore))
                {
                    return false;
                }
                return !totalScore.Contains(SubroomInfoRaceResult.XDSResultDetails.OpponentHasDQStr);
            }

            // Without both sides, no result is validated.
            if (left == null || right == null)
            {
                GameLog.Print(AlertLevel.Error, "Multiplayer", "TandemXDS - not validate result", null);
                return;
            }
            left.result.isFinished = false;
            right.result.isFinished = false;
            var rdLeft = left.result.GetXDSResultDetails();
            var rdRight = right.result.GetXDSResultDetails();
            var dqCounter = 0;
            var safeCounter = 0;

            // Left's lead run and right's chase run share a race, as do right's lead and left's
            // chase; with collisions counting, a chaser-guilty reason on a leader's run moves to
            // the opponent's chase run in that race and clears the leader.
            if (!isSafeMode)
            {
                if (rdLeft.drl.IsChaserGuilty())
                {
                    rdRight.drc = rdLeft.drl;
                    rdLeft.drl = DisqualifyReason.Unknown;
                }
                if (rdRight.drl.IsChaserGuilty())
                {
                    rdLeft.drc = rdRight.drl;
                    rdRight.drl = DisqualifyReason.Unknown;
                }
            }

            // dqCounter counts left's clean runs and safeCounter counts right's, each 0 to 2. A
            // clean run whose opponent was disqualified in the same race gets + appended to its
            // total text, and on a lead total that makes TotalScoreIsValid reject it below.
            if (rdLeft.drl == DisqualifyReason.Unknown)
            {
                dqCounter++;
                if (!isSafeMode && rdRight.drc.IsChaserGuilty())
                {
                    rdLeft.tl += SubroomInfoRaceResult.XDSResultDetails.OpponentHasDQStr;
                }
            }
            if (rdLeft.drc == DisqualifyReason.Unknown)
            {
                dqCounter++;
                if (rdRight.drl != DisqualifyReason.Unknown)
                {
                    rdLeft.tc += SubroomInfoRaceResult.XDSResultDetails.OpponentHasDQStr;
                }
            }
            if (rdRight.drl == DisqualifyReason.Unknown)
            {
                safeCounter++;
                if (!isSafeMode && rdLeft.drc.IsChaserGuilty())
                {
                    rdRight.tl += SubroomInfoRaceResult.XDSResultDetails.OpponentHasDQStr;
                }
            }
            if (rdRight.drc == DisqualifyReason.Unknown)
            {
                safeCounter++;
                if (rdLeft.drl != DisqualifyReason.Unknown)
                {
                    rdRight.tc += SubroomInfoRaceResult.XDSResultDetails.OpponentHasDQStr;
                }
            }
            // The edited copies take effect only once written back here.
            left.result.SetXDSResultDatails(rdLeft);
            right.result.SetXDSResultDatails(rdRight);

            // Equal clean-run counts are decided by points: both results are listed, best first,
            // when doNotAllowOMT is set on the current state, or when both lead runs are clean
            // with valid totals and the points differ. Otherwise nothing is added, so 150 against
            // 150 leaves validatedResults empty.
            if (dqCounter == safeCounter)
            {
                var scoreIsVaild =  rdLeft.drl == DisqualifyReason.Unknown && rdRight.drl == DisqualifyReason.Unknown
                   && TotalScoreIsValid(rdLeft.tl) && TotalScoreIsValid(rdRight.tl);
                if ((States.mainCurrent as SyncNetFreerideRaceModeState)?.doNotAllowOMT == true || (scoreIsVaild && left.result.points != right.result.points))
                {
                    left.result.isFinished = true;
                    right.result.isFinished = true;
                    room.validatedResults.Add(left);
                    room.validatedResults.Add(right);
                    room.validatedResults.Sort((lhs, rhs) => -lhs.result.sortOrder.CompareTo(rhs.result.sortOrder));
                }
            }
            else if (dqCounter > safeCounter)
            {
                left.result.isFinished = true;
                room.validatedResults.Add(left);
                room.validatedResults.Add(right);
            }
            else
            {
                right.result.isFinished = true;
                room.validatedResults.Add(right);
                room.validatedResults.Add(left);
            }
        }

        /// <summary>
        /// An empty validation with both players present restarts the pair from the first race.
        /// With LeaderRandom, LeaderCaclulated is cleared and LeaderClient is set when the current
        /// lead is the creator, LeaderCreator otherwise.
        /// </summary>
        protected override void OnFinalizeRace()
        {
            if (room.validatedResults.Count == 0 && room.runtimePlayers.Count == 2)
            {
                m_raceDuration = null;
                if (room.settings.xdsFlags.HasFlag(SubroomFlags.LeaderRandom))
                {
                    room.settings.xdsFlags &= ~SubroomFlags.LeaderCaclulated;
                    if (room.tandemLeadId == room.creatorId)
                    {
                        room.settings.xdsFlags |= SubroomFlags.LeaderClient;
                    }
                    else
                    {
                        room.settings.xdsFlags |= SubroomFlags.LeaderCreator;
                    }
                }
                room.tandemState = TandemState.FirstRace;
                // Reuses the WaitingSecondRace state, so Update's countdown and creator start
                // apply to the rerun as well.
                m_startDelay = 10;

                if (iPlayInThisRoom)
                {
                    ChangeSubroomState(SubroomState.WaitingSecondRace);
                }
                else
                {
                    room.ClearResults();
                    ChangeSubroomState(SubroomState.WaitingSecondRace);
                }
            }
            else
            {
                base.OnFinalizeRace();
            }
        }

        public override void Update()
        {
            base.Update();
            // The connection is watched only for a participant still racing without a
            // disqualification.
            if (iPlayInThisRoom && room.disqualifyReason.IsEmpty() && room.state == SubroomState.Race)
            {
                CheckConnectionState();
            }
        }

        private void CheckConnectionState()
        {
            // At most one watcher runs at a time; the handle is cleared when it ends.
            if (m_badConnectionDQCoroutine == null && selfPlayer != null)
            {
                if (selfPlayer.BadConnection || selfPlayer.VeryBadConnection)
                {
                    // With these values, the coroutine's wait and message-hide steps are skipped.
                    const float delaySec = 0f;
                    int? msgHash = null;
                    m_badConnectionDQCoroutine = TimeController.StartNow(DelayedBadConnectionDQ(delaySec, msgHash));
                }
            }
        }

        /// <summary>
        /// A merely bad connection is waited out frame by frame. Recovery or a missing player ends
        /// the watch without penalty, and only a very bad connection leads on to disqualification.
        /// </summary>
        private IEnumerator DelayedBadConnectionDQ(float delaySec, int? msgHash)
        {
            while (true)
            {
                if (selfPlayer == null || (!selfPlayer.BadConnection && !selfPlayer.VeryBadConnection))
                {
                    m_badConnectionDQCoroutine = null;
                    yield break;
                }
                if (selfPlayer.VeryBadConnection)
                {
                    break;
                }
                yield return null;
            }

            if (delaySec > 0f)
            {
                yield return new WaitForSecondsRealtime(delaySec);
            }

            if (msgHash.HasValue)
            {
                GUICommonGodVoice.HideTextWithHash(msgHash.Value);
            }
            
            // Conditions are checked again, since the race or the connection may have changed
            // after the loop ended.
            if (selfPlayer != null && selfPlayer.VeryBadConnection && iPlayInThisRoom && room != null
                && room.disqualifyReason.IsEmpty() && room.state == SubroomState.Race && DriftControllerXDS.instance != null)
            {
                DriftControllerXDS.instance.DisqualifyYourself(DisqualifyReason.BadConnection);
            }

            m_badConnectionDQCoroutine = null;
        }

        /// <summary>
        /// Stops the watcher so it cannot disqualify after release.
        /// </summary>
        public override void Release(bool releaseCar)
        {
            base.Release(releaseCar);
            if (m_badConnectionDQCoroutine != null)
            {
                TimeController.StopNow(m_badConnectionDQCoroutine);
                m_badConnectionDQCoroutine = null;
            }
        }
    }
}
