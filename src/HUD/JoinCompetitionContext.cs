/*
 * Lists the subrooms that can still be joined, taken from the freeride race context's rooms
 * controller, and lets the player pick one. On activation the component looks up the race context
 * once and shows back/select hints. It fills the list with rooms in state None, blocks the player
 * controller and subscribes to subroom operations so newly spawned rooms are appended.
 * Deactivation undoes these steps. Every frame Update drops rooms that are no longer waiting, have
 * run out of live time or have no runtime players, and refreshes the rest. JoinRoomItem holds the
 * bound values of one row and plays a tick sound as its countdown nears zero.
 */
using System;
using Binding;
using Binding.Base;
using SyncMultiplayer;
using Sfs2X.Entities;
using Sfs2X.Entities.Variables;
using UnityEngine;
using UnityEngine.U2D;

namespace HUD
{
    [RaycastBlocker]
    public class UIJoinCompetitionContext : BaseBindingBehaviourTarget
    {
        private ListProperty m_roomsList = new ListProperty();

        private UIRaceNetworkFreerideModeContext m_raceContext;

        private void Awake()
        {
            // The click handler is attached once in Awake, so clicks reach OnCkickRoomItem for the
            // whole life of the component, not only while it is active.
            m_roomsList.OnClick += OnCkickRoomItem;
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // The context is looked up on the first activation and reused afterwards; OnDeactivate
            // and the room callbacks rely on it being set.
            if (m_raceContext == null)
            {
                m_raceContext = owner.Get<UIRaceNetworkFreerideModeContext>();
            }

            UIRaceHintsContext.ShowHints(owner, new[]
            {
                new ActionHintData { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = GameInput.ActionType.NavCancelBtnB,
                    action = NavCancelBtnB }, new ActionHintData { hint = LocalizationKeys.nav_hint_select.Localized(),
                    type = GameInput.ActionType.NavSelectBtnA, action = NavSelectBtnA }
            });

            FillRoomList();
            // Player input stays blocked while this menu is open; OnDeactivate releases it.
            m_raceContext.SetBlockPlayerController(true);

            // The subscription happens after the initial fill, so only rooms spawned later arrive
            // through onSubroomOperation.
            m_raceContext.roomsController.onSubroomOperation += onSubroomOperation;
        }

        private void onSubroomOperation(SubroomInfo roomInfo, SubroomOperation operation)
        {
            // Only spawns are handled here. Rooms leave the list through Update's pruning or
            // RemoveRoomById.
            if (operation == SubroomOperation.Spawn)
            {
                m_roomsList.Add(new JoinRoomItem(roomInfo, m_raceContext.subroomModeIcons));

                // The first room to arrive in an empty list is selected, so NavSelectBtnA has a
                // target.
                if (m_roomsList.count == 1)
                    m_roomsList.Selection(0, true);
            }
        }

        protected override void OnDeactivate()
        {
            // Unsubscribing before Clear keeps a spawn event from putting a row back into the list
            // being emptied.
            m_raceContext.roomsController.onSubroomOperation -= onSubroomOperation;

            m_raceContext.SetBlockPlayerController(false);

            owner.Hide<UIRaceHintsContext>();
            m_roomsList.Clear();
            base.OnDeactivate();
        }

        protected override bool OnEscape()
        {
            return true;
        }

        private void FillRoomList()
        {
            m_roomsList.Clear();

            foreach (var room in m_raceContext.roomsController.roomInfos)
            {
                // Only rooms still in state None are listed. This is the same condition Update
                // uses to prune rows.
                if (room.state == SubroomState.None)
                    m_roomsList.Add(new JoinRoomItem(room, m_raceContext.subroomModeIcons));
            }

            m_roomsList.Selection(0, true);
        }

        private void NavSelectBtnA()
        {
            // The result is null when nothing is selected, and the menu then just closes.
            var item = m_roomsList.GetSelected() as JoinRoomItem;
            if (item != null)
            {
                // When the connection is too poor for this room's mode, a message shows for 3
                // seconds and the menu closes without joining.
                if (UIRaceNetworkModeContext.VeryBadConnectionCheck(item.roomInfo.subroomMode))
                {
                    GUICommonGodVoice.ShowText(LocalizationKeys.xds_cant_join_badconnection.Localized(), 3f);
                    Hide();
                    return;
                }

                m_raceContext.roomsController.JoinRoom(item.roomInfo);
            }

            // The menu closes after a join request is sent, and also when no row was selected.
            Hide();
        }

        private void NavCancelBtnB()
        {
            Hide();
        }

        [GameHotkey(GameInput.ActionType.NavLeft)]
        private void NavLeft()
        {
            // Left and right move two entries, up and down move one; from index 3, NavLeft selects
            // 1 and NavRight selects 5.
            m_roomsList.Selection(m_roomsList.GetSelectedIndex() - 2, true);
        }

        [GameHotkey(GameInput.ActionType.NavRight)]
        private void NavRight()
        {
            m_roomsList.Selection(m_roomsList.GetSelectedIndex() + 2, true);
        }

        [GameHotkey(GameInput.ActionType.NavUp)]
        private void NavUp()
        {
            m_roomsList.Selection(m_roomsList.GetSelectedIndex() - 1, true);
        }

        [GameHotkey(GameInput.ActionType.NavDown)]
        private void NavDown()
        {
            m_roomsList.Selection(m_roomsList.GetSelectedIndex() + 1, true);
        }

