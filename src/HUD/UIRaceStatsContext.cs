/*
 * Drives the in-race stats screen: a grid of the room's players with points, ping, connection
 * state and avatar, plus a paged grid of friends who are not in the room. A
 * RaceStatsPlayersContainer holds the player rows, an avatar cache and the selected index.
 * FillPlayersList binds the container's list to m_playersList, and Update rebuilds or refreshes it
 * each frame. m_selectedList points at whichever list is on screen, so the navigation hotkeys,
 * clicks and hints act on that list. Room options are tracked through the enter and leave room
 * events and the client's RoomOptionsChanged, which fill the track name and rule flags.
 */
using System;
using System.Collections.Generic;
using DB;
using DB.Meta;
using DI;
using GameInput;
using UnityEngine;
using UnityEngine.UI;
using Binding;
using Binding.Base;
using Binding.Components;
using Common.Data;
using GameOverlay;
using GameOverlay.Biometric;
using SyncMultiplayer;

namespace HUD
{
    [GameHotkeyBlocker]
    [RaycastBlocker]
    public class UIRaceStatsContext : BaseBindingBehaviourTarget
    {
        /// <summary>
        /// Height of one column in the grid. NavRight and NavLeft step the selection by this
        /// amount, so items sit in columns of eight.
        /// </summary>
        private const int ROWS = 8;
        /// <summary>
        /// Two columns of ROWS, which gives 16 friends per page.
        /// </summary>
        private const int ITEM_MAX = ROWS * 2;

        /// <summary>
        /// Drops the player container so that the next OnActivate builds a fresh one, which also
        /// empties its avatar cache.
        /// </summary>
        public void ClearContainerData()
        {
            if (m_raceStatsPlayers != null)
            {
                m_raceStatsPlayers.ClearData();
                m_raceStatsPlayers = null;
            }
        }

        /// <summary>
        /// One row of the friends grid, built from an overlay player with a 1-based number within
        /// its page.
        /// </summary>
        public class FriendsItem : BaseListElementData
        {
            public IPlayer player { get; private set; }

            public StringProperty nickName = new();
            public SpriteProperty avatar = new();
            public IntProperty number = new();
            public BoolProperty isOnline = new();

            public FriendsItem(IPlayer player, int number)
            {
                this.player = player;
                this.number.value = number;
                var sourceTexture = player.avatar;
                if (sourceTexture != null)
                {
                    // Uses the whole texture with a centred pivot. With a null texture the avatar
                    // property stays unset.
                    avatar.value = Sprite.Create(sourceTexture, 
                        new Rect(0, 0, sourceTexture.width, sourceTexture.height), 
                        Vector2.one * 0.5f);
                }

                nickName.value = UIUtils.ConvertNGUIColorToRich(player.nickName);
                isOnline.value = player.state == PlayerState.Online;

                // The handler filters by this friend's id, so a presence change for any other
                // player leaves this row untouched.
                Overlay.instance.friendPresenceChangedAction += (playerId, state) =>
                {
                    if (player.id.Equals(playerId))
                    {
                        isOnline.value = state == PlayerState.Online;
                    }
                };

            }
        }

        /// <summary>
        /// One row of the room players grid. The ctor fills the static fields, and Refresh updates
        /// the values that change during a race.
        /// </summary>
        public class PlayerStatsItem : BaseListElementData
        {
            public NetworkPlayer player { get; private set; }

            public StringProperty nickName = new StringProperty();
            public SpriteProperty avatar = new SpriteProperty();
            public BoolProperty watching = new BoolProperty(false);
            public BoolProperty showPlatformIcon = new BoolProperty();
            public BoolProperty badConnection = new BoolProperty(false);
            public StringProperty points = new StringProperty();
            public IntProperty number = new IntProperty();
            public StringProperty ping = new StringProperty();
            public IntProperty platform = new IntProperty();
            public IntProperty showMuteIcon = new IntProperty();
            public IntProperty playerInputType = new IntProperty();
            
            private bool m_badConnectionBool = false;
            
            private RaceStatsPlayersContainer m_raceStatsPlayers;

