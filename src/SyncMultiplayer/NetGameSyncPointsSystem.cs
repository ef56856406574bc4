/*
 * Tracks the local player's multiplayer score and race progress and exchanges it as a five-value
 * SFSArray. Drift events raise the best single-drift score. UpdatePoints derives totals from the
 * freeride race state and the player's subroom. GetPacketData runs UpdatePoints before packing, so
 * packets carry current values. ApplyPackedData reads the same order back into a remote player's
 * points. A NetworkID of -1 marks the local player as not connected.
 */
using Sfs2X.Entities.Data;

namespace SyncMultiplayer
{
    public class NetGameSyncPointsSystem : BaseNetGameSystem
    {
        private NetworkGame m_game;
        private NetGameSubroomsSystem m_subrooms;

        public override void Attach(NetGameSystemsManager owner)
        {
            base.Attach(owner);
            m_game = owner.host;
            m_subrooms = owner.Get<NetGameSubroomsSystem>();

            // Removing first keeps the handler from being subscribed twice if Attach runs again.
            GameEvents.OnDriftPointsEarned -= OnDriftPointsEarned;
            GameEvents.OnDriftPointsEarned += OnDriftPointsEarned;
        }

        public override void OnGameConnect()
        {
            if (m_game.LocalPlayer.NetworkID != -1)
            {
                m_game.LocalPlayer.points.Clear(true);
            }
        }

        private void OnDriftPointsEarned(GameEvents.DriftPointsInfo e)
        {
            if (m_game.LocalPlayer.NetworkID != -1)
            {
                NetworkPlayer player = m_game.LocalPlayer;
                // maxPoints keeps the largest curPoints seen, truncated to int.
                if (e.curPoints > player.points.maxPoints)
                {
                    player.points.maxPoints = (int) e.curPoints;
                }
            }
        }

        public void UpdatePoints()
        {
            // Requires the main state to be SyncNetFreerideRaceModeState; the as-cast gives null
            // otherwise and the next member access throws.
            SyncNetFreerideRaceModeState state = States.mainCurrent as SyncNetFreerideRaceModeState;
            NetworkPlayer localPlayer = m_game.LocalPlayer;
            NetworkPlayer.Points points = localPlayer.points;

            // Example: raw 500 and current 800 add 300 to points; if current falls to 0, nothing
            // is added but raw resets, so later growth counts from 0.
            int deltaPoints = state.currentDriftPoints - points.RAWDriftPoints;

            points.RAWDriftPoints = state.currentDriftPoints;

            if (deltaPoints > 0)
                points.points += deltaPoints;

            if (m_subrooms.myRoom != null)
            {
                // Until the subroom finishes, values come live from the race; afterwards they are
                // frozen final values.
                if (m_subrooms.myRoom.state < SubroomState.Finished)
                {
                    UIXDSInfoContext info = UIXDSInfoContext.instance;

                    if (info.activeXDS)
                    {
                        // When the XDS view is active its scores replace the raw drift points.
                        points.driftPoints = DriftControllerXDS.ConvertScoresToInt(info.scores);
                    }
                    else
                    {
                        points.driftPoints = points.RAWDriftPoints;
                    }

                    // Missing parts count as 0; e.g. penalty 5 plus lap 62.3 gives raceTime 67.3.
                    points.raceTime = state.currentPenaltyTime.HasValue ? state.currentPenaltyTime.Value : 0;
                    points.raceTime += state.currentLapTime.HasValue ? state.currentLapTime.Value : 0;

                    points.raceProgress = localPlayer.userCar == null
                        ? 0
                        : (int) state.checkpointManager.GetCompletedTrackPercent(localPlayer.userCar);
                }
                else
                {
                    // After finishing a timed mode, the time comes from the subroom's last result
                    // and progress is fixed at 100.
                    if (m_subrooms.myRoom.subroomMode.IsTime())
                    {
                        points.raceTime = m_subrooms.myLastResult.time;
                    }

                    points.raceProgress = 100;
                }
            }
            else
            {
                // Without a subroom, progress is reported as complete.
                points.raceProgress = 100;
            }
        }

        public SFSArray GetPacketData()
        {
            UpdatePoints();

            NetworkPlayer.Points points = m_game.LocalPlayer.points;

            SFSArray array = new SFSArray();

            // Write order points, maxPoints, raceProgress, driftPoints, raceTime must match the
            // read order in ApplyPackedData.
            array.AddInt(points.points);
            array.AddInt(points.maxPoints);
            array.AddInt(points.raceProgress);
            array.AddInt(points.driftPoints);
            array.AddFloat(points.raceTime);

            return array;
        }

        public void ApplyPackedData(NetworkPlayer sender, ISFSArray array)
        {
            // Reads indices 0 to 4 in the order GetPacketData writes them.
            int i = 0;

            sender.points.points = array.GetInt(i++);
            sender.points.maxPoints = array.GetInt(i++);
            sender.points.raceProgress = array.GetInt(i++);
            sender.points.driftPoints = array.GetInt(i++);
            sender.points.raceTime = array.GetFloat(i++);
        }
    }
}
