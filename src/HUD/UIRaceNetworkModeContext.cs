/*
 * Keeps the network race HUD in step with the subroom system and the live players. Awake
 * subscribes to subroom operations, Start caches the local player and starts a once-per-second
 * player count refresh, and OnActivate takes the current state as the race state. OnRoomOperation
 * routes each operation to a virtual handler. A subroom view lives from race start until that
 * room's result or destruction, and Update drives it while it exists. On a result the code posts
 * chat messages, awards experience by placement and pushes a post-combat screen, waiting for an
 * active finish screen first.
 */
using System;
using System.Collections.Generic;
using Binding;
using DG.Tweening;
using DI;
using GameOverlay;
using I2.Loc;
using SolreLia.AI;
using SyncMultiplayer;
using UnityEngine;

namespace HUD
{
	/// <summary>
	/// Предок контекстов для мультиплеерных и фрирайдных режимов, в которых выводят очки дрифта
	/// </summary>
	public abstract class UIRaceNetworkModeContext : UIRaceModeContext
	{
		#region Binding

		/// <summary>
		/// Encodes the subroom phase: -1 while no subroom view exists, the mode's byte value once a
		/// race starts, and int.MaxValue after the local player finishes.
		/// </summary>
		protected IntProperty m_subroomModeInt = new IntProperty(-1);

		protected StringProperty m_playersNumber = new StringProperty();

		protected StringProperty m_pairNick1 = new StringProperty();
		protected StringProperty m_pairNick2 = new StringProperty();
		protected StringProperty m_pairPoints1 = new StringProperty();
		protected StringProperty m_pairPoints2 = new StringProperty();

		protected IntProperty m_playerInputType1 = new IntProperty();
		protected IntProperty m_playerInputType2 = new IntProperty();

		protected StringProperty m_time = new StringProperty();
		protected StringProperty m_penalty = new StringProperty();
		protected StringProperty inGameTime = new StringProperty();

		protected StringProperty m_subroomModeName = new StringProperty();
		protected StringProperty m_subroomConfigName = new StringProperty();

		/// <summary>
		/// Starts at -1, which DateTime.Minute (0 to 59) never returns, so the first Update always
		/// writes the clock.
		/// </summary>
		protected int m_oldInGameTimeMinute = -1;

		protected BoolProperty m_isPenaltyGrowing = new BoolProperty();

		public BoolProperty isTandemMode = new BoolProperty();
		public BoolProperty isTandemChaser = new BoolProperty();
		public FloatProperty tandemFactor = new FloatProperty(0f);

		public BoolProperty isDriftMode = new BoolProperty(true);
		public BoolProperty showDriftHUD = new BoolProperty(true);
		public BoolProperty showInclinometer = new BoolProperty(true);
		public BoolProperty isWaitingOpponent = new BoolProperty(false);

		public BoolProperty localBadConnection = new BoolProperty(false);
		public BoolProperty pairBadConnection1 = new BoolProperty(false);
		public BoolProperty pairBadConnection2 = new BoolProperty(false);

		/// <summary>
		/// Used only as the denominator of the player count text, so 5 connected players show as "5
		/// / 16"; it does not limit joins.
		/// </summary>
		const int MAX_PLAYERS_IN_ROOM = 16;

		// Данные для таблицы результатов
		private ListProperty m_playersList = new ListProperty();
		/// <summary>
		/// Reused between refreshes and sorted in place; after RefreshPlayerList, entry i is shown
		/// by list item i of m_playersList.
		/// </summary>
		List<InvalidatedRoomResult> m_placesHelper = new List<InvalidatedRoomResult>();

		/// <summary>
		/// Перечень цветов для режимов
		/// </summary>
		public static Dictionary<SubroomMode, Color> subroomColor
		{
			// Builds a new dictionary on every access, so changes made by a caller are lost; a
			// mode missing from it makes the indexer throw KeyNotFoundException.
			get {
				Dictionary<SubroomMode, Color> dictionary = new Dictionary<SubroomMode, Color>();
				dictionary.Add(SubroomMode.TimeAttack, UIUtils.HexToColor("cd1a01"));
				dictionary.Add(SubroomMode.TandemXDS,  UIUtils.HexToColor("a213a7"));
				dictionary.Add(SubroomMode.TeamDrift,  UIUtils.HexToColor("ff8005"));
				dictionary.Add(SubroomMode.DriftDuel,  UIUtils.HexToColor("ffe900"));
				dictionary.Add(SubroomMode.FreeXDS,    UIUtils.HexToColor("00beff"));
				dictionary.Add(SubroomMode.Freeride,   UIUtils.HexToColor("5dd000"));
				return dictionary;
			}
		}

		#endregion

		#region Events

		[SerializeField]
		protected Color m_winnerColor;
		[SerializeField]
		protected Color m_noWinnerColor;

		/// <summary>
		/// The last values pushed to the bound connection properties, so a property is assigned
		/// only when the flag really changes.
		/// </summary>
		protected bool   m_badConnectionBool;
		protected bool   m_pairBadConnection1Bool;
		protected bool   m_pairBadConnection2Bool;