            /// <summary>
            /// A null player returns at once, leaving player null and every property at its
            /// default. Refresh then does nothing for that row.
            /// </summary>
            public PlayerStatsItem(RaceStatsPlayersContainer raceStatsPlayers, NetworkPlayer player, int number)
            {
                if (player == null)
                {
                    return;
                }

                this.player = player;
                m_raceStatsPlayers = raceStatsPlayers;

                nickName.value = player.FilteredNickName;
                this.number.value = number;
                var playerId = player.PlayerId;
                // -1 marks a player on the ignore list and 0 marks one who is not.
                showMuteIcon.value = ChatManager.IsPlayerIgnored(playerId) ? -1 : 0;
                var currentPlatform = playerId.platform;
                showPlatformIcon.value = NetworkController.InstanceGame.IsCrossPlatformGloballyEnabled()
                                 && UserPlatform.IsNeedShowLocalPlatformIcon(currentPlatform);
                // A MyGames platform is shown with the Steam icon.
                currentPlatform = currentPlatform == UserPlatform.Id.MyGames ? UserPlatform.Id.Steam : currentPlatform;
                platform.value = (int)currentPlatform;
                
                // The default avatar is set first so the row has a picture while an overlay
                // request is still pending. It stays the default when no container is given.
                SetSprite(avatar, GameManager.instance.defaultAvatar);
                
                if (m_raceStatsPlayers != null)
                {
                    // The local player uses the main avatar. Other players either reuse the
                    // container's cache keyed by uid or ask the overlay, whose callback fills that
                    // cache.
                    if (playerId == Overlay.playerId)
                    {
                        SetSprite(avatar, GameManager.GetMainPlayerAvatarNotNull());
                    }
                    else if (!m_raceStatsPlayers.ContainsAvatar(playerId.uid))
                    {
                        Overlay.instance.RequestUserAvatarAndName(playerId, OnLoadedAvatar, AvatarSize.Small);
                    }
                    else
                    {
                        SetSprite(avatar, m_raceStatsPlayers.GetCachedAvatar(playerId.uid));
                    }
                }
                
                Refresh();
            }

            /// <summary>
            /// Writes the bound property only when BadConnection differs from the last value seen,
            /// so a per-frame Refresh does not keep reassigning it.
            /// </summary>
            private void CheckConnectionInStats()
            {
                if (player.BadConnection != m_badConnectionBool)
                {
                    m_badConnectionBool = player.BadConnection;
                    badConnection.value = m_badConnectionBool;
                }
            }
            
            public void Refresh()
            {
                if (player != null)
                {
                    points.value = UIUtils.DigitsWithSeparate(player.points.points);
                    ping.value = player.Ping.ToString();
                    playerInputType.value = (int)player.PlayerProperties.InputDeviceType;
                    // True when the camera follows this player's car.
                    watching.value = CameraSwitch.instance.GetCar() == player.userCar;
                    CheckConnectionInStats();
                }
            }

            private void OnLoadedAvatar(GameOverlay.PlayerId id, string name, Texture2D texture)
            {
                SetSprite(avatar, texture);
                // Caches the texture by uid, so rows built later for the same player skip the
                // overlay request.
                m_raceStatsPlayers?.CacheAvatar(id.uid, texture);
            }

            private void SetSprite(SpriteProperty property, Texture2D texture)
            {
                // A null texture falls back to the default avatar before a centred sprite is made
                // from the full texture.
                var sourceTexture = texture != null ? texture : GameManager.instance.defaultAvatar;
                property.value = Sprite.Create(sourceTexture, 
                    new Rect(0, 0, sourceTexture.width, sourceTexture.height), 
                    Vector2.one * 0.5f);
            }
        }

        // Bind properties
        
        public Binding.ListProperty playersList => m_playersList;
        public Binding.ListProperty friendsList => m_friendsList;

        public bool isFriendsMode => m_friendsMode.value;

        public bool visibleInviteHint
        {
            get => m_visibleInviteHint.value;
            set => m_visibleInviteHint.value = value;
        }

        public Action<PlayerStatsItem> onClickedItem;
        public Action<bool> showUIRaceStatsAction;

