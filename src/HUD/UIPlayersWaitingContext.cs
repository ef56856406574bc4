/*
 * Shows a waiting panel for a multiplayer subroom the local player has joined, and closes it once
 * the room is no longer worth waiting for. Show pushes the context and calls Init with the
 * subroom. Init needs m_raceContext, which OnActivate fetches from the owner the first time it
 * runs. While the panel is active the HUD's drift angles are switched off, and OnDeactivate turns
 * them back on.
 */
using Binding;
using Binding.Base;
using GameOverlay;
using UnityEngine;

namespace HUD
{
    [RaycastBlocker(true)]
    public class UIPlayersWaitingContext : BaseBindingBehaviourTarget
    {
        private JoinRoomItem               m_roomItem = new JoinRoomItem();
        private UIRaceHintsContext         m_hintsPanel;
        private UIRaceNetworkFreerideModeContext m_raceContext;

        private void Awake()
        {
            m_hintsPanel = GetComponentInChildren<UIRaceHintsContext>();
        }

        private void Start()
        {
            m_hintsPanel.AddElement(LocalizationKeys.Exit.Localized(), GameInput.ActionType.NavCancelBtnB, NavCancelBtnB);
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            if (m_raceContext == null)
                m_raceContext = owner.Get<UIRaceNetworkFreerideModeContext>();
            m_raceContext.driftAngles.enabled = false;
        }

        public void Init(SyncMultiplayer.SubroomInfo subroomInfo)
        {
            m_roomItem.Init(subroomInfo, m_raceContext.subroomModeIcons);
        }

        protected override void OnDeactivate()
        {
            m_raceContext.driftAngles.enabled = true;
            base.OnDeactivate();
        }

        protected override bool OnEscape()
        {
            return true;
        }

        private void NavCancelBtnB()
        {
            if (m_roomItem == null)
            {
                Hide();
                return;
            }

            // Leaving is allowed only before the room reaches Started. Once the race is running,
            // the press does nothing and the panel stays up.
            if (m_roomItem.roomInfo.state < SyncMultiplayer.RoomStatus.Started)
            {
                m_raceContext.roomsController.SelfPlayerLeaveRoom(m_roomItem.roomInfo);
                Hide();
            }
        }

        private void Update()
        {
            if (m_roomItem != null)
            {
                m_roomItem.Refresh();
                var info = m_roomItem.roomInfo;
                // Any one of three conditions closes the panel: zero remaining live time, a state
                // of Finished or later, or the rooms controller no longer listing the room.
                if (info.GetLiveTime() == 0f || info.state >= SyncMultiplayer.RoomStatus.Finished ||
                    !m_raceContext.roomsController.ContainsRoom(info))
                    Hide();
            }
        }

        public static void Show(ContextOwner owner, SyncMultiplayer.SubroomInfo subroomInfo)
        {
            owner.Push<UIPlayersWaitingContext>().Init(subroomInfo);
        }
    }
}