		#endregion

		#region Data

		/// <summary>
		/// Null when the current state is not a SyncNetFreerideRaceModeState, because OnActivate
		/// assigns it with an "as" cast.
		/// </summary>
		public SyncNetFreerideRaceModeState raceState { get; protected set; }

		protected GameInput.InputManager m_inputManager;
		protected NetworkPlayer m_networkLocalPlayer;

		NetGameSubroomsSystem m_roomsController;
		/// <summary>
		/// Exposes the subroom system resolved in Awake, which is also the source of
		/// OnRoomOperation calls.
		/// </summary>
		public NetGameSubroomsSystem roomsController => m_roomsController;

		/// <summary>
		/// Resolved lazily by OnShowDriftHUDChanged and kept once it is found.
		/// </summary>
		private UIRaceNetworkFreerideModeContext m_raceNetworkFreerideModeContext;

		/// <summary>
		/// Non-null from OnSubroomStartRace until OnSubroomRaceResult or OnSubroomDestroy gets the
		/// same room; Update chooses its path on this reference.
		/// </summary>
		protected SubroomView m_subroomView;

		#endregion

		#region UI implementation

		/// <summary>
		/// Bundles one pair slot's bound properties so RefreshPairPlayersPoints can address each
		/// slot by index.
		/// </summary>
		private class PairPlayerInfo
		{
			public StringProperty nick;
			public StringProperty points;
			public IntProperty playerInputType;
		}
		private List<PairPlayerInfo> m_helperPairPlayers;
		/// <summary>
		/// One ranked row per room player, filled from a validated result when one exists and
		/// otherwise from the live runtime player.
		/// </summary>
		private class InvalidatedRoomResult
		{
			public PlayerId playerId;
			public string name;
			public int points;
			public int raceProgress;
			public float raceTime;
			public bool disqualified;
		}

		#endregion

		/// <summary>
		/// Every subscription made here is removed in OnDestroy; a handler added here without a
		/// matching removal there would stay attached to the shared subroom system.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			// контроллер управления переключениями между комнатами (обсервер / игра)
			m_roomsController = NetworkController.InstanceGame.systems.Get<NetGameSubroomsSystem>();
			// The subroom system sends operations for every room in the online game, not only the
			// one this context shows.
			m_roomsController.onSubroomOperation += OnRoomOperation;

			// An input manager assigned before Awake is kept; the shared instance is used only as
			// a fallback.
			if (m_inputManager == null)
				m_inputManager = GameInput.InputManager.instance;

			isDriftMode.OnValueChanged += OnDriftModeValueChanged;
			showDriftHUD.OnValueChanged += OnShowDriftHUDChanged;
		}

		/// <summary>
		/// Any change of drift mode starts scoring afresh: drift event popups, the race state
		/// points and the drift point action are all reset. It needs raceState to have been set by
		/// OnActivate.
		/// </summary>
		private void OnDriftModeValueChanged()
		{
			UIDriftEventsContext.Clear();
			raceState.ResetPoints();

			// raceDpAction is a Unity object, so this checks both for null and for a destroyed
			// object.
			if(raceDpAction)
			{
				raceDpAction.ResetAll();
			}
		}

		private void OnShowDriftHUDChanged()
		{
			// Looked up through owner only until found; later calls reuse the cached context.
			if (!m_raceNetworkFreerideModeContext) 
				m_raceNetworkFreerideModeContext = owner.Get<UIRaceNetworkFreerideModeContext>();

			// A hidden or disabled freeride context is left untouched, so its button panel is not
			// synced to showDriftHUD.
			if(m_raceNetworkFreerideModeContext && m_raceNetworkFreerideModeContext.isActiveAndEnabled)
			{
				m_raceNetworkFreerideModeContext.ShowUIHUDMultiplayerButtonsPanel(showDriftHUD.value);
			}
		}

		public void SetShowDriftHUDValue(bool value)
		{
			// Returns early so an unchanged value does not raise OnShowDriftHUDChanged.
			if (showDriftHUD.value == value)
				return;

			showDriftHUD.value = value;
		}

		protected override void Start()
		{
			base.Start();

			m_networkLocalPlayer = NetworkController.InstanceGame.LocalPlayer;

			// Calls UpdateOneSecond at once and then every second for the object's lifetime;
			// nameof keeps the string in step if the method is renamed.
			InvokeRepeating(nameof(UpdateOneSecond), 0f, 1f);
		}

		protected override void OnDestroy()
		{
			// Uses m_roomsController from Awake, so Awake must have run for this object.
			m_roomsController.onSubroomOperation -= OnRoomOperation;

			isDriftMode.OnValueChanged -= OnDriftModeValueChanged;
			showDriftHUD.OnValueChanged -= OnShowDriftHUDChanged;

			base.OnDestroy();
		}

		protected override void OnActivate()
		{
			base.OnActivate();

			// Read on every activation, so the context picks up the race state of the state active
			// at that moment.
			raceState = States.current as SyncNetFreerideRaceModeState;
		}