        private StringProperty m_topTitle = new StringProperty();
        private BoolProperty m_friendsMode = new BoolProperty(false);
        private BoolProperty m_visibleInviteHint = new BoolProperty(true);
        private BoolProperty m_canNextPage = new BoolProperty(false);
        private BoolProperty m_canPrevPage = new BoolProperty(false);
        private ListProperty m_playersList = new ListProperty();
        private ListProperty m_friendsList = new ListProperty();
        private StringProperty m_pageInfo = new StringProperty();
        private int m_pagesCount = 1;

        private StringProperty m_roomName = new ();
        private StringProperty m_serverName = new ();
        private StringProperty m_carName = new ();
        private StringProperty m_trackName = new ();
        public Property<bool> m_nightModeAllowed = new BoolProperty();
        public Property<bool> m_driftAllowed = new BoolProperty();
        public Property<bool> m_timeAttackAllowed = new BoolProperty();
        public Property<bool> m_clippingDuelAllowed = new BoolProperty();
        public Property<bool> m_voteAllowed = new BoolProperty();
        public Property<bool> m_collisionsActive = new BoolProperty();
        public Property<int> m_currentAdh = new IntProperty();
       
        private StringProperty m_playerExp = new StringProperty();
        private StringProperty m_playerLevel = new StringProperty();
        private FloatProperty m_playerExpBar = new FloatProperty();
        private TextureProperty m_playerAvatar = new TextureProperty();

        // Data
        
        [SerializeField]
        private UIRaceHintsContext m_hintsPanel;

        /// <summary>
        /// Either m_friendsList or m_playersList, chosen in SetVisibleFriends. Navigation, clicks
        /// and reporting read their index from it.
        /// </summary>
        private ListProperty m_selectedList;
        /// <summary>
        /// Zero-based index of the friends page on screen. m_pagesCount is the page total set by
        /// InitFriendList.
        /// </summary>
        private int m_currentPages;
        private GamePrefs m_prefs;
        private UIReportContext m_reportContext;
        private RaceStatsPlayersContainer m_raceStatsPlayers;
        private ActionElementBinding m_openProfileBinding;
        private ActionType m_openProfileActionType = ActionType.NavAdditional0BtnX;
        
        /// <summary>
        /// The delegate currently attached to the client's RoomOptionsChanged, or null. The same
        /// instance is removed later, and a non-null value stops a second subscription.
        /// </summary>
        private RoomOptionsEvent m_roomOptionUpdAction;

        private void Awake ()
        {
            if (m_hintsPanel == null)
            {
                m_hintsPanel = GetComponentInChildren<UIRaceHintsContext> ();
            }

            // These static events hold this handler until OnDestroy removes it.
            NetworkGame.onEnterRoomEvent += OnEnterRoomHandler;
            NetworkGame.onLeaveRoomEvent += OnLeaveRoomHandler;
            SubscribeOnRoomOptionsChanged(true);
            // With no game instance or no current options, UpdateRoomOptions returns without
            // changing anything.
            UpdateRoomOptions(NetworkController.InstanceGame?.CurrentRoomOptions);
        }

