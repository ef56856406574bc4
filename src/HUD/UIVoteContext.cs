/*
 * Drives the in-race vote screen, a small state machine over four modes: picking a category,
 * picking from a list, taking part in a running vote, and picking a kick/ban reason. The category
 * buttons call the public Fill/Select methods, which fill the shared m_list and switch to list
 * mode. Confirming a list entry either opens a second list (map, then light preset) or sends the
 * vote to NetGameServerVoteSystem. Update keeps the mode in step with whether the server has a
 * vote running, so a vote started by anyone takes over the screen. Each mode change remembers and
 * restores the focused button and refreshes the button hints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Binding;
using Binding.Base;
using DI;
using DB;
using SyncMultiplayer;
using UnityEngine;
using UnityEngine.UI;
using DB.Meta;
using GameOverlay;

namespace HUD {
	[RaycastBlocker(true)]
	public class UIVoteContext : BaseBindingBehaviourTarget {
		
		/// <summary>
		/// Bound to the view. It is true when the night mode content is not installed.
		/// </summary>
		private BoolProperty 		m_needToBuyNightMode = new BoolProperty(false);
		/// <summary>
		/// The one list reused for maps, light presets and players. Every Fill method clears it
		/// first, and its click events go to OnClickItem.
		/// </summary>
		private ListProperty 		m_list 				 = new ListProperty();
		private IntProperty 		m_mode 				 = new IntProperty();
		private VoteReason 			m_currentVoteReason	 = VoteReason.None;
		/// <summary>
		/// Remembers, per mode, the index of the focused item among the active nav elements. It
		/// lets returning to a mode restore the earlier focus, and it is cleared on deactivate.
		/// </summary>
		private Dictionary<Mode, int> m_modeSelectionDict = new Dictionary<Mode, int>();
		/// <summary>
		/// The number of grid rows, used as the step for left and right moves in the list. It keeps
		/// 5 unless Awake reads a fixed row count from the grid.
		/// </summary>
		private int					m_rows				 = 5;
		private FloatProperty		m_voteTime			 = new FloatProperty();
		private FloatProperty		m_voteTimeFill		 = new FloatProperty();
		private StringProperty		m_voteText			 = new StringProperty();
		private StringProperty		m_voteMapName		 = new StringProperty();
		private StringProperty		m_additionalName	 = new StringProperty();

		/// <summary>
		/// Kick and ban lists are refused when the session has this many players or fewer.
		/// </summary>
		private const int			MIN_PLAYERS_VOTE_COUNT = 2;

		/// <summary>
		/// Null until a vote kind has been chosen. NavCancelBtnB reads it to decide whether Back
		/// returns to the reason screen or to the categories.
		/// </summary>
		private VoteType? m_currentVoteType = null;

		[Dependency]
		private BaseModel					m_model;
		/// <summary>
		/// Resolved lazily on the first OnActivate and kept afterwards.
		/// </summary>
		private NetGameServerVoteSystem		m_votesController;
		[SerializeField]
		private GridLayoutGroup				listLayoutGroup;

		/// <summary>
		/// On a real mode change, the setter saves the focused item's index among the active nav
		/// elements under the old mode. After switching, it focuses the saved index for the new
		/// mode, or the first active element. For example, leaving Category with the third active
		/// button focused stores 2, and coming back refocuses it. Hints are rebuilt on every set,
		/// even when the mode is unchanged.
		/// </summary>
		private Mode				voteMode {
			get { return (Mode)m_mode.value; }
			set { 
				m_changedNavOptionsSet = m_mode.value != (int)value && navElements != null && navElements.Count > 0;
				if (m_changedNavOptionsSet) {
					// An index of -1 means no active element is selected, so 0 is stored instead.
					var hoveredElementIndex = navElements.FindAll(el => el.gameObject.activeSelf).FindIndex(el => el.selected);
					if (hoveredElementIndex == -1) {
						hoveredElementIndex = 0;
					}
					m_modeSelectionDict[(Mode)m_mode.value] = hoveredElementIndex;
                }
				
				m_mode.value = (int)value;
				if (m_changedNavOptionsSet) {
					var activeElements = navElements.FindAll(el => el.gameObject.activeSelf);
					if (activeElements != null && activeElements.Count > 0) {
						int activeElementIndex;
						if (m_modeSelectionDict.TryGetValue(value, out activeElementIndex)) {
							// m_forceResetSelection makes the first element win over the
							// remembered index.
							selectedItem = activeElements[m_forceResetSelection ? 0 : activeElementIndex].gameObject;
						} else {
							selectedItem = activeElements[0].gameObject;
						}
					}
				}
				ShowHints(); 
			}
		}

		private enum Mode {
			Category,
			List,
			Vote,
			KickBanReason
		}
		
		private void Awake() {
			m_list.OnClick += OnClickItem;
			
			// Only a fixed row count gives a known column height. Otherwise the default step of 5
			// stays.
			if (listLayoutGroup.constraint == GridLayoutGroup.Constraint.FixedRowCount) {
				m_rows = listLayoutGroup.constraintCount;
			}
		}

		private bool m_changedNavOptionsSet = false;
		private bool m_forceResetSelection = false;

		public static Action<bool> voteContextActivatedAction;

		protected override void OnActivate() {
			base.OnActivate();

			if (m_votesController == null) {
				m_votesController = NetworkController.InstanceGame.systems.Get<NetGameServerVoteSystem>();
			}

			
			// If a vote is already running when the screen opens, it goes straight to the vote
			// view. The cached target names are cleared so that UpdateVoteInfo rebuilds them.
			if (m_votesController.currentVote != null) {
				voteMode = Mode.Vote;

				m_voteMapName.value = string.Empty;
				m_additionalName.value = string.Empty;
			}
			else {
				voteMode = Mode.Category;
			}
			
			m_list.Clear();
			m_needToBuyNightMode.value = GameManager.NightModeInstalled ? false : true;

			if (navElements != null && navElements.Count > 0) {
				// The first nav element gets focus on open, whatever the mode restore chose above.
				selectedItem = navElements [0].gameObject;
			}

			// These subscriptions are paired with the removals in OnDeactivate, so each activation
			// adds exactly one handler.
			m_votesController.onVoteFinished += Hide;
			m_votesController.onVoteStart += OnVoteStart;

			voteContextActivatedAction.SafeCall(true);
		}

		protected override void OnDeactivate() {
			voteContextActivatedAction.SafeCall(false);
			m_modeSelectionDict.Clear();

			m_votesController.onVoteFinished -= Hide;
			m_votesController.onVoteStart -= OnVoteStart;

			owner.Hide<UIRaceHintsContext>();

			m_list.Clear();

			base.OnDeactivate();
		}
		
		protected override bool OnEscape() {
			return true;
		}

		private void OnVoteStart(VoteType voteType, string user) {
			// A vote started elsewhere takes the user out of browsing. If the screen is already in
			// the vote view or the reason screen, it is left alone.
			if (voteMode == Mode.Category || voteMode == Mode.List) {
				voteMode = Mode.Vote;
				m_voteMapName.value = string.Empty;
				m_additionalName.value = string.Empty;
			}
		}

		private void ShowHints() {
			var hints = new List<ActionHintData> ();

			hints.Add(new ActionHintData {
				hint = LocalizationKeys.nav_hint_goto_back.Localized(),
				type = GameInput.ActionType.NavCancelBtnB,
				action = NavCancelBtnB
            });

			// During a vote, the Yes and No hints are left out when the vote targets the local
			// player, because that player is not meant to vote on it.
			if (voteMode == Mode.Vote) {
				var v = 						m_votesController?.currentVote as IServerVotePlayer;
				bool isMyVote =					v != null && v.targetId == NetworkController.InstanceGame.LocalPlayer.PlayerId;
				if (!isMyVote) {
					hints.Add(new ActionHintData {
						hint = LocalizationKeys.Yes.Localized(),
						type = GameInput.ActionType.NavSelectBtnA,
						action = NavSelectBtnA
					});
					hints.Add(new ActionHintData {
						hint = LocalizationKeys.No.Localized(),
						type = GameInput.ActionType.NavAdditional0BtnX,
						action = NavAdditional0BtnX
					});
				}
			}
			else {
				hints.Add(new ActionHintData {
					hint = LocalizationKeys.nav_hint_select.Localized(),
					type = GameInput.ActionType.NavSelectBtnA,
					action = NavSelectBtnA
				});
			}

			UIRaceHintsContext.ShowHints(owner, hints);
		}

		/// <summary>
		/// The int arrives from the UI and is cast through byte to VoteType. Forcing the selection
		/// reset means the reason screen always opens on its first entry rather than a remembered
		/// one.
		/// </summary>
		public void ShowVoteReasonList(int voteType) {
			m_forceResetSelection = true;
			voteMode = Mode.KickBanReason;
			m_forceResetSelection = false;
			m_currentVoteType = (VoteType)(byte)voteType;
		}

		/// <summary>
		/// The int is taken as a VoteReason. The list is built only if a kick/ban vote type was
		/// stored earlier by ShowVoteReasonList.
		/// </summary>
		public void FillPlayersList(int voteReasonType) {
			if (NetworkController.InstanceGame.Players.Count <= MIN_PLAYERS_VOTE_COUNT) {
				GUICommonGodVoice.ShowText(LocalizationKeys.vote_few_players.Localized(), 5);
				return;
			}

			m_currentVoteReason = (VoteReason)voteReasonType;

			if (m_currentVoteType != null)
				FillPlayersList((VoteType)m_currentVoteType);
		}

		private void FillPlayersList (VoteType voteType) {
			// Map and night votes do not target players, so no list is built for them.
			if (voteType == VoteType.Map || voteType == VoteType.Night) {
				return;
			}
			m_list.Clear();

			foreach (var item in NetworkController.InstanceGame.Players) {
				// The local player and players without a car are left out, so a player can't
				// target themselves.
				if (!item.IsLocal && item.userCar != null) {
					m_list.Add(new VoteListItem (item.FilteredNickNameWithPlatformIcon, item.OriginaNickName, voteType, m_currentVoteReason, item.PlayerId));
				}
			}

			m_list.Selection(0);
			voteMode = Mode.List;
		}

		public void FillMapList() {
			m_list.Clear();
			var tracks =		m_model.QueryAll<Track>();
			tracks.Sort(Track.Sort);

			var prefs =				DependencyInjector.Resolve<GamePrefs>();
			foreach (var item in tracks) {
				// A track is offered only if it is enabled, not hidden, not the last track played,
				// and uses the "default" configuration, compared case-insensitively.
				if(item.enabled && !item.hidden && item.id != prefs.globals.lastTrackId && item.configuration.ToLower() == "default"){
					// The track id becomes the item id, and NavSelectBtnA treats a positive id as
					// a map pick. Tracks from DLC that isn't installed are marked advanced so that
					// picking them shows a purchase message instead.
					m_list.Add(new VoteListItem (LocalizationService.Localize(item.name), item.name, VoteType.Map, VoteReason.None, item.id) {
						isAdvancedItem = 	item.dlcCode != DLCCode.None && !Overlay.instance.IsDLCInstalled(item.dlcCode),
						advancedTag = 		item.dlcCode
					});
				}
			}

			m_list.Selection(0);
			voteMode = Mode.List;
			m_currentVoteType = VoteType.Map;
		}

		/// <summary>
		/// Without the night mode content, a message is shown and the mode stays as it is.
		/// </summary>
		public void SelectNightVote() {
			if (!GameManager.NightModeInstalled) {
				GUICommonGodVoice.ShowText(LocalizationKeys.no_dlc_night_mode.Localized(), 10f);
				return;
			}
			voteMode = Mode.List;
			m_currentVoteType = VoteType.Night;
			FillLightPresetList(string.Empty, VoteType.Night);
		}
		
		public void SelectLightPreset() {
			m_currentVoteType = VoteType.Light;
			voteMode = Mode.List;
			FillLightPresetList("", VoteType.Light);
		}


		private const string NIGHT_POSTFIX = "_night";
		
		/// <summary>
		/// An empty sceneName means the current scene from prefs. A map name is mapped to its light
		/// scene, with "_night" added while night mode is active, and the map name is kept as the
		/// vote target. For a night vote, the scene is flipped to the opposite time of day: while
		/// it is night, "_night" is stripped, so "city_night" becomes "city"; otherwise it is
		/// appended. The preset already in use in the current scene is skipped. If it is the
		/// scene's only preset, a message is shown and the screen goes back.
		/// </summary>
		private void FillLightPresetList(string sceneName = "", VoteType voteType = VoteType.Light) {
			m_list.Clear();

			var lightVariantInstance = ScriptableSingleton<TrackLightVariantsBase>.instance;
			var prefs =				DependencyInjector.Resolve<GamePrefs>();

			string mapName = string.Empty;
			if (string.IsNullOrEmpty(sceneName)) {
				sceneName =		 prefs.globals.sceneName;

			} else {
				mapName = sceneName;
				string nightModePostfix = BaseRaceState.NightModeActive ? NIGHT_POSTFIX : string.Empty;
				sceneName = ScriptableSingleton<TrackLightVariantsBase>.instance.GetLightSceneNameOfScene(sceneName) + nightModePostfix;
			}
			
			if (voteType == VoteType.Night) {
				if (BaseRaceState.NightModeActive) {
					if (sceneName.Contains(NIGHT_POSTFIX)) {
						sceneName = sceneName.Substring(0, sceneName.Length - NIGHT_POSTFIX.Length);
					}
				} else {
					sceneName += NIGHT_POSTFIX;
				}
			}

			string[] lightVariants = lightVariantInstance.GetAllLightVariantForScene(sceneName);
			foreach (var item in lightVariants) {
				if (item == prefs.globals.lightPresetName && sceneName == prefs.globals.sceneName) {
					if (lightVariants.Length <= 1) {
						GUICommonGodVoice.ShowText(LocalizationKeys.cant_vote_light.Localized(), 10f);
						NavCancelBtnB();
						return;
					}
				} else {
					string visibleName = lightVariantInstance.IsDefaultPresetForLightScene(sceneName, item) ? LocalizationKeys.default_light_preset.Localized() : LocalizationService.Localize(lightVariantInstance.GetVisibleNameForLightPreset(item));
					switch (voteType) {
						case VoteType.Map:
							// For a map vote, id -1 tells NavSelectBtnA to send the map id saved
							// in m_id, with the chosen preset as the additional target.
							AddVoteItem(visibleName, mapName, voteType, VoteReason.None, -1, advancedItem: false, additionalTarget: item);
							break;
						case VoteType.Light:
							AddVoteItem(visibleName, item, voteType, VoteReason.None, 0);
							break;
						case VoteType.Night:
							// The id is 0 for a vote to switch to day and 1 for a vote to switch
							// to night, matching the opposite of the current state.
							int nightarg = BaseRaceState.NightModeActive ? 0 : 1;
							string targetName = BaseRaceState.NightModeActive ? "Day" : "Night";

							AddVoteItem(visibleName, targetName, voteType, VoteReason.None, nightarg, advancedItem: false, additionalTarget: item);
							break;
					}
				}
			}
			
			m_list.Selection(0);
		}

		private void AddVoteItem(string text, string target, VoteType voteType, VoteReason voteReason, object id, bool advancedItem = false, string additionalTarget = "" ) {
			m_list.Add(new VoteListItem(text, target, voteType, voteReason, id, advancedItem, additionalTarget));
		}

		/// <summary>
		/// In list mode, the item id is read through int.TryParse of its string form, and a
		/// non-numeric id counts as 0. A map track with a positive id is stored in m_id and opens
		/// that map's light preset list. Any other entry starts the vote. A preset entry with id -1
		/// has its id replaced by m_id, so a map vote carries the track id together with the preset
		/// name. In reason mode, the focused element's index is passed on as the VoteReason.
		/// </summary>
		private void NavSelectBtnA () {
			switch (voteMode) {
				case Mode.List:
					var listItem = m_list.GetSelected() as VoteListItem;
					if (listItem != null) {
						if (listItem.voteType == VoteType.Map && listItem.isAdvancedItem == true) {
							GUICommonGodVoice.ShowText(LocalizationKeys.vote_need_buy_dlc_track.LocalizedFormat(Overlay.instance.GetDLCShortName((DLCCode)listItem.advancedTag).Replace("DLC ","")), 10f);
							return;
						}

						int vid;
						if (!int.TryParse(listItem.id.ToString(), out vid)) {
							vid = 0;
						}

						if (listItem.voteType == VoteType.Map && vid > 0) {
							m_id = vid;
							FillLightPresetList(listItem.target, VoteType.Map);
						} else {
							Dictionary<string, string> voteData = new Dictionary<string, string>() {
								{"id", listItem.id.ToString()},
								{"name", listItem.target},
								{"additional", listItem.additionalTarget}
							};

							if (vid < 0) {
								voteData["id"] = m_id.ToString();
							}

							m_votesController.StartVote(listItem.voteType, listItem.voteReason, voteData);
							// Clearing the name makes UpdateVoteInfo rebuild the vote's target
							// text.
							m_voteMapName.value = string.Empty;
							m_additionalName.value = string.Empty;
							voteMode = Mode.Vote;
						}
					}
					break;
				case Mode.Vote:
					if (m_votesController.currentVote != null) {
						m_votesController.SetVote(true);
					}
					break;
				case Mode.Category:
					SubmitCurrentSelected();
					break;
				case Mode.KickBanReason:
					FillPlayersList(navElements.FindIndex(el => el.selected));
					break;
			}
		}

		private void NavAdditional0BtnX() {
			if (m_votesController.currentVote != null) {
				m_votesController.SetVote(false);
			}
		}

		
		/// <summary>
		/// Runs every frame, so the mode follows the server vote: a vote that appears forces the
		/// vote view, and a vote that ends drops back to categories.
		/// </summary>
		private void Update() {
			if (m_votesController.currentVote != null && voteMode != Mode.Vote) {
				voteMode = Mode.Vote;
			} else
			if (voteMode == Mode.Vote && m_votesController.currentVote == null) {
				voteMode = Mode.Category;
			}

			if (voteMode == Mode.Vote) {
				UpdateVoteInfo();
			}
		}

		private int m_id;

		/// <summary>
		/// The title shows the yes and no counts, with the winning side in green. The timer assumes
		/// a 60-second vote: a vote started at 100 s with the clock at 130 s gives 30 seconds left
		/// and a fill of 0.5. The target name is resolved only while m_voteMapName is empty, so it
		/// is computed once per vote. Player votes carry the player id as text, which is turned
		/// into a nickname. Map, night and light targets are localized names.
		/// </summary>
		public void UpdateVoteInfo(){
			var currentVote = m_votesController.currentVote;
			string reason = m_votesController.reasonVote;

			if (currentVote == null) return;

			int y;
			int n;
			int s;
			bool? w;
			m_votesController.GetVoteStats(out y, out n, out s, out w);
			string voted_yes = ChatTools.WrapColor (y.ToString(), w == true ? Color.green : Color.white);
			string voted_no = ChatTools.WrapColor (n.ToString(), w == false ? Color.green : Color.white);
			m_voteText.value = currentVote.GetTitle() + GetReasonVoteLocalized(reason) + " (" + voted_yes + " : " + voted_no + ")";

			float timer = (float)m_votesController.voteStarted + 60 - Time.unscaledTime;
			m_voteTime.value = Mathf.Max(0, (int)timer);
			m_voteTimeFill.value = (int)m_voteTime.value / 60f;

			if (string.IsNullOrEmpty(m_voteMapName.value)) {
				string fullTargetNickName;
				string additionalTarget;

				fullTargetNickName = currentVote.GetTarget();
				additionalTarget = currentVote.GetAdditionalTarget();

				if (currentVote.voteType != VoteType.Map && currentVote.voteType != VoteType.Night && currentVote.voteType != VoteType.Light) {
					ulong targetId;
					if (ulong.TryParse(fullTargetNickName, out targetId)) {
						NetworkPlayer player = NetworkController.InstanceGame.FindPlayer(targetId);
						fullTargetNickName = player != null ? player.FilteredNickNameWithPlatformIcon : string.Empty;
					}
				} else {
					fullTargetNickName = LocalizationService.Localize(fullTargetNickName);
				}

				if (!string.IsNullOrEmpty(additionalTarget)) {
					m_additionalName.value = LocalizationService.Localize(additionalTarget);
				}

				m_voteMapName.value = fullTargetNickName;
			}
		}

		/// <summary>
		/// Parsing ignores case. Only cheating, griefing and livery add a ": reason" suffix. Any
		/// other or unparsable reason adds nothing.
		/// </summary>
		private string GetReasonVoteLocalized(string reasonVote) {
			LocalizationKeys.Key reason = null;
			
			VoteReason parsed;
			if (Enum.TryParse(reasonVote, true, out parsed)) {
				switch (parsed) {
					case VoteReason.Cheating:
						reason = LocalizationKeys.using_cheats_reason;
						break;
					case VoteReason.Griefing:
						reason = LocalizationKeys.griefing_reason;
						break;
					case VoteReason.Livery:
						reason = LocalizationKeys.bad_vinyls_reason;
						break;
				}
			}

			return reason != null ? ": " + reason.Localized() : string.Empty;
		}

		private void NavCancelBtnB () {
			switch (voteMode) {
				case Mode.Category:
				case Mode.Vote:
					Hide();
					break;
				case Mode.List:
					m_currentVoteReason = VoteReason.None;
					// From a player list, Back returns to the reason screen for kick or ban votes.
					// From any other list it returns to the categories.
					voteMode = m_currentVoteType == VoteType.Kick || m_currentVoteType == VoteType.Ban ? Mode.KickBanReason : Mode.Category;
					break;
				case Mode.KickBanReason:
					voteMode = Mode.Category;
					break;
			}
		}

		public override bool IsAllowNavigation() {
			return true;
		}

		/// <summary>
		/// In list mode, arrows move through m_list by index. In other modes, the base class
		/// navigation moves between buttons.
		/// </summary>
		public override void SelectionMove (NavigateDirection direction) {
			if (voteMode == Mode.List) {
				switch (direction) {
					case NavigateDirection.Left:
						NavLeft();
						break;
					case NavigateDirection.Right:
						NavRight();
						break;
					case NavigateDirection.Up:
						NavUp();
						break;
					case NavigateDirection.Down:
						NavDown();
						break;
				}
			} else {
				base.SelectionMove(direction);
			}
		}

		private void NavLeft() {
			// Left and right step by a whole row count. With 5 rows, index 7 moves to 2 or 12.
			m_list.Selection(m_list.GetSelectedIndex() - m_rows);
		}

		private void NavRight() {
			m_list.Selection(m_list.GetSelectedIndex() + m_rows);
		}

		private void NavUp() {
			m_list.Selection(m_list.GetSelectedIndex() - 1);
		}

		private void NavDown() {
			m_list.Selection(m_list.GetSelectedIndex() + 1);
		}

		/// <summary>
		/// The first click on an entry only selects it. A click on an entry that is already
		/// selected confirms it, like button A.
		/// </summary>
		private void OnClickItem(BaseListElementData obj) {
			if (!obj.selected) {
				m_list.Selection(obj);
			} else {
				NavSelectBtnA();
			}
		}

		/// <summary>
		/// One entry of m_list. The id is an object because it holds a track id, a player id or a
		/// small number for presets. target is the text sent as the vote name.
		/// </summary>
		class VoteListItem : BaseListElementData {
			public object id 				{ get; }
			public VoteType voteType		{ get; }
			public VoteReason voteReason	{ get; }

			public object advancedTag;
			public string target;
			public string additionalTarget;

			public bool isAdvancedItem {
				get { return m_isAdvancedItem.value; }
				set { m_isAdvancedItem.value = value; }
			}

			public VoteListItem (string text, string target, VoteType voteType, VoteReason voteReason, object id, bool advancedItem = false, string additionalTarget = "") {
				this.id = id;
				this.voteType = voteType;
				this.voteReason = voteReason;
				this.m_name.value = text;
				this.target = target;
				this.additionalTarget = additionalTarget;
				this.m_isAdvancedItem.value = advancedItem;
			}

			private StringProperty m_name = new StringProperty();
			private BoolProperty m_isAdvancedItem = new BoolProperty(false);
		}
	}
}