        public void RemoveRoomById(string id)
        {
            // Calls are ignored while inactive, because the list is only filled while the menu is
            // active.
            if (!isActive)
            {
                return;
            }

            // The index is -1 when no row has this id, and then nothing is removed.
            int index = m_roomsList.IndexOf<JoinRoomItem>(x => x.roomInfo.id == id);

            if (index >= 0)
            {
                m_roomsList.RemoveAt(index);
            }
        }

        private void OnCkickRoomItem(BaseListElementData obj)
        {
            // The first click on a row selects it; a click on the row that is already selected
            // joins it, the same as pressing A.
            if (!obj.selected)
            {
                m_roomsList.Selection(obj, true);
            }
            else
            {
                NavSelectBtnA();
            }
        }

        void Update()
        {
            // After a removal, i-- makes the loop check slot i again, because the next row has
            // shifted into it. Removing row 2 of 5 moves the old row 3 into slot 2, and that row
            // is checked next.
            for (int i = 0; i < m_roomsList.count; i++)
            {
                // Every entry is a JoinRoomItem, because those are the only items this class adds.
                var jr = m_roomsList[i] as JoinRoomItem;

                // A row is removed when the room has moved past None, its live time has reached
                // exactly zero, or it has no runtime players left.
                if (jr.roomInfo.state > SubroomState.None ||
                    jr.roomInfo.GetLiveTime() == 0f ||
                    jr.roomInfo.runtimePlayers.Count == 0)
                {
                    m_roomsList.RemoveAt(i--);
                    continue;
                }

                jr.Refresh();
            }
        }
    }

    /// <summary>
    /// Bound data for one joinable room row. Init copies the room's mode, colour, icon and creator
    /// once, and Refresh updates the player count and timer each frame.
    /// </summary>
    public class JoinRoomItem : BaseListElementData
    {
        public SubroomInfo roomInfo { get; private set; }

        #region CachedValues

        /// <summary>
        /// The colour starts as red until Init sets the colour of the room's mode.
        /// </summary>
        private ColorProperty m_color = new ColorProperty(Color.red);
        private SpriteProperty m_icon = new SpriteProperty();
        private BoolProperty m_safeMode = new BoolProperty();

        private StringProperty m_name = new StringProperty();
        private StringProperty m_mode = new StringProperty();
        private StringProperty m_track = new StringProperty();
        private StringProperty m_count = new StringProperty();
        private IntProperty m_time = new IntProperty();
        private StringProperty m_status = new StringProperty();
        private FloatProperty m_timeFill = new FloatProperty();

        #endregion

        /// <summary>
        /// This constructor leaves roomInfo unset until Init is called.
        /// </summary>
        public JoinRoomItem()
        {
        }

        public JoinRoomItem(SubroomInfo roomInfo, SpriteAtlas atlas)
        {
            Init(roomInfo, atlas);
        }

        public void Init(SubroomInfo roomInfo, SpriteAtlas atlas)
        {
            m_color.value = UIRaceNetworkModeContext.subroomColor[roomInfo.subroomMode];
            // The sprite is looked up in the atlas by the lower-cased mode name.
            m_icon.value = atlas.GetSprite(roomInfo.subroomMode.ToString().ToLower());
            m_time.OnValueChanged += OnTimerTick;
            // Safe mode is shown only for TandemXDS rooms without XDSCollide; the create screen
            // leaves that flag off when safe mode is chosen.
            m_safeMode.value = (roomInfo.subroomMode == SubroomMode.TandemXDS &&
                                !roomInfo.settings.xdsFlags.HasFlag(SubroomFlags.XDSCollide));

            this.roomInfo = roomInfo;

            m_mode.value = LocalizationKeys.network_room_mode_.AddLocalized(roomInfo.subroomMode.ToString().ToLower());
            m_track.value = roomInfo.pointName;

            // The creator is looked up among known network players by creatorId. If no player is
            // found, a fixed English text is shown instead of a nickname.
            NetworkPlayer player = roomInfo != null
                ? NetworkController.InstanceGame.FindPlayer(roomInfo.creatorId)
                : null;
            if (player != null)
            {
                m_name.value = LocalizationKeys.network_room_creator.LocalizedFormat(player.FilteredNickNameWithPlatformIcon);
            }
            else
            {
                m_name.value = "Player was not found";
            }
        }

        public void Refresh()
        {
            // The count is shown as current over configured players, for example "2/4".
            m_count.value = roomInfo.playersCount + "/" + roomInfo.settingsPlayersCount;

            float t = roomInfo.GetLiveTime();
            // The fill is the remaining fraction of the live-time bound: 15 seconds left of 60
            // gives 0.25.
            m_timeFill.value = t / roomInfo.GetLiveTimeBound();
            // The time is rounded to whole seconds, and changes to m_time call OnTimerTick through
            // its change event.
            m_time.value = Mathf.RoundToInt(t);

            m_status.value = LocalizationKeys.network_room_state_waitingplayers.Localized();
        }

        void OnTimerTick()
        {
            int t = m_time.value;
            // A tick plays at 30, 20 and 10, and at every value of 5 or below: 20 ticks, 25 does
            // not, and 3 ticks.
            if (t <= 5 || (t <= 30 && t % 10 == 0))
            {
                SoundController.Play2DUISound(SoundSample.MPTimerTick);
            }
        }
    }
}