        protected override void OnActivate ()
        {
            base.OnActivate ();

            BringForwardByDepth ();

            // The container must exist before SetVisibleFriends(false) runs, because that call
            // fills the player list from it.
            if (m_raceStatsPlayers == null)
            {
                m_raceStatsPlayers = new RaceStatsPlayersContainer();
            }

            if (m_reportContext == null)
            {
                m_reportContext = owner.Get<UIReportContext>();
            }

            InitFriendList();
            SetVisibleFriends(false);

            // Puts the selection on the row whose car is selected, and tells both the list view
            // and the container so they start in agreement.
            var selectedItemIndex = m_raceStatsPlayers.GetItemWithSelectedCar();
            
            m_playersList.Selection(selectedItemIndex);
            m_raceStatsPlayers.SetSelectedIndex(selectedItemIndex);
            
            InputManager.instance.ignoreDuplicateActions = false;

            if (m_prefs == null)
            {
                m_prefs = DependencyInjector.Resolve<GamePrefs>();
            }

            m_playerAvatar.value = GameManager.GetMainPlayerAvatarNotNull();
            m_playerLevel.value = "lvl " + m_prefs.playerProfile.level.ToString();
            m_playerExp.value = UIUtils.DigitsWithSeparate(m_prefs.playerProfile.exp) + " / " +
                                UIUtils.DigitsWithSeparate(m_prefs.playerProfile.nextLevelExp);
            // Progress through the current level. For example, exp 1500 with prevLevelExp 1000 and
            // nextLevelExp 2000 gives (1500 - 1000) / (2000 - 1000) = 0.5.
            m_playerExpBar.value = (float)(m_prefs.playerProfile.exp - m_prefs.playerProfile.prevLevelExp) / (float)(m_prefs.playerProfile.nextLevelExp - m_prefs.playerProfile.prevLevelExp);
            m_roomName.value = LocalizationKeys.network_game_room_name.LocalizedFormat(NetworkController.GetCurrentRoomName());
            m_serverName.value = LocalizationKeys.server_current.LocalizedFormat(WebConfigManager.GetLocalizedServer(WebConfigManager.GetCurrentServer()));
            m_carName.value = DependencyInjector.Resolve<BaseModel>().GetNameById<PlayerCar>(m_prefs.globals.lastCarId);
            // Paired with the removal in OnDeactivate, so each activation adds exactly one
            // handler.
            m_playersList.OnSelectionChanged += OnListSelectionChangedHandler;
            
            showUIRaceStatsAction.SafeCall(true);
            ChatManager.SetVisible(false);
            
            // Mute icons are recomputed because the ignore list can change while the screen is
            // hidden.
            foreach (var item in m_raceStatsPlayers.playersList)
            {
                item.showMuteIcon.value = ChatManager.IsPlayerIgnored(item.player.PlayerId) ? -1 : 0;
            }
        }
        protected override void OnDeactivate()
        {
            // Undoes the subscription from OnActivate and restores the invite hint and chat
            // visibility that activation changed.
            m_playersList.OnSelectionChanged -= OnListSelectionChangedHandler;
            visibleInviteHint = true;
            showUIRaceStatsAction.SafeCall(false);
            base.OnDeactivate();
            ChatManager.SetVisible(true);
        }
        
        protected override bool OnEscape()
        {
            return true;
        }

        protected override void OnDestroy()
        {
            NetworkGame.onEnterRoomEvent -= OnEnterRoomHandler;
            NetworkGame.onLeaveRoomEvent -= OnLeaveRoomHandler;
            SubscribeOnRoomOptionsChanged(false);

            base.OnDestroy();
        }

        public void NavRaceStats()
        {
            Hide ();
        }

        /// <summary>
        /// In friends mode B returns to the player grid. Otherwise it closes the screen.
        /// </summary>
        public void NavCancelBtnB()
        {
            if (isFriendsMode)
            {
                SetVisibleFriends(false);
            }
            else
            {
                Hide();
            }
        }

        public void NavigationReportPlayer()
        {
            // A selected index of zero or below shows the select-player prompt for three seconds
            // and stops.
            if (m_selectedList.GetSelectedIndex() <= 0)
            {
                GUICommonGodVoice.ShowText(LocalizationKeys.report_select_player.Localized(), 3f);
                return;
            }

            var selectedPlayerID = m_raceStatsPlayers.GetSelectedItem().player.PlayerId.ToString();

            // Player ids are compared as strings against the set of players reported this session.
            if (UIReportContext.alreadyBannedInThisSessionPlayers.Contains(selectedPlayerID))
            {
                GUICommonGodVoice.ShowText(LocalizationKeys.player_already_reported.Localized(), 3f);
                return;
            }

            var m_playersListData = m_raceStatsPlayers.playersList;
            var selectedPlayer = m_raceStatsPlayers.GetSelectedItem().player;
            var playerIdList = new List<string>();

            // Every listed player's id goes to the report along with the target.
            foreach (var item in m_playersListData)
            {
                playerIdList.Add(item.player.PlayerId.ToString());
            }

            // The room id falls back to an empty string when there is no game instance. The group
            // id comes from the current room name.
            var roomId = NetworkController.InstanceGame?.CurrentRoom.Name ?? string.Empty;
            var roomGroupId = NetworkController.GetCurrentRoomName();

            // This screen is hidden before the report screen is shown.
            Hide();
            m_reportContext.Show(owner, selectedPlayer, roomGroupId, roomId, playerIdList);
        }

