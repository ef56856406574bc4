/*
 * Runs a two-race tandem: the player last in positions leads the first race, and once every
 * player's result is in, the other player leads a second race with positions reversed. Results
 * from players are kept in m_firstResults, and in the second race the local result adds the stored
 * first-race points to the current drift points. Between races Update counts down m_startDelay.
 * The creator then starts the next race, while others wait on m_waitingStartTimer and finalize if
 * it runs out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PelvaLixCore.ExtraProject;
using GameOverlay;
using PelvaLix.Multiplayer;

namespace SyncMultiplayer
{
    public class TandemSubroomController : SubroomController
    {
        protected float m_startDelay;
        public float startDelay => Mathf.Max(m_startDelay, 0f);
        
        /// <summary>
        /// Latest result per player, overwritten on every receive, including the player's own
        /// result and second-race results.
        /// </summary>
        protected Dictionary<PlayerId, SubroomInfoRaceResult> m_firstResults = new Dictionary<PlayerId, SubroomInfoRaceResult>();

        /// <summary>
        /// A room that arrives without a tandem state begins at the first race; an existing state
        /// is kept.
        /// </summary>
        public TandemSubroomController(SubroomInfo roomInfo, NetGameSubroomsSystem system, NetworkGame game) : base(roomInfo, system, game)
        {
            if (roomInfo.tandemState == TandemState.Unknown)
            {
                roomInfo.tandemState = TandemState.FirstRace;
            }
        }

        protected override void OnReceiveResult(PlayerId senderPlayerId, SubroomInfoRaceResult result)
        {
            m_firstResults[senderPlayerId] = result;
            if (selfPlayer?.PlayerId == senderPlayerId)
            {
                return;
            }

            // Only a disqualified leader ends the race early for others; a chaser's
            // disqualification does not.
            if (room.tandemLeadId == senderPlayerId && result.disqualifyReason != DisqualifyReason.Unknown)
            {
                ForceRaceEnd();
            }
        }

        protected override SubroomInfoRaceResult CalcSelfRaceResult()
        {
            if (room.tandemState == TandemState.SecondRace)
            {
                // A missing first-race result counts as 0 for the first part.
                if (m_firstResults.TryGetValue(selfPlayer.PlayerId, out var prevResult))
                {
                    return new SubroomInfoRaceResult((int)prevResult.points, selfPlayer.points.driftPoints, room.disqualifyReason);
                }
                else
                {
                    return new SubroomInfoRaceResult(0, selfPlayer.points.driftPoints, room.disqualifyReason);
                }
            }
            else
            {
                return base.CalcSelfRaceResult();
            }
        }

        public override void Update()
        {
            if (room.state == SubroomState.WaitingSecondRace)
            {
                // With a player gone, a participant still before the second race leaves the room;
                // any other case finalizes with the results at hand.
                if (room.runtimePlayers.Count != 2)
                {
                    if (room.tandemState == TandemState.FirstRace && iPlayInThisRoom)
                    {
                        m_system.SelfPlayerLeaveRoom(room);
                    }
                    else
                    {
                        FinalizeRace();
                    }
                    base.Update();
                    return;
                }

                // Unscaled time keeps the countdown independent of Time.timeScale; base.Update is
                // skipped until it ends.
                if (m_startDelay > 0f)
                {
                    m_startDelay -= Time.unscaledDeltaTime;
                    return;
                }
                if (isSelfCreator)
                {
                    SelfStartRaceInvoke();
                }
                else if (m_waitingStartTimer <= 0f)
                {
                    FinalizeRace();
                }
                else
                {
                    m_waitingStartTimer -= Time.unscaledDeltaTime;
                    return;
                }
            }
            base.Update();
        }

        protected override void PrepareRoomBeforeStarting()
        {
            // The lead is the last entry in positions, matching the order InitStartPositions
            // builds: last by default in the first race, and the reversal in the second race moves
            // the former first entry there.
            var ind = room.positions.Count;
            if (ind >= 1)
            {
                var leadPlayer = room.positions[ind - 1];
                if (iPlayInThisRoom)
                {
                    var player = room.GetRuntimePlayer(leadPlayer);
                    var car = player?.userCar;
                    // When the lead's car is not attached yet, SetupTandemLead runs once it is.
                    if (car == null && player != null)
                    {
                        player.OnCarAttached += SetupTandemLead;
                    }
                    else
                    {
                        raceState.SetupTandemLead(car);
                    }
                }
                room.tandemLeadId = leadPlayer;
            }
            else
            {
                base.PrepareRoomBeforeStarting();
            }
        }

        protected override bool TryFinalizeRace()
        {
            // Only the first race turns into a second one, and only with every player's result in
            // and nobody gone.
            if (room.HasAllPlayersResult() && room.tandemState == TandemState.FirstRace && room.runtimePlayers.Count == room.playersCount)
            {
                m_raceDuration = null;
                // In a two-player room positions[0] is the first race's chaser, since the leader
                // was last, so the roles swap.
                room.tandemLeadId = room.positions[0];
                room.tandemState = TandemState.SecondRace;
                // Five seconds of unscaled time before the second race, counted down in Update.
                m_startDelay = 5;
                if (iPlayInThisRoom)
                {
                    ChangeSubroomState(SubroomState.WaitingSecondRace);
                }
                else
                {
                    // Non-participants drop the first-race results; participants keep theirs.
                    room.ClearResults();
                    ChangeSubroomState(SubroomState.WaitingSecondRace);
                }
                // Returns false after switching to the second race and true in every other case.
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// With creator A and player B the default order is [A, B], so B leads; LeaderCreator
        /// reverses it to [B, A] so A leads, and LeaderRandom shuffles all players. The second race
        /// only reverses the existing order.
        /// </summary>
        protected override void InitStartPositions()
        {
            if (room.tandemState == TandemState.SecondRace)
            {
                room.positions.Reverse();
            }
            else
            {
                room.positions.Clear();
                if (room.subroomFlags.HasFlag(SubroomFlags.LeaderRandom))
                {
                    room.positions.AddRange(room.playersIds);
                    room.positions.Shuffle();
                }
                else
                {
                    room.positions.Add(room.creatorId);
                    foreach (var player in room.playersIds)
                    {
                        if (player != room.creatorId)
                        {
                            room.positions.Add(player);
                        }
                    }

                    if (room.subroomFlags.HasFlag(SubroomFlags.LeaderCreator))
                    {
                        room.positions.Reverse();
                    }
                }
            }
        }
        
        /// <summary>
        /// One-shot handler: after passing the newly attached car to the race state it unsubscribes
        /// itself; a null player keeps the subscription.
        /// </summary>
        private void SetupTandemLead(NetworkPlayer player)
        {
            if (player != null)
            {
                raceState.SetupTandemLead(player.userCar);
                player.OnCarAttached -= SetupTandemLead;
            }
        }

        /// <summary>
        /// Drops the subscription on the current lead before the base release, so a car attached
        /// later does not call into a released controller.
        /// </summary>
        public override void Release(bool releaseCar)
        {
            NetworkPlayer tandemLeadPlayer = null;
            if (room != null)
            {
                if (!room.tandemLeadId.IsInvalid)
                {
                    tandemLeadPlayer = room.GetRuntimePlayer(room.tandemLeadId);
                }
            }
            if (tandemLeadPlayer != null)
            {
                tandemLeadPlayer.OnCarAttached -= SetupTandemLead;
            }
            base.Release(releaseCar);
        }
    }
}