		/// <summary>
		/// Обновления, происходящие раз в секунду
		/// </summary>
		protected virtual void UpdateOneSecond()
		{
			RefreshPlayersNumber();
		}

		protected override void Update()
		{
			base.Update();

			// While a subroom race view exists it drives its own per-frame work; otherwise the HUD
			// is in free roaming, drift mode is forced on and the drift points are refreshed from
			// the race state.
			if (m_subroomView != null)
				m_subroomView.Update();
			else
			{
				isDriftMode.value = true;
				RefreshDriftPointAction();
			}

			// Shows wall clock time, not race time, and reformats only when the minute changes: at
			// 14:07 the text is built once and not again until 14:08.
			int inGameCurTime = DateTime.Now.Minute;
			if (m_oldInGameTimeMinute != inGameCurTime)
			{
				m_oldInGameTimeMinute = inGameCurTime;
				inGameTime.value = UIUtils.TimeToHH_MMString(DateTime.Now.Hour, inGameCurTime);
			}

			// Runs every frame; m_networkLocalPlayer is set in Start, which Unity runs before the
			// first Update.
			CheckBadConectionForLocalPlayer();
		}

		public void RefreshDriftPointAction()
		{
			// Drift points are shown only in drift mode and once a race state is known.
			if (isDriftMode.value && raceState != null)
			{
				RefreshDriftPointAction(raceState.currentDriftPoints);
			}
		}

		/// <summary>
		/// Отобразить количество игроков в мультиплеерной игре
		/// </summary>
		void RefreshPlayersNumber()
		{
			// Counts every player in the network game, not the players in one subroom.
			m_playersNumber.value = $"{NetworkController.InstanceGame.Players.Count} / {MAX_PLAYERS_IN_ROOM}";
		}

		protected static bool IsContextNonEmptyAndEnabled(BaseContext context)
		{
			return context != null && context.isActiveAndEnabled;
		}

		protected NetworkPlayer GetNetworkPlayerByUID(NetworkGame networkGame, string uidString)
		{
			// A uid string that is not an unsigned number returns null without a lookup, and a
			// null networkGame also yields null through the ?. operator.
			return (ulong.TryParse(uidString, out ulong uid)) ? networkGame?.FindPlayer(uid) : null;
		}

		/// <summary>
		/// Основной обработчик сообщений роомконтроллера
		/// Эти сообщения приходят не только для привязанной к конкретному контексту комнаты,
		/// они приходят на сообщения о текущих комнатах в онлайн игре
		/// </summary>
		/// <param name="info">Инфо о комнате</param>
		/// <param name="operation">Операция</param>
		protected virtual void OnRoomOperation(SubroomInfo info, SubroomOperation operation)
		{
			// Operations with empty cases are accepted without action, so only values missing from
			// this switch reach the error log.
			switch (operation)
			{
				case SubroomOperation.Spawn: { OnSubroomSpawn(info); break; }
				case SubroomOperation.LocalFinished: { OnSubroomLocalFinished(info); break; }
				case SubroomOperation.Destroy: { OnSubroomDestroy(info); break; }
				case SubroomOperation.StartRace: { OnSubroomStartRace(info); break; }
				case SubroomOperation.RaceResult: { OnSubroomRaceResult(info); break; }
				case SubroomOperation.Join: { OnSubroomJoined(info); break; }
				case SubroomOperation.Leave: { break; }
				case SubroomOperation.RequestJoin: { break; }
				case SubroomOperation.RequestJoinNegative: { break; }
				case SubroomOperation.JoinerReady: { break; }
				case SubroomOperation.ShowResults: { break; }
				case SubroomOperation.OtherFinished: { break; }
				default:
				{
					GameLog.Print(AlertLevel.Error, "Multiplayer", $"OnRoomOperation> not supported room operation");
					break;
				}
			}
		}

		/// <summary>
		/// Подключение в комнату-сабрум
		/// В мультиплеере
		/// </summary>
		/// <param name="info">Инфо о подключившейся комнате</param>
		protected virtual void OnSubroomSpawn(SubroomInfo info) { }
		/// <summary>
		/// Обработка события что игрок заджоинился в комнату
		/// (оно распространяется на всех - кроме создателя комнаты)
		/// </summary>
		/// <param name="info">Информация о комнате-сабруме</param>
		protected virtual void OnSubroomJoined(SubroomInfo info) { }

		/// <summary>
		/// Обработчик сообщения о том, что комната перешла в состояние начала гонки
		/// Данная ветка вызывается спустя время указанное в префабе, используемом для завтупа в комнату
		/// Например, время начала гонки в 3-х секундном префабе старта гонки, будет на 3 секунды позже чем вызвалось
		/// это событие
		/// </summary>
		/// <param name="info">Информация о комнате-сабруме</param>
		protected virtual void OnSubroomStartRace(SubroomInfo info)
		{
			// Any started room replaces the current view reference; the previous view is not
			// destroyed here.
			m_subroomView = SubroomView.Create(this, info);

			// The mode goes through a byte cast before being stored in the int property.
			m_subroomModeInt.value = (byte)info.subroomMode;
			// The localization key is the mode prefix plus the lower-cased enum name.
			m_subroomModeName.value = LocalizationKeys.network_room_mode_.AddLocalized(info.subroomMode.ToString().ToLower());
			m_subroomConfigName.value = info.pointName;
		}