        public void NavSelectBtnA()
        {
            onClickedItem.SafeCall(m_raceStatsPlayers.GetSelectedItem());
        }

        /// <summary>
        /// Opens the overlay profile of the selected room player. In friends mode it does nothing.
        /// </summary>
        public void NavAdditional0BtnX()
        {
            if (!isFriendsMode)
            {
                var item = m_raceStatsPlayers.GetSelectedItem();
                if (item != null)
                {
                    Overlay.instance.ShowProfile(item.player.PlayerId);
                }
            }
        }

        /// <summary>
        /// Acts only when the player's car exists and is active. Any watch view already open is
        /// hidden first. For the local player the screens just close and no watch view is pushed.
        /// </summary>
        public void StartWatchPlayer(PlayerStatsItem item)
        {
            if (item != null)
            {
                var playerCar = item.player.userCar;
                if (playerCar != null && playerCar.gameObject.activeSelf)
                {
                    Hide();
                    var uiWatchPlayerContext = owner.Get<UIWatchPlayerContext>();
                    if (uiWatchPlayerContext != null && uiWatchPlayerContext.isActiveAndEnabled)
                    {
                        owner.Hide<UIWatchPlayerContext>();
                    }
                    if (item.player.IsLocal)
                    {
                        return;
                    }
                    owner.Push<UIWatchPlayerContext>().WatchPlayer(playerCar, item.player.FilteredNickName);
                    // The watch view receives the same container, so it can list the same players.
                    owner.Get<UIWatchPlayerContext>().SetPlayersListData(m_raceStatsPlayers);
                }
            }
        }

        /// <summary>
        /// Keeps the container's selected index in step with the list view. A row that is not a
        /// PlayerStatsItem passes null.
        /// </summary>
        private void OnListSelectionChangedHandler(BaseListElementData baseListElement)
        {
            var playerStatsItem = baseListElement as PlayerStatsItem;
            m_raceStatsPlayers.SetSelectedIndex(playerStatsItem);
        }
        
        /// <summary>
        /// The open-profile hint is kept only for Xbox players. For other platforms it is removed
        /// when present, and for Xbox players it is added.
        /// </summary>
        private void HideProfileBindingIfNeed(PlayerStatsItem playerStatsItem)
        {
            if (playerStatsItem == null || m_hintsPanel == null)
            {
                return;
            }

            if (playerStatsItem.player.PlayerId.platform != UserPlatform.Id.Xbox)
            {
                if (m_hintsPanel.HaveElement(m_openProfileActionType) && m_openProfileBinding != null)
                {
                    m_hintsPanel.RemoveElement(m_openProfileBinding);
                }
            }
            else
            {
                AddOpenProfileBinding();
            }
        }

        public void NavAdditional1BtnY()
        {
            SetVisibleFriends(true);
        }

        [GameHotkey(ActionType.NavDown)]
        public void NavDown()
        {
            m_selectedList.Selection(m_selectedList.GetSelectedIndex() + 1);
        }

        [GameHotkey(ActionType.NavUp)]
        public void NavUp()
        {
            m_selectedList.Selection(m_selectedList.GetSelectedIndex() - 1);
        }

        [GameHotkey(ActionType.NavRight, repeat: false)]
        public void NavRight()
        {
            // Moving right from the second column (index 8 or above) while a later page exists
            // loads that page and lands in its first column. For example, index 10 on page 0
            // becomes index 2 on page 1.
            if (isFriendsMode)
            {
                var selected = m_selectedList.GetSelectedIndex();
                if (selected + ROWS >= ITEM_MAX && m_currentPages < m_pagesCount - 1)
                {
                    FillFriendsList(m_currentPages + 1);
                    selected = Mathf.Clamp(selected - ROWS, 0, m_selectedList.count);
                    m_selectedList.Selection(selected);

                    return;
                }
            }

            // Any other case steps one column right in the current list.
            m_selectedList.Selection(m_selectedList.GetSelectedIndex() + ROWS);
        }

