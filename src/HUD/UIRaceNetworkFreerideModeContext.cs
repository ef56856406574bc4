/*
 * Runs the freeride multiplayer HUD. It turns hotkeys into panels for voting, race creation, race
 * joining and stats, posts notifications for subroom and vote events, and keeps bound properties
 * for the view up to date. Awake fetches the server vote system, Start subscribes to its
 * vote-start event and OnDestroy unsubscribes. OnActivate resolves the stats and report contexts
 * and hooks their events, and OnDeactivate unhooks them. Callbacks from the base class refresh the
 * pending-room counter, turn local car spawning off for tandem and XDS races and back on
 * afterwards, and show the waiting-players panel for rooms the local player created or joined.
 */
using System;
using Binding;
using GameOverlay;
using SyncMultiplayer;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace HUD
{
	/// <summary>
	/// Freeride variant of the network HUD. Hotkey handling, subroom notifications and panel
	/// routing sit on top of the base mode context.
	/// </summary>
	public class UIRaceNetworkFreerideModeContext : UIRaceNetworkModeContext
	{
		protected override void Awake()
		{
			base.Awake();
			// The vote system is fetched here because Start, which runs after Awake, subscribes to
			// it straight away.
			this.m_votesController = NetworkController.InstanceGame.systems.Get<NetGameServerVoteSystem>();
			// A buttons panel assigned in the scene takes priority, and the child search is only a
			// fallback.
			if (this.m_buttonsPanel == null)
			{
				this.m_buttonsPanel = base.GetComponentInChildren<UIMultiplayerButtonsPanel>();
			}
		}

		protected override void Start()
		{
			base.Start();
			this.m_votesController.onVoteStart += this.OnVoteStart;
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();
			// Hotkeys are polled only when the drift HUD is off, canUseHotkey holds, the UI is not
			// hidden and no race panel is already open. Several keys pressed in the same tick each
			// run their Show call in this order.
			if (!this.m_showDriftHUD.value && this.canUseHotkey && !KeepAliveManager.isUIHidden && !this.IsRaceContextActive())
			{
				if (this.m_inputManager.IsActionPressed(GameInput.ActionType.RaceStats))
				{
					this.ShowStatsPanel();
				}
				if (this.m_inputManager.IsActionPressed(GameInput.ActionType.VoteMap))
				{
					this.ShowVotePanel();
				}
				if (this.m_inputManager.IsActionPressed(GameInput.ActionType.RaceCreate))
				{
					this.ShowRaceCreatePanel();
				}
				if (this.m_inputManager.IsActionPressed(GameInput.ActionType.RaceJoin))
				{
					this.ShowRaceJoinPanel();
				}
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			this.m_votesController.onVoteStart -= this.OnVoteStart;
		}

		protected override void OnActivate()
		{
			base.OnActivate();
			// The stats context is looked up once and then cached for later activations.
			if (this.m_stats == null)
			{
				this.m_stats = this.owner.Get<UIRaceStatsContext>();
			}
			UIRaceStatsContext stats = this.m_stats;
			if (stats != null)
			{
				// Each handler is removed before it is added, so activating more than once never
				// leaves it subscribed twice.
				stats.onClickedItem -= this.OnClickedStats;
				stats.onClickedItem += this.OnClickedStats;
				stats.showUIRaceStatsAction -= this.OnShowUIRaceStatsHandler;
				stats.showUIRaceStatsAction += this.OnShowUIRaceStatsHandler;
			}
			if (this.m_report == null)
			{
				this.m_report = this.owner.Get<UIReportContext>();
			}
			UIReportContext report = this.m_report;
			if (report != null)
			{
				report.showUIReportPanelAction += this.OnShowUIReportPanelHandler;
			}
			UIVoteContext.voteContextActivatedAction += this.OnVoteContextActivatedHandler;
		}

		protected override void Update()
		{
			base.Update();
			// Exposed as a 0/1 flag: the value is 1 while the vote system has a current vote,
			// otherwise 0.
			this.m_countVote.value = ((this.m_votesController.currentVote == null) ? 0 : 1);
		}

		protected override void OnDeactivate()
		{
			base.OnDeactivate();
			UIRaceStatsContext stats = this.m_stats;
			if (stats != null)
			{
				stats.onClickedItem -= this.OnClickedStats;
				stats.showUIRaceStatsAction -= this.OnShowUIRaceStatsHandler;
			}
			UIReportContext report = this.m_report;
			if (report != null)
			{
				report.showUIReportPanelAction -= this.OnShowUIReportPanelHandler;
			}
			UIVoteContext.voteContextActivatedAction -= this.OnVoteContextActivatedHandler;
		}

		protected override bool OnEscape()
		{
			// Escape is consumed only when the player is in a subroom whose numeric state is above
			// 1 and the UI is visible. In that case a confirmation is shown whose Yes action quits
			// the room. Returning false leaves escape handling to others.
			if (this.roomsController.myRoom != null && (int)this.roomsController.myRoom.state > 1 && !KeepAliveManager.isUIHidden)
			{
				UIMessageBox.ShowQuestion(LocalizationKeys.subroom_quit_question.Localized(), null, LocalizationKeys.Cancel.Localized(), new Action(this.roomsController.QuitMyRoom), LocalizationKeys.Yes.Localized());
				return true;
			}
			return false;
		}

		/// <summary>
		/// Counts rooms that are waiting for players, were created by someone else and have at
		/// least one runtime player. The notify color follows the last match in enumeration order.
		/// For example, with three rooms of which two match, the count becomes 2 and the color
		/// comes from the second match. With no match the count drops to 0 and the color keeps its
		/// previous value.
		/// </summary>
		public void RefreshNotifyCount()
		{
			SubroomInfo subroomInfo = null;
			int num = 0;
			foreach (SubroomInfo subroomInfo2 in this.roomsController.roomInfos)
			{
				if (subroomInfo2.state == SubroomState.WaitingPlayers && subroomInfo2.creatorId != Overlay.instance.player.id && subroomInfo2.runtimePlayers.Count > 0)
				{
					num++;
					subroomInfo = subroomInfo2;
				}
			}
			if (subroomInfo != null)
			{
				this.m_colorNotify.value = UIRaceNetworkModeContext.subroomColor[subroomInfo.subroomMode];
			}
			this.m_countNotify.value = num;
		}

		/// <summary>
		/// True if any of the six multiplayer panels is non-empty and enabled. FixedUpdate uses
		/// this to ignore hotkeys while a panel is up.
		/// </summary>
		protected bool IsRaceContextActive()
		{
			return UIRaceNetworkModeContext.IsContextNonEmptyAndEnabled(this.owner.Get<UIRaceStatsContext>()) || UIRaceNetworkModeContext.IsContextNonEmptyAndEnabled(this.owner.Get<UIPlayersWaitingContext>()) || UIRaceNetworkModeContext.IsContextNonEmptyAndEnabled(this.owner.Get<UIWatchPlayerContext>()) || UIRaceNetworkModeContext.IsContextNonEmptyAndEnabled(this.owner.Get<UIVoteContext>()) || UIRaceNetworkModeContext.IsContextNonEmptyAndEnabled(this.owner.Get<UICreateCompetitionContext>()) || UIRaceNetworkModeContext.IsContextNonEmptyAndEnabled(this.owner.Get<UIJoinCompetitionContext>());
		}

		/// <summary>
		/// This only ever re-enables spawning, and only when the local player is a member of the
		/// room.
		/// </summary>
		private void SetLocalPlayerCarSpawn(SubroomInfo info)
		{
			if (info.ContainsPlayer(NetworkController.InstanceGame.LocalPlayer))
			{
				PlayerCarControl.instance.SetCanSpawnCarInMP(true);
			}
		}

		protected override void OnRoomOperation(SubroomInfo info, SubroomOperation operation)
		{
			base.OnRoomOperation(info, operation);
			// The pending-room badge is recomputed after every room operation.
			this.RefreshNotifyCount();
		}

		protected override void OnSubroomSpawn(SubroomInfo info)
		{
			base.OnSubroomSpawn(info);
			NetworkPlayer networkPlayer = NetworkController.InstanceGame.FindPlayer(info.creatorId);
			// An unknown creator gives an empty name instead of skipping the notification.
			string text = (networkPlayer != null) ? networkPlayer.FilteredNickNameWithPlatformIcon : string.Empty;
			string text2 = LocalizationKeys.network_room_mode_.AddLocalized(info.subroomMode.ToString().ToLower());
			// TandemXDS rooms that lack the XDSCollide flag get a SafeMode sprite tag appended to
			// the mode text.
			string text3 = ((info.subroomMode == SubroomMode.TandemXDS && !info.settings.xdsFlags.HasFlag(SubroomFlags.XDSCollide)) ? " <sprite name=\"SafeMode\"/>" : string.Empty);
			text2 += text3;
			string msg = LocalizationKeys.network_notif_create_room.LocalizedFormat(new object[]
			{
				text,
				text2
			});
			Color color;
			// Modes with no entry in the color table fall back to white.
			if (!UIRaceNetworkModeContext.subroomColor.TryGetValue(info.subroomMode, out color))
			{
				color = Color.white;
			}
			// The condition passed with the message holds only while the room is still waiting for
			// players and still known to the rooms controller.
			UINotifications.instance.Add(msg, color, () => info.state == SubroomState.WaitingPlayers && this.roomsController.ContainsRoom(info));
			// The creator is taken straight to the waiting-players panel for their own room.
			if (info.creatorId == Overlay.instance.player.id)
			{
				UIPlayersWaitingContext.Show(this.owner, info);
			}
		}

		protected override void OnSubroomJoined(SubroomInfo info)
		{
			base.OnSubroomJoined(info);
			if (info != null)
			{
				UIPlayersWaitingContext.Show(this.owner, info);
			}
		}

		protected override void OnSubroomStartRace(SubroomInfo info)
		{
			SubroomMode subroomMode = info.subroomMode;
			// Spawning is switched off for the three tandem/XDS modes before the base handler
			// runs. SetLocalPlayerCarSpawn turns it back on when results arrive or the room is
			// destroyed.
			if (subroomMode == SubroomMode.TandemXDS || subroomMode == SubroomMode.Tandem || subroomMode == SubroomMode.XDS)
			{
				PlayerCarControl.instance.SetCanSpawnCarInMP(false);
			}
			base.OnSubroomStartRace(info);
			// Creation, waiting, join and stats panels are closed once a race starts.
			this.HideWidgets();
		}

		protected override void OnSubroomRaceResult(SubroomInfo info)
		{
			this.SetLocalPlayerCarSpawn(info);
			base.OnSubroomRaceResult(info);
		}

		protected override void OnSubroomLocalFinished(SubroomInfo info)
		{
			base.OnSubroomLocalFinished(info);
			// A disqualification shows a red message. Its reason key is built from the lower-cased
			// enum name, and the method then returns before the finish message.
			if (info.disqualifyReason != DisqualifyReason.None)
			{
				string msg = LocalizationKeys.player_disqualified.Localized() + ": " + LocalizationKeys.xds_rsn_.AddLocalized(info.disqualifyReason.ToString().ToLower());
				UINotifications.instance.Add(msg, Color.red, null);
				return;
			}
			string arg = this.roomsController.myLastResult.asString;
			// For Russian the result string is put on its own line inside the same format.
			if (LocalizationService.languageMeta.languageType == SystemLanguage.Russian)
			{
				UINotifications.instance.Add(LocalizationKeys.network_race_msg_finish.LocalizedFormat(new object[]
				{
					"\n" + arg
				}), Color.cyan, null);
				return;
			}
			UINotifications.instance.Add(LocalizationKeys.network_race_msg_finish.LocalizedFormat(new object[]
			{
				arg
			}), Color.cyan, null);
		}

		protected override void OnSubroomDestroy(SubroomInfo info)
		{
			this.SetLocalPlayerCarSpawn(info);
			base.OnSubroomDestroy(info);
			// Rooms created by other players are also removed from the join panel's list.
			if (info.creatorId != Overlay.instance.player.id)
			{
				this.owner.Get<UIJoinCompetitionContext>().RemoveRoomById(info.id);
			}
		}

		private void OnShowUIRaceStatsHandler(bool showStats)
		{
			// The stats, report and vote handlers all pass their visibility flag to
			// SetBlockPlayerController, so player control is blocked while that panel is shown.
			base.SetBlockPlayerController(showStats);
		}

		private void OnShowUIReportPanelHandler(bool showReport)
		{
			base.SetBlockPlayerController(showReport);
		}

		private void OnVoteContextActivatedHandler(bool activated)
		{
			base.SetBlockPlayerController(activated);
		}

		/// <summary>
		/// Nothing is posted when there is no network game.
		/// </summary>
		private void OnVoteStart(VoteType voteType, string creatorUID)
		{
			NetworkGame instanceGame = NetworkController.InstanceGame;
			if (instanceGame == null)
			{
				return;
			}
			NetworkPlayer networkPlayerByUID = this.GetNetworkPlayerByUID(instanceGame, creatorUID);
			string text = (networkPlayerByUID != null) ? networkPlayerByUID.FilteredNickNameWithPlatformIcon : string.Empty;
			// The vote target is turned into display text by vote type. Map and Light targets are
			// localized, Night targets are localized and lower-cased, and Kick and Ban targets are
			// treated as player UIDs and replaced by the nickname, or by an empty string if not
			// found. Other types keep the raw target.
			string text2 = this.m_votesController.currentVote.GetTarget();
			switch (voteType)
			{
			case VoteType.Map:
				text2 = LocalizationService.Localize(text2);
				break;
			case VoteType.Night:
				text2 = LocalizationService.Localize(text2).ToLower();
				break;
			case VoteType.Light:
				text2 = LocalizationService.Localize(text2);
				break;
			case VoteType.Kick:
			case VoteType.Ban:
			{
				NetworkPlayer networkPlayerByUID2 = this.GetNetworkPlayerByUID(instanceGame, text2);
				text2 = ((networkPlayerByUID2 != null) ? networkPlayerByUID2.FilteredNickNameWithPlatformIcon : string.Empty);
				break;
			}
			}
			// The message key is the vote prefix key joined with the lower-cased vote type name,
			// filled with the creator name and the target text.
			string msg = LocalizationService.LocalizeFormat(LocalizationKeys.network_notif_create_vote_.KeyValue + voteType.ToString().ToLower(), new object[]
			{
				text,
				text2
			});
			// The condition holds only while a vote is still current.
			UINotifications.instance.Add(msg, Color.blue, () => this.m_votesController != null && this.m_votesController.currentVote != null);
		}

		private void OnClickedStats(UIRaceStatsContext.PlayerStatsItem item)
		{
			// In friends mode a click invites the selected friend instead of watching the clicked
			// player. If nothing is selected the click does nothing.
			if (this.m_stats.isFriendsMode)
			{
				UIRaceStatsContext.FriendsItem friendsItem = this.m_stats.friendsList.GetSelected() as UIRaceStatsContext.FriendsItem;
				if (friendsItem != null)
				{
					Overlay.instance.InviteFriend(friendsItem.player.id);
					// The invite goes through Overlay either way. Recording it in the game's
					// invited list is skipped when there is no network game.
					NetworkGame instanceGame = NetworkController.InstanceGame;
					if (instanceGame == null)
					{
						return;
					}
					instanceGame.AddToInvitedFriends(friendsItem.player.id);
				}
				return;
			}
			this.m_stats.StartWatchPlayer(item);
		}

		public void ShowUIHUDMultiplayerButtonsPanel(bool value)
		{
			this.m_multiplayerButtonsVisible.value = value;
		}

		public void ShowVotePanel()
		{
			if (!this.canUseHotkey)
			{
				return;
			}
			if (this.AllowedPerformHUDActionOfType(UIRaceNetworkFreerideModeContext.HUDAction.Vote))
			{
				this.owner.HideAllAndPush<UIVoteContext>();
				return;
			}
			// A denied action shows a three-second message instead of opening the panel.
			GUICommonGodVoice.ShowText(LocalizationKeys.unable_perform_mp_hud_action.Localized(), 3f, null, false);
		}

		public void ShowRaceCreatePanel()
		{
			if (!this.canUseHotkey)
			{
				return;
			}
			if (!this.AllowedPerformHUDActionOfType(UIRaceNetworkFreerideModeContext.HUDAction.Create))
			{
				GUICommonGodVoice.ShowText(LocalizationKeys.unable_perform_mp_hud_action.Localized(), 3f, null, false);
				return;
			}
			// Race creation is blocked when the last used track needs a DLC that is not installed.
			// The message names the track and stays ten seconds.
			global::DB.Meta.Track byId = this.m_model.GetById<global::DB.Meta.Track>(this.m_gamePrefs.globals.lastTrackId);
			if (byId != null && byId.dlcCode != DLCCode.None && !Overlay.instance.IsDLCInstalled(byId.dlcCode))
			{
				GUICommonGodVoice.ShowText(LocalizationKeys.no_dlc_track_goodvoice.LocalizedFormat(new object[]
				{
					LocalizationService.Localize(byId.name)
				}), 10f, null, false);
				return;
			}
			this.owner.HideAllAndPush<UICreateCompetitionContext>();
		}

		public void ShowRaceJoinPanel()
		{
			if (!this.canUseHotkey)
			{
				return;
			}
			if (this.AllowedPerformHUDActionOfType(UIRaceNetworkFreerideModeContext.HUDAction.Join))
			{
				this.owner.HideAllAndPush<UIJoinCompetitionContext>();
				return;
			}
			GUICommonGodVoice.ShowText(LocalizationKeys.unable_perform_mp_hud_action.Localized(), 3f, null, false);
		}

		public void ShowStatsPanel()
		{
			// Does nothing if stats or the waiting-players panel is already open. While watching a
			// player, stats is pushed without the hide-all step. Otherwise everything is hidden
			// first.
			if (UIRaceNetworkModeContext.IsContextNonEmptyAndEnabled(this.owner.Get<UIRaceStatsContext>()) || UIRaceNetworkModeContext.IsContextNonEmptyAndEnabled(this.owner.Get<UIPlayersWaitingContext>()))
			{
				return;
			}
			if (UIRaceNetworkModeContext.IsContextNonEmptyAndEnabled(this.owner.Get<UIWatchPlayerContext>()))
			{
				this.owner.Push<UIRaceStatsContext>();
				return;
			}
			this.owner.HideAllAndPush<UIRaceStatsContext>();
		}

		/// <summary>
		/// Returns false when there is no game or no room options. Create and Join share one test
		/// that passes if any of the CreateRoom, JoinRoom or KickCreatedRooms bits is set, so
		/// settings with only JoinRoom still allow Create. Vote needs the Vote bit, and None is
		/// always refused.
		/// </summary>
		private bool AllowedPerformHUDActionOfType(UIRaceNetworkFreerideModeContext.HUDAction actionType)
		{
			NetworkGame instanceGame = NetworkController.InstanceGame;
			bool flag = instanceGame != null && instanceGame.CurrentRoomOptions != null;
			if (actionType == UIRaceNetworkFreerideModeContext.HUDAction.Create || actionType == UIRaceNetworkFreerideModeContext.HUDAction.Join)
			{
				return flag && (instanceGame.CurrentRoomOptions.RoomSettings & (RoomServerSettings.CreateRoom | RoomServerSettings.JoinRoom | RoomServerSettings.KickCreatedRooms)) > RoomServerSettings.None;
			}
			return actionType == UIRaceNetworkFreerideModeContext.HUDAction.Vote && flag && (instanceGame.CurrentRoomOptions.RoomSettings & RoomServerSettings.Vote) > RoomServerSettings.None;
		}

		public void ToggleExpand()
		{
			if (!this.canUseHotkey)
			{
				return;
			}
			// Expands or collapses the multiplayer buttons panel, but only when hotkeys are
			// allowed.
			this.m_buttonsPanel.Toggle();
		}

		public void SpawnRoom(SubroomSettings settings)
		{
			// Room creation is handed straight to the rooms controller with the settings
			// unchanged.
			this.roomsController.SpawnRoom(settings);
		}

		public void HideWidgets()
		{
			this.owner.Hide<UICreateCompetitionContext>();
			this.owner.Hide<UIPlayersWaitingContext>();
			this.owner.Hide<UIJoinCompetitionContext>();
			this.owner.Hide<UIRaceStatsContext>();
		}

		public UnityEngine.U2D.SpriteAtlas subroomModeIcons
		{
			get
			{
				return this.m_subroomModeIcons;
			}
		}

		public bool canUseHotkey
		{
			get
			{
				// Hotkeys are allowed only while the base class's subroom-mode value is negative.
				return this.m_subroomModeInt.value < 0;
			}
		}

		[SerializeField]
		private UnityEngine.U2D.SpriteAtlas m_subroomModeIcons;

		/// <summary>
		/// Bound value for the badge counting pending rooms from other players, set by
		/// RefreshNotifyCount.
		/// </summary>
		private Binding.IntProperty m_countNotify = new Binding.IntProperty(0);

		private Binding.ColorProperty m_colorNotify = new Binding.ColorProperty(Color.white);

		/// <summary>
		/// Set every Update to 1 while a vote runs and 0 otherwise.
		/// </summary>
		private Binding.IntProperty m_countVote = new Binding.IntProperty(0);

		/// <summary>
		/// Starts visible and is changed only through ShowUIHUDMultiplayerButtonsPanel.
		/// </summary>
		private Binding.BoolProperty m_multiplayerButtonsVisible = new Binding.BoolProperty(true);

		private NetGameServerVoteSystem m_votesController;

		private UIMultiplayerButtonsPanel m_buttonsPanel;

		private UIRaceStatsContext m_stats;

		private UIReportContext m_report;

		/// <summary>
		/// Kinds of HUD action checked by AllowedPerformHUDActionOfType. Create and Join share one
		/// permission test, and Vote has its own.
		/// </summary>
		private enum HUDAction
		{
			None = -1,
			Create,
			Join,
			Vote
		}
	}
}