		/// <summary>
		/// Локальный игрок финишировал первым на гоночном этапе комнаты
		/// В основном это обработка визуального отображения призывавшего к финишу
		/// движения и очков
		/// </summary>
		/// <param name="info">Информация комнате-сабруме</param>
		protected virtual void OnSubroomLocalFinished(SubroomInfo info)
		{
			// int.MaxValue marks "finished, view still alive", apart from -1 and the mode values.
			m_subroomModeInt.value = int.MaxValue;
			UIDriftEventsContext.Clear();

			isDriftMode.value = false;

			// The lambda reads info.state when the finish screen raises its event, not now, so a
			// state change in between decides whether the waiting marker is shown.
			owner.Get<UIFinishContext>().onFinishedEvent += () =>
			{
				if (info.state == SubroomState.WaitingResults || info.state == SubroomState.WaitingSecondRace)
				{
					isWaitingOpponent.value = true;
				}
			};
		}

		/// <summary>
		/// Результаты сабрума после гонок
		/// Обработка отображения результата
		/// </summary>
		/// <param name="info">Информация в результаты комнаты-сабрума</param>
		protected virtual void OnSubroomRaceResult(SubroomInfo info)
		{
			// A null info is ignored; foreign rooms are cut off next, before chat messages or
			// experience, so only rooms that include the local player are reported.
			if (info != null)
			{
				// чужую комнату даже не рассматриваем
				if (!info.ContainsPlayer(NetworkController.InstanceGame.LocalPlayer))
				{
					return;
				}
				// A single-player room gets the local game message; any larger room goes through
				// ranking and experience in ConvertToResult.
				if (info.players.Count == 1)
				{
					ConvertToResultLocalGame(info);
				}
				else
				{
					ConvertToResult(info);
				}

				// The view is torn down only when it belongs to this room, so results of other
				// rooms leave the running race HUD as it is.
				if (m_subroomView?.subroom == info)
				{
					m_subroomModeInt.value = -1;
					m_subroomView.Destroy();
					m_subroomView = null;
				}

				// Chat messages and experience have already been handled above; an inactive
				// context only skips the post-combat screen.
				if (!isActive)
				{
					return;
				}

				// не та комната - больше ничего не показывем
				if (m_roomsController.myRoom != info)
				{
					return;
				}

				ShowPostCombat(info);
			}
		}

		/// <summary>
		/// Обработка разрушения комнаты-сабрума
		/// </summary>
		/// <param name="info">Информация о комнате</param>
		protected virtual void OnSubroomDestroy(SubroomInfo info)
		{
			if (m_subroomView?.subroom == info)
			{
				m_subroomView.Destroy();
				m_subroomView = null;
				m_subroomModeInt.value = -1;
			}
		}

		/// <summary>
		/// Отображение постбоевого экрана с кнопкой сделать заново
		/// В реванш режиме
		/// </summary>
		/// <param name="info"></param>
		protected virtual void ShowPostCombat(SubroomInfo info)
		{
			// Both branches fill the pushed screen with the same arguments and defer the push
			// while the finish screen is active, so the result screen appears after the finish
			// animation.
			UIFinishContext context;

			// duel режим - заказчик просил скрыть HUD чтобы не было накладок
			if (info.subroomMode == SubroomMode.TandemXDS)
			{
				// Waiting for the second tandem race hides the drift HUD through
				// SetShowDriftHUDValue, which also updates the freeride button panel.
				if (info.state == SubroomState.WaitingSecondRace)
				{
					SetShowDriftHUDValue(false);
				}

				context = owner.Get<UIFinishContext>();
				if (context.isActive)
					context.onFinishedEvent += () => raceState.contextOwner.Push<UIXDSPostCombatNetworkContext>().Fill(info, true, false);
				else
					raceState.contextOwner.Push<UIXDSPostCombatNetworkContext>().Fill(info, true, false);

				return;
			}

			// Non-tandem modes use the generic post-combat screen with the same deferral rule.
			context = owner.Get<UIFinishContext>();
			if (context.isActive)
				context.onFinishedEvent += () => raceState.contextOwner.Push<UIPostCombatNetworkContext>().Fill(info, true, false);
			else
				raceState.contextOwner.Push<UIPostCombatNetworkContext>().Fill(info, true, false);
		}