        [GameHotkey(ActionType.NavLeft, repeat: false)]
        public void NavLeft()
        {
            if (isFriendsMode)
            {
                var selected = m_selectedList.GetSelectedIndex();
                // The mirror of NavRight: from the first column with an earlier page, index 3
                // becomes index 11 on the previous page.
                if (selected - ROWS < 0 && m_currentPages > 0)
                {
                    FillFriendsList(m_currentPages - 1);
                    selected = Mathf.Clamp(selected + ROWS, 0, m_selectedList.count);
                    m_selectedList.Selection(selected);
                    return;
                }
            }

            m_selectedList.Selection(m_selectedList.GetSelectedIndex() - ROWS);
        }

        [GameHotkey(ActionType.NavNextPage, false, false)]
        public void NextPage()
        {
            // Paging applies only to friends, and only while FillFriendsList reports that a
            // neighbouring page exists. The selection resets to the first item.
            if (isFriendsMode && m_canNextPage.value)
            {
                FillFriendsList(m_currentPages + 1);
                m_friendsList.Selection(0);
            }
        }

        [GameHotkey(ActionType.NavPrevPage, false, false)]
        public void PrevPage()
        {
            if (isFriendsMode && m_canPrevPage.value)
            {
                FillFriendsList(m_currentPages - 1);
                m_friendsList.Selection(0);
            }
        }

        /// <summary>
        /// Rebuilds the title and the whole hints bar for the current mode. It runs on every mode
        /// switch.
        /// </summary>
        private void ShowHints()
        {
            m_topTitle.value = isFriendsMode ? LocalizationKeys.friends_title.Localized() : LocalizationKeys.race_stats_title.Localized();

            if (m_hintsPanel == null)
            {
                return;
            }
            
            m_hintsPanel.Clear();
            
            if(isFriendsMode)
            {
                m_hintsPanel.AddElement(LocalizationKeys.nav_hint_goto_back.Localized(),
                    ActionType.NavCancelBtnB, NavCancelBtnB);
                m_hintsPanel.AddElement(LocalizationKeys.nav_hint_invite.Localized(),
                    ActionType.NavSelectBtnA, NavSelectBtnA);
            }
            else
            {
                m_hintsPanel.AddElement(LocalizationKeys.nav_hint_exit.Localized(),
                    ActionType.NavCancelBtnB, NavCancelBtnB);
                m_hintsPanel.AddElement(LocalizationKeys.nav_hint_watch.Localized(),
                    ActionType.NavSelectBtnA, NavSelectBtnA);
                
                // The invite and report hints are shown only while visibleInviteHint is true.
                // OnDeactivate resets it to true.
                if (visibleInviteHint)
                {
                    m_hintsPanel.AddElement(LocalizationKeys.nav_hint_invtite_friend.Localized(),
                        ActionType.NavAdditional1BtnY, NavAdditional1BtnY);

                    m_hintsPanel.AddElement(LocalizationKeys.nav_select_report.Localized(),
                        ActionType.NavReport, NavigationReportPlayer);
                }
            }
        }

        private void AddOpenProfileBinding()
        {
            if (m_hintsPanel == null)
            {
                return;
            }

            // Any existing element for the profile action means the hint is already there, so
            // repeated calls add at most one.
            if (m_hintsPanel.HaveElement(m_openProfileActionType))
            {
                return;
            }

            // The returned binding is kept so HideProfileBindingIfNeed can remove this exact
            // element.
            m_openProfileBinding = m_hintsPanel.AddElement(LocalizationKeys.cht_popup_overlayprofile.Localized(),
                m_openProfileActionType, NavAdditional0BtnX);
        }

        public override bool IsTopOrBottomContext(BaseContext context)
        {
            return context == m_hintsPanel;
        }
        