		/// <summary>
		/// Пересборка результатов в игру одного игрока
		/// </summary>
		/// <param name="info">Данные комнаты-сабрума</param>
		private void ConvertToResultLocalGame(SubroomInfo info)
		{
			NetworkPlayer localPlayer = NetworkController.InstanceGame.LocalPlayer;
			string nickName = info.GetFilteredNickName(localPlayer.PlayerId);

			string kresult;

			// A disqualified room gets a no-winner message naming the room creator; otherwise the
			// local player is announced as winner with their own result, which roomResults must
			// then contain.
			if (info.disqualifyReason != DisqualifyReason.None)
			{
				kresult = LocalizationKeys.network_race_msg_nowinner.LocalizedFormat(info.GetFilteredNickName(info.creatorId));
				NetworkChat.RecvMessage(NetworkChat.ChannelType.Room, NetworkChat.Message.SystemMessage(kresult, m_noWinnerColor, NetworkChat.MessageContext.Unknown));
			}
			else
			{
				SubroomInfoRaceResult localPlayerResult = info.roomResults[localPlayer.PlayerId];
				kresult = LocalizationKeys.network_race_msg_winner.LocalizedFormat(nickName, localPlayerResult.asString);
				NetworkChat.RecvMessage(NetworkChat.ChannelType.Room, NetworkChat.Message.SystemMessage(kresult, m_winnerColor, NetworkChat.MessageContext.Unknown));
			}
		}
		/// <summary>
		/// Пересборка результатов для отображения в понятном игроку формате
		/// </summary>
		/// <param name="info">Данные комнты-сабрума</param>
		private void ConvertToResult(SubroomInfo info)
		{
			// игрок 1 - считаем что это нетворкомнаты игры
			if(info.playersCount == 1)
			{
				// блок выше сверял, что комната это своя комната,
				// значит речь идет о покинувшем комнату игроке (например дисконнекте)
				// и локально ему надо нарисовать как он выиграл
				return;
			}

			// Count of timed-out results, used below to shift the reward index.
			int timedout = info.validatedTimedOut;
			List<ValidatedRoomResult> results = info.validatedResults;

			// если нет ни одного обычного результата гонки,
			// то никто ни разу не дриттил или не финишировал
			if (results.Count == 0)
			{
				string kresult = LocalizationKeys.network_race_msg_nowinner.LocalizedFormat(info.GetFilteredNickName(info.creatorId));
				NetworkChat.RecvMessage(NetworkChat.ChannelType.Room, NetworkChat.Message.SystemMessage(kresult, m_noWinnerColor, NetworkChat.MessageContext.Unknown));
			}
			else
			{
				// The first validated result is announced as winner, so the code relies on
				// validatedResults being ordered best first.
				ValidatedRoomResult first = results[0];
				var nickName = info.GetFilteredNickName(first.playerId);
				var result = LocalizationKeys.network_race_msg_winner.LocalizedFormat(nickName, first.result.asString);
				NetworkChat.RecvMessage(NetworkChat.ChannelType.Room, NetworkChat.Message.SystemMessage(result, m_winnerColor, NetworkChat.MessageContext.Unknown));
			}

			var gamePrefs = DependencyInjector.Resolve<GamePrefs>();
			var model = DependencyInjector.Resolve<DB.BaseModel>();
			NetworkPlayer localPlayer = NetworkController.InstanceGame.LocalPlayer;

			// Experience is awarded only when the local player has a result in this room.
			if (info.ContainsResult(localPlayer))
			{
				var expList = model.GetSingle<DB.Meta.GlobalGameSettings>().expSettings.mp_challengeList;

				// Last index covered by both the reward list and the results; with 5 rewards and 3
				// results, ll is 2.
				int ll = Mathf.Min(expList.Count - 1, results.Count - 1);
				// Offset of the reward index; with 5 rewards, 4 results and 1 timeout it is max(0,
				// min(5, 4) - (4 - 1)) = 1.
				int tt = Mathf.Max(0, Mathf.Min(expList.Count, info.resultsCount) - (info.resultsCount - timedout));

				// l walks results from first place while t walks the reward list downward; with ll
				// 2 and tt 1, places 0, 1 and 2 get reward entries 3, 2 and 1, so better places
				// take later entries.
				for (int l = 0, t = tt + ll; l <= ll; ++l, --t)
				{
					ValidatedRoomResult result = results[l];

					if (result.playerId == localPlayer.PlayerId)
					{
						// Position is 1-based and comes from all players' validated results, which
						// may differ from the index l used to pick the reward.
						var position = info.GetAllPlayersValidatedResult().FindIndex(x => x.playerId == result.playerId) + 1;
						int exp = expList[t];

						bool isWin = position == 1;

						// The same amount goes to the session stats and to the saved player
						// profile.
						NetworkController.InstanceGame.stats.xp += exp;

						gamePrefs.playerProfile.exp += exp;
						GameLog.Print(AlertLevel.Notify, "PlayerProfile", $"(exp) net race finished, exp for position ({position}) is {exp}");

						var mode = result.result.asString;
						var resultText = LocalizationKeys.network_race_msg_result.LocalizedFormat(position, mode);
						NetworkChat.RecvMessage(NetworkChat.ChannelType.Room, NetworkChat.Message.SystemMessage(resultText, NetworkChat.MessageContext.Unknown));
						UINotifications.instance?.Add(resultText, Color.cyan, null);

						//analytics hooks
						var carName = model.GetNameById<DB.Meta.PlayerCar>(gamePrefs.globals.lastCarId);
						AnalyticsService.MultiplayerRaceResult(isWin, carName);

						//local stat for game lobby and profile
						NetworkController.InstanceGame.stats.IncSubroomStat(info.subroomMode, isWin);
						// Returns after the local player's row, so one call awards experience at
						// most once.
						return;
					}
				}
			}
		}

		#region Control Methods
		public void SetBlockPlayerController(bool block)
		{
			// Control is blocked or released only when the camera follows the local player's car;
			// the drift angle display is toggled in every case.
			if (PlayerCarControl.instance && CameraSwitch.instance && CameraSwitch.instance.GetCar() == PlayerCarControl.instance.car)
			{
				PlayerCarControl.instance.SetBlockControl(block);
			}

			driftAngles.enabled = !block;
		}
		#endregion

		/// <summary>
		/// Обновить данные для режима на тайм атаку
		/// Вызывается регулярно
		/// </summary>
		public void RefreshTimeAttack()
		{
			// Needs a non-null raceState; lap time and penalty are both formatted by
			// TimeToMSMString.
			m_time.value = UIUtils.TimeToMSMString(raceState.currentLapTime);
			m_isPenaltyGrowing.value = raceState.isPenaltyGrowing;
			m_penalty.value = UIUtils.TimeToMSMString(raceState.currentPenaltyTime);
		}

		/// <summary>
		/// Проверить подключение для режимов mp XDS
		/// </summary>
		public static bool VeryBadConnectionCheck(SubroomMode itemMode)
		{
			NetworkPlayer player = NetworkController.InstanceGame.LocalPlayer;

			// Only the tandem mode is checked, so every other mode returns false whatever the
			// connection.
			if (itemMode == SubroomMode.TandemXDS && player.VeryBadConnection) return true;
			return false;
		}

		/// <summary>
		/// Обновление очков игроков в паре (Tandem XDS)
		/// </summary>
		/// <param name="subroom">Инфо комнаты</param>
		public void RefreshPairPlayersPoints(SubroomInfo subroom)
		{
			// The pair panel is filled only when the room has exactly two positions.
			if (subroom == null || subroom.positions.Count != 2)
				return;

			// Built once; position 0 fills the second pair slot and position 1 the first, so the
			// slot order is reversed against positions.
			if (m_helperPairPlayers == null)
			{
				m_helperPairPlayers = new List<PairPlayerInfo>();
				m_helperPairPlayers.Add(new PairPlayerInfo() { nick = m_pairNick2, points = m_pairPoints2, playerInputType = m_playerInputType2 });
				m_helperPairPlayers.Add(new PairPlayerInfo() { nick = m_pairNick1, points = m_pairPoints1, playerInputType = m_playerInputType1 });
			}

			// Проверить плохого соединения для игроков в паре
			CheckConnetctionInTandem(subroom);

			//пока в паре только 2 игрока
			for (int i = 0; i < subroom.positions.Count; i++)
			{
				PlayerId playerId = subroom.positions[i];
				NetworkPlayer runtimePlayer = null;

				bool isDisqualifiedOrFinished = false;

				PairPlayerInfo pp = m_helperPairPlayers[i];

				runtimePlayer = subroom.GetRuntimePlayer(playerId);
				// A result clears the points only when it carries a disqualification; with no
				// result, a missing runtime player counts as disconnected and also clears them.
				if (subroom.TryGetResult(playerId, out SubroomInfoRaceResult result))
				{
					isDisqualifiedOrFinished = result.disqualifyReason != DisqualifyReason.None;
				}
				else
				{
					isDisqualifiedOrFinished = runtimePlayer == null; // игрок отключился
				}

				pp.nick.value = subroom.GetFilteredNickName(playerId);

				// When the runtime player or its properties are missing, the slot keeps its last
				// input device type.
				if (runtimePlayer != null && runtimePlayer.PlayerProperties != null)
				{
					pp.playerInputType.value = (int)runtimePlayer.PlayerProperties.InputDeviceType;
				}

				if (isDisqualifiedOrFinished)
				{
					// Checked first so an already empty slot is not assigned again.
					if (!string.IsNullOrEmpty(pp.points.value))
					{
						pp.points.value = string.Empty;
					}
				}
				else
				{
					string text;
					// A non-null result shows the final result text; otherwise live drift points
					// are shown as an XDS score or as grouped digits.
					if (result != null)
					{
						text = result.asString;
					}
					else if (subroom.subroomMode.IsXDS())
					{
						text = DriftControllerXDS.ConvertScoresToResultString(runtimePlayer.points.driftPoints);
					}
					else
					{
						text = runtimePlayer.points.driftPoints.DigitsWithSeparate();
					}
					pp.points.value = text;
				}
			}
		}