        /// <summary>
        /// Order matters here. The mode is set before ShowHints and FillPlayersList read it. The
        /// click handler then moves from the old list to the new one, so only the visible list
        /// sends clicks. On the first call there is no old list to detach.
        /// </summary>
        private void SetVisibleFriends(bool visibleFriends)
        {
            m_friendsMode.value = visibleFriends;
            ShowHints();

            if (!isFriendsMode)
            {
                FillPlayersList();
            }
            
            if (m_selectedList != null)
            {
                m_selectedList.OnClick -= OnClickPlayer;
            }
            
            m_selectedList = isFriendsMode ? m_friendsList : m_playersList;
            m_selectedList.Selection(0);
            
            m_selectedList.OnClick += OnClickPlayer;
        }
        
        private void Update()
        {
            if (isFriendsMode)
            {
                return;
            }
            
            // The container reports whether the roster changed. A change rebuilds the rows and
            // keeps the old index within range; for example, index 7 with 5 rows left becomes 4.
            // Otherwise the existing rows refresh in place.
            if (m_raceStatsPlayers.UpdateListIfNeed())
            {
                var index = m_playersList.GetSelectedIndex();
                FillPlayersList();
                index = Mathf.Clamp(index, 0, m_playersList.count - 1);
                m_playersList.Selection(index);
            }
            else
            {
                m_raceStatsPlayers.RefreshListViewData();
            }
        }
        
        private void FixedUpdate()
        {
            // Pressing a stats key again closes the screen, but only when the last input came from
            // keyboard or mouse.
            if (InputManager.instance.IsActionPressed(ActionType.RaceStats) ||
                InputManager.instance.IsActionPressed(ActionType.FlyStatistics))
            {
                if (InputManager.instance.lastActionDevice == GameInput.DeviceType.Keyboard || InputManager.instance.lastActionDevice == GameInput.DeviceType.Mouse)
                {
                    Hide();
                }
            }
        }
        
        private void FillPlayersList()
        {
            // The view is cleared, the container rebuilds its rows, and the view is then bound to
            // the container's list.
            m_playersList.Clear();
            m_raceStatsPlayers.FillPlayersList();
            m_playersList.value = m_raceStatsPlayers.playersList;
        }
        
        private void InitFriendList()
        {
            var friends = new List<IPlayer>(Overlay.instance.friends);
            // Counts pages over all friends, including those already in the room. For example, 35
            // friends gives CeilToInt(35 / 16f) = 3 pages. With no friends the count is 0, so no
            // next page is offered.
            m_pagesCount = Mathf.CeilToInt(friends.Count / (float)ITEM_MAX);
            FillFriendsList(0);
            m_friendsList.Selection(0);
        }

        private void FillFriendsList(int page)
        {
            m_friendsList.Clear();
            // Sorting a copy leaves the overlay's friends collection in its own order. Friends are
            // ordered by ascending state value.
            var friends = new List<IPlayer>(Overlay.instance.friends);
            friends.Sort((x, y) => x.state.CompareTo(y.state));
            var i = 1;

            // Takes up to ITEM_MAX friends from offset page * ITEM_MAX. For example, page 1 covers
            // indexes 16 to 31. Friends already in the room are skipped, so a page can hold fewer
            // rows, and the numbering restarts at 1 on each page.
            for (int it = page * ITEM_MAX, count = 0; it < friends.Count && count < ITEM_MAX; ++it, ++count)
            {
                var friend = friends[it];
                if (!IsFriendInRoom(friend))
                {
                    friend.nickName = UIUtils.FilterInvalidTags(friend.nickName); //remove NGUI tags from other platforms
                    m_friendsList.Add(new FriendsItem(friend, i));
                    ++i;
                }
            }

            m_currentPages = page;
            // Shown 1-based; page 1 of 3 reads "2 / 3".
            m_pageInfo.value = string.Format("{0} / {1}", m_currentPages + 1, m_pagesCount);
            m_canNextPage.value = page < m_pagesCount - 1;
            m_canPrevPage.value = page > 0;
        }

        private bool IsFriendInRoom(IPlayer friend)
        {
            if (friend == null)
            {
                return false;
            }

            // Matches by PlayerId against the rows currently in m_playersList.
            for (int i = 0; i < m_playersList.count; ++i)
            {
                var item = m_playersList[i] as PlayerStatsItem;
                if (item != null && item.player.PlayerId == friend.id)
                {
                    return true;
                }
            }

            return false;
        }