		/// <summary>
		/// Проверить плохого соединения для игроков в списке комнаты
		/// </summary>
		private void CheckConnectionInDrift(SubroomInfo subroom)
		{
			// Indexes m_playersList by the same i as m_placesHelper, so both must be the same
			// length, as RefreshPlayerList ensures before calling this.
			for (int i = 0; i < m_placesHelper.Count; i++)
			{
				// игроки, которые показывают дрифт поинты
				var invalidatedRoomItem = m_placesHelper[i];
				//View информации о игроке на текущем месте
				var playerInRoomItem = m_playersList.GetByIndex<PlayerInRoomItem>(i);
				var player = subroom.GetRuntimePlayer(invalidatedRoomItem.playerId);
				if (player != null)
				{
					// The status is pushed only when the item's flag differs from the player's.
					if (playerInRoomItem.m_badConnection.value != player.BadConnection)
					{
						playerInRoomItem.SetConnectionStatus(player.BadConnection);
					}
				}
				else
				{
					// маловероятно, что будет достигнут данный else, так как
					// NetworkRuntimePlayer только очищается при дисконнекте, но не удаляется
					// но надо на всякий случай сбросить и этот признак
					playerInRoomItem.SetConnectionStatus(false);
				}
			}
		}

		// Проверка подключения в стадии гонки
		private void CheckConnetctionInTandem(SubroomInfo subroom)
		{
			// Slots are matched by nick against the values the previous RefreshPairPlayersPoints
			// wrote, because that method calls this before updating the nicks.
			for (int i = 0; i < subroom.positions.Count; i++)
			{
				PlayerId playerId = subroom.positions[i];
				NetworkPlayer runtimePlayer = null;
				string nick = subroom.GetFilteredNickName(playerId);

				if (nick == m_pairNick1.value)
				{
					runtimePlayer = subroom.GetRuntimePlayer(playerId);
					if (runtimePlayer != null)
					{
						if (m_pairBadConnection1Bool != runtimePlayer.BadConnection)
						{
							m_pairBadConnection1Bool = runtimePlayer.BadConnection;
							pairBadConnection1.value = m_pairBadConnection1Bool;
						}
					}
					else
					{
						// A missing runtime player clears the slot's flag instead of keeping the
						// last value.
						m_pairBadConnection1Bool = false;
						pairBadConnection1.value = m_pairBadConnection1Bool;
					}
				}
				else if (nick == m_pairNick2.value)
				{
					runtimePlayer = subroom.GetRuntimePlayer(playerId);
					if (runtimePlayer != null)
					{
						if (m_pairBadConnection2Bool != runtimePlayer.BadConnection)
						{
							m_pairBadConnection2Bool = runtimePlayer.BadConnection;
							pairBadConnection2.value = m_pairBadConnection2Bool;
						}
					}
					else
					{
						m_pairBadConnection2Bool = false;
						pairBadConnection2.value = m_pairBadConnection2Bool;
					}
				}
			}
		}

		/// <summary>
		/// Проверка плохого соединения у локального игрока
		/// </summary>
		private void CheckBadConectionForLocalPlayer()
		{
			// Compared against the cached bool so the bound property is written only when the
			// local connection state flips.
			if (m_badConnectionBool != m_networkLocalPlayer.BadConnection)
			{
				m_badConnectionBool = m_networkLocalPlayer.BadConnection;
				localBadConnection.value = m_badConnectionBool;
			}
		}

		/// <summary>
		/// Заполнить данные о списке активных игроков в комнате-сабруме
		/// </summary>
		/// <param name="subroom">Комната-сабрум</param>
		public void RefreshPlayerList(SubroomInfo subroom)
		{
			// A null subroom leaves the list as it is.
			if (subroom != null)
			{
				// высчитываем место для каждого игрока на основе его количества очков
				FillCurrentPlaces(subroom, m_placesHelper);

				// Items are rebuilt only when the player count changes, and item i is made with
				// place number i + 1; otherwise the items are refilled in place.
				if (m_playersList.count != m_placesHelper.Count)
				{
					m_playersList.Clear();
					for (int i = 0; i < m_placesHelper.Count; ++i)
					{
						m_playersList.Add(new PlayerInRoomItem(i + 1)); 
					}
				}

				SubroomMode gameMode = subroom.subroomMode;

				// Runs after the list is resized, so each index has an item.
				CheckConnectionInDrift(subroom);

				for (int i = 0; i < m_placesHelper.Count; i++)
				{
					var invalidatedRoomItem = m_placesHelper[i];
					var playerInRoomItem = m_playersList.GetByIndex<PlayerInRoomItem>(i);
					// The local player is recognized by the overlay player's id, not by the
					// network local player.
					var isLocalPlayer = invalidatedRoomItem.playerId == GameOverlay.Overlay.instance.player.id;
					var player = subroom.GetRuntimePlayer(invalidatedRoomItem.playerId);

					if (player != null && player.PlayerProperties != null)
					{
						playerInRoomItem.playerInputType.value = (int)player.PlayerProperties.InputDeviceType;
					}

					// Time modes show lap time, XDS modes convert the score, and every other mode
					// shows points with digit grouping.
					if (gameMode.IsTime())
						playerInRoomItem.Fill(
							invalidatedRoomItem.playerId,
							invalidatedRoomItem.name,
							UIUtils.TimeToMSMString(invalidatedRoomItem.raceTime),
							invalidatedRoomItem.raceProgress,
							isLocalPlayer,
							invalidatedRoomItem.disqualified);
					else if (gameMode.IsXDS())
						playerInRoomItem.Fill(
							invalidatedRoomItem.playerId,
							invalidatedRoomItem.name,
							DriftControllerXDS.ConvertScoresToResultString(invalidatedRoomItem.points),
							invalidatedRoomItem.raceProgress,
							isLocalPlayer,
							invalidatedRoomItem.disqualified);
					else
						playerInRoomItem.Fill(
							invalidatedRoomItem.playerId,
							invalidatedRoomItem.name,
							invalidatedRoomItem.points.DigitsWithSeparate(),
							invalidatedRoomItem.raceProgress,
							isLocalPlayer,
							invalidatedRoomItem.disqualified);
				}
			}
		}