        private void OnClickPlayer(BaseListElementData data)
        {
            // A first click on a row selects it. A click on the row that is already selected acts
            // like the A button.
            if (data.selected)
            {
                NavSelectBtnA ();
            }
            else
            {
                m_selectedList.Selection(data);
            }
        }

        private void OnRoomOptionsChangedHandler(SmartfoxRoomClient client, SmartfoxRoomOptions options, HashSet<string> changedProps)
        {
            UpdateRoomOptions(options, changedProps);
        }

        private void UpdateRoomOptions(SmartfoxRoomOptions roomOptions, HashSet<string> changed = null)
        {
            if (roomOptions == null)
            {
                return;
            }

            // A null set means a full refresh. Otherwise each block runs only when its option key
            // is in the changed set.
            if (changed == null || changed.Contains("2"))
            {
                var track = DependencyInjector.Resolve<BaseModel>().GetById<Track>(roomOptions.TrackID);
                var localizedTrack = LocalizationService.Localize(track.name);
                m_trackName.value = localizedTrack;
            }

            if (changed == null || changed.Contains("nm"))
            {
                m_nightModeAllowed.value = roomOptions.RoomNightMode;
            }

            if (changed == null || changed.Contains("s"))
            {
                // Each rule flag is true when its bit is set in RoomSettings.
                m_driftAllowed.value = (roomOptions.RoomSettings & RoomData.RoomSettingFlags.DRIFT_ALLOWED) != 0;
                m_timeAttackAllowed.value = (roomOptions.RoomSettings & RoomData.RoomSettingFlags.TIME_ALLOWED) != 0;
                m_clippingDuelAllowed.value = (roomOptions.RoomSettings & RoomData.RoomSettingFlags.CLIPPING_DUEL_ALLOWED) != 0;
                m_voteAllowed.value = (roomOptions.RoomSettings & RoomData.RoomSettingFlags.VOTE_ALLOWED) != 0;
                m_collisionsActive.value = (roomOptions.RoomSettings & RoomData.RoomSettingFlags.COLLISIONS_ACTIVE) != 0;
                m_currentAdh.value = RoomAdhToIndex((RoomData.AdhLimitFlags)roomOptions.RoomAdhLimit);
            }
        }

        private static int RoomAdhToIndex(RoomData.AdhLimitFlags limit)
        {
            // Maps the adhesion limit to an index: NONE 0, ADH_90 1, ADH_100 2, ADH_110 3, ADH_120
            // 4. Any other value also gives 0.
            return limit switch
            {
                RoomData.AdhLimitFlags.NONE => 0,
                RoomData.AdhLimitFlags.ADH_90 => 1,
                RoomData.AdhLimitFlags.ADH_100 => 2,
                RoomData.AdhLimitFlags.ADH_110 => 3,
                RoomData.AdhLimitFlags.ADH_120 => 4,
                _ => 0
            };
        }

        private void SubscribeOnRoomOptionsChanged(bool subscribe)
        {
            // Without a client, the stored delegate is only cleared and no event is touched.
            if (NetworkController.InstanceGame.Client == null)
            {
                m_roomOptionUpdAction = null;
                return;
            }
            
            if (subscribe && m_roomOptionUpdAction == null)
            {
                m_roomOptionUpdAction = OnRoomOptionsChangedHandler;
                NetworkController.InstanceGame.Client.RoomOptionsChanged += m_roomOptionUpdAction;
            }
            else if (!subscribe && m_roomOptionUpdAction != null)
            {
                NetworkController.InstanceGame.Client.RoomOptionsChanged -= m_roomOptionUpdAction;
                m_roomOptionUpdAction = null;
            }
        }

        /// <summary>
        /// Entering a room attaches to the client's option changes and loads the new room's options
        /// in full.
        /// </summary>
        private void OnEnterRoomHandler()
        {
            SubscribeOnRoomOptionsChanged(true);
            UpdateRoomOptions(NetworkController.InstanceGame?.CurrentRoomOptions);
        }

        private void OnLeaveRoomHandler()
        {
            SubscribeOnRoomOptionsChanged(false);
        }
    }
}