		/// <summary>
		/// Расчет мест игроков на основе очков
		/// </summary>
		private void FillCurrentPlaces(SubroomInfo info, List<InvalidatedRoomResult> places)
		{
			// Rows are reallocated only when the player count changes; otherwise existing rows are
			// overwritten in visit order.
			if (places.Count != info.playersCount)
			{
				places.Clear();
				for (int i = 0; i < info.playersCount; i++)
				{
					places.Add(new InvalidatedRoomResult());
				}
			}
			// Shared by the lambda below and advanced once per visited player.
			int ptr = 0;

			info.PlayersForEach((playerId, nickName) =>
			{
				InvalidatedRoomResult item = places[ptr++];
				item.playerId = playerId;
				item.name = nickName;
				// Reset on each pass because rows are reused; for disqualified rows the other
				// fields keep earlier values, which the sort ignores since those rows compare by
				// name only.
				item.disqualified = false;

				if (info.TryGetResult(playerId, out SubroomInfoRaceResult result))
				{
					item.disqualified = result.disqualifyReason != DisqualifyReason.None;
					if (item.disqualified == false)
					{
						// A validated, non-disqualified result counts as complete progress (100)
						// with its final points and time.
						item.raceProgress = 100;
						item.points = (int)result.points;
						item.raceTime = result.time;
					}
				}
				else
				{
					NetworkPlayer runtimePlayer = info.GetRuntimePlayer(playerId);
					if (runtimePlayer != null)
					{
						item.raceProgress = runtimePlayer.points.raceProgress;
						item.points = runtimePlayer.points.driftPoints;
						item.raceTime = runtimePlayer.points.raceTime;
					}
					else
					{
						// No result and no runtime player marks the row disqualified, so it sorts
						// to the bottom.
						item.disqualified = true;// не известно состояние игрока
					}
				}
			});

			// Time modes rank by higher progress, then lower time, then name: A (100, 65.2 s), B
			// (100, 63.0 s) and C (80) end up as B, A, C.
			if (info.subroomMode.IsTime())
			{
				// задача - отсортировать по убыванию места
				places.Sort((lhs, rhs) =>
				{
					if (CompareByDisqualifed(lhs, rhs, out int compareResult))
					{
						return compareResult;
					}

					//игрок быстрее везде
					if (lhs.raceProgress < rhs.raceProgress) return 1;
					if (lhs.raceProgress > rhs.raceProgress) return -1;

					//сравнение времени пройденного круга
					float lhTime = lhs.raceTime;
					float rhTime = rhs.raceTime;

					if (lhTime < rhTime)
						return -1;
					if (lhTime > rhTime)
						return 1;

					return string.Compare(lhs.name, rhs.name);
				});
			}
			else
			{
				// Other modes rank by points, highest first, then by name: 1200 points come before
				// 900, and a tie at 900 is ordered alphabetically.
				places.Sort((lhs, rhs) =>
				{
					if (!CompareByDisqualifed(lhs, rhs, out int compareResult))
					{
						if (lhs.points < rhs.points)
							return 1;
						else if (lhs.points > rhs.points)
							return -1;
						else
						{
							return string.Compare(lhs.name, rhs.name);
						}
					}

					return compareResult;
				});
			}
		}

		/// <summary>
		/// Returns true whenever a disqualification decides the order: a disqualified row goes
		/// after a qualified one, and two disqualified rows are ordered by name; false means
		/// neither is disqualified.
		/// </summary>
		private bool CompareByDisqualifed(InvalidatedRoomResult lhs, InvalidatedRoomResult rhs, out int result)
		{
			if (lhs.disqualified && !rhs.disqualified)
			{
				result = 1;
				return true;
			}

			if (!lhs.disqualified && rhs.disqualified)
			{
				result = -1;
				return true;
			}

			if (lhs.disqualified && rhs.disqualified)
			{
				result = string.Compare(lhs.name, rhs.name);
				return true;
			}

			result = 0;
			return false;
		}
	}
}
