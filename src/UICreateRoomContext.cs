/*
 * Builds the create-room screen: each activation it fills a settings list with track, ADH limit,
 * mode toggles, night mode, light preset, cross-play and password items. Starting values come from
 * m_prefs.globals, and each item's change handler writes the new value back there. Order matters:
 * the track switcher is filled before the light switcher, because FillLightSwitcher reads the
 * selected track and the night-mode value. CreateRoom reads the current item values, checks DLC
 * ownership, asks NetworkController to check the ADH limit, cleans up the room name and then calls
 * NetworkController.CreateRoom. Handlers are attached in OnActivate and detached in OnDeactivate,
 * and the items themselves are reused across activations.
 */
using System;
using System.Collections.Generic;
using Binding;
using Binding.Base;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using DI;
using GameOverlay;
using SyncMultiplayer;
using UnityEngine;

[RaycastBlocker(true)]
[GameHotkeyBlocker(true)]
[AudioFXBlocker(true)]
public class UICreateRoomContext : BaseBindingBehaviourTarget
{
	/// <summary>
	/// One entry in the track switcher; ToString returns the localized name, and id and dlcCode are
	/// what CreateRoom and RefreshDLC read back from the selected entry.
	/// </summary>
	public struct NetworkMapItem
	{
		public string name;
		public string icon;
		public int id;
		public DLCCode dlcCode;

		public override string ToString()
		{
			return name;
		}
	}

	/// <summary>
	/// One entry in the light-preset switcher; name is the text shown, and target is the preset key
	/// that CreateRoom sends.
	/// </summary>
	public struct NetworkLightItem
	{
		public string name;
		public string target;

		public override string ToString()
		{
			return name;
		}
	}

	public readonly Property<Sprite> trackIcon = new SpriteProperty();

	public readonly Property<string> roomName = new StringProperty();

	public readonly Property<string> dlcName = new StringProperty();

	public readonly Property<bool> isLockedDLC = new BoolProperty();

	[DI.Dependency]
	protected GamePrefs m_prefs;

	private ResourceLoadHandler<Sprite> m_trackIconHandler = new ResourceLoadHandler<Sprite>();

	/// <summary>
	/// Room code for a locked room, held as an ObscuredString; it is empty while the password
	/// switcher is on index 0.
	/// </summary>
	private ObscuredString m_passwordRoom = "";

	private string m_receivedIMEInputString = string.Empty;

	private DB.BaseModel m_model;

	/// <summary>
	/// Queried once in Awake and sorted in place by each FillMapSwitcher call; FillLightSwitcher
	/// looks tracks up here by id.
	/// </summary>
	private List<DB.Meta.Track> m_tracks;

	public CreateRoomParamsList paramsList;

	private SwitchListSettingsItem m_trackSwitcher;

	private ToggleListSettingsItem m_driftMode;

	private ToggleListSettingsItem m_timeAttackMode;

	private ToggleListSettingsItem m_clippingMode;

	private ToggleListSettingsItem m_collisionsMode;

	private ToggleListSettingsItem m_voteMode;

	private ToggleListSettingsItem m_nightMode;

	private SwitchListSettingsItem m_lightSwitcher;

	private ToggleListSettingsItem m_crossPlay;

	private SwitchListSettingsItem m_passwordMode;

	private SwitchListSettingsItem m_adhLimit;

	public Sprite driftIcon;

	public Sprite timeattackIcon;

	public Sprite clippingIcon;

	public Sprite collisionIcon;

	public Sprite voteIcon;

	public Sprite nightModeIcon;

	public Sprite passwordIcon;

	public Sprite crossPlayIcon;

	public Sprite lightModeIcon;

	public Sprite driftInactiveIcon;

	public Sprite timeattackInactiveIcon;

	public Sprite clippingInactiveIcon;

	public Sprite collisionInactiveIcon;

	public Sprite voteInactiveIcon;

	public Sprite nightModeInactiveIcon;

	public Sprite passwordInactiveIcon;

	public Sprite crossPlayInactiveIcon;

	/// <summary>
	/// Indexed by the ADH switcher index in AdhLimitChangedHandler, so it needs one entry for each
	/// of the five options, in the order OnActivate adds them.
	/// </summary>
	public RoomData.AdhIconPair[] adhIcons;

	/// <summary>
	/// Localized again on every read, so it follows the current language.
	/// </summary>
	private string DEFAULT_ROOM_NAME
	{
		get
		{
			return LocalizationKeys.network_game_servername_default.Localized();
		}
	}

	private void Awake()
	{
		m_model = DependencyInjector.Resolve<DB.BaseModel>();
		m_tracks = m_model.QueryAll<DB.Meta.Track>();
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		if (!owner.IsActive<UIBackgroundContext>())
		{
			owner.Add<UIBackgroundContext>();
		}
		BringForwardByDepth();
		roomName.value = m_prefs.globals.lastRoomName;
		if (string.IsNullOrEmpty(roomName.value))
		{
			roomName.value = DEFAULT_ROOM_NAME;
		}
		// The items persist between activations, so each list is cleared before refilling;
		// otherwise tracks and options would be appended a second time.
		paramsList.Clear();
		if (m_trackSwitcher == null)
		{
			m_trackSwitcher = new SwitchListSettingsItem
			{
				title = LocalizationKeys.network_game_params_track.Localized()
			};
		}
		else
		{
			m_trackSwitcher.list.Clear();
		}
		// On first activation m_lightSwitcher is still null here, so the track handler skips
		// FillLightSwitcher and the light list is filled later, after night mode is set.
		FillMapSwitcher();
		paramsList.AddItem(m_trackSwitcher);
		int lastIdTrack = m_prefs.globals.lastRoomTrack;
		// Restores the last track by id; FindIndex gives -1 if that track is no longer in the
		// filtered list.
		m_trackSwitcher.index = m_trackSwitcher.list.FindIndex((object x) => ((NetworkMapItem)x).id == lastIdTrack);
		// The handler is attached before OnChangeValue is called, so the restored track's icon,
		// DLC state and saved id are processed once on entry.
		m_trackSwitcher.onChangedValue += TrackSwitcherChangedHandler;
		m_trackSwitcher.OnChangeValue();
		if (m_adhLimit == null)
		{
			m_adhLimit = new SwitchListSettingsItem
			{
				title = LocalizationKeys.network_game_params_adh_limit.Localized()
			};
		}
		else
		{
			m_adhLimit.list.Clear();
		}
		// Title is set again here as well, so a reused item still gets the current localized text.
		m_adhLimit.title = LocalizationKeys.network_game_params_adh_limit.Localized();
		// The five options are added in a fixed order; the saved lastRoomAdhLimitIndex and the
		// adhIcons array both depend on this order.
		m_adhLimit.list.Add(RoomData.AdhLimitToString(RoomData.AdhLimitFlags.NONE));
		m_adhLimit.list.Add(RoomData.AdhLimitToString(RoomData.AdhLimitFlags.ADH_90));
		m_adhLimit.list.Add(RoomData.AdhLimitToString(RoomData.AdhLimitFlags.ADH_100));
		m_adhLimit.list.Add(RoomData.AdhLimitToString(RoomData.AdhLimitFlags.ADH_110));
		m_adhLimit.list.Add(RoomData.AdhLimitToString(RoomData.AdhLimitFlags.ADH_120));
		m_adhLimit.index = m_prefs.globals.lastRoomAdhLimitIndex;
		m_adhLimit.onChangedValue += AdhLimitChangedHandler;
		m_adhLimit.OnChangeValue();
		paramsList.AddItem(m_adhLimit);
		// Each toggle is created or reused and forced to true; the five mode toggles then get
		// their real values from SetSettingsFromFlags at the end of activation.
		GetOrCreateToggle(ref m_driftMode);
		m_driftMode.sprite = driftIcon;
		m_driftMode.title = LocalizationKeys.network_game_params_drift_mode.Localized();
		m_driftMode.onChangedValue += DriftModeChangedHandler;
		paramsList.AddItem(m_driftMode);
		GetOrCreateToggle(ref m_timeAttackMode);
		m_timeAttackMode.sprite = timeattackIcon;
		m_timeAttackMode.title = LocalizationKeys.network_game_params_timeattack_mode.Localized();
		m_timeAttackMode.onChangedValue += TimeAttackModeChangedHandler;
		paramsList.AddItem(m_timeAttackMode);
		GetOrCreateToggle(ref m_clippingMode);
		m_clippingMode.sprite = clippingIcon;
		m_clippingMode.title = LocalizationKeys.network_game_params_clipping_mode.Localized();
		m_clippingMode.onChangedValue += ClippingModeChangedHandler;
		paramsList.AddItem(m_clippingMode);
		GetOrCreateToggle(ref m_collisionsMode);
		m_collisionsMode.sprite = collisionIcon;
		m_collisionsMode.title = LocalizationKeys.network_game_params_collisions_enable.Localized();
		m_collisionsMode.onChangedValue += CollisionModeChangedHandler;
		paramsList.AddItem(m_collisionsMode);
		GetOrCreateToggle(ref m_voteMode);
		m_voteMode.sprite = voteIcon;
		m_voteMode.title = LocalizationKeys.network_game_params_vote_enable.Localized();
		m_voteMode.onChangedValue += VoteModeChangedHandler;
		paramsList.AddItem(m_voteMode);
		GetOrCreateToggle(ref m_nightMode);
		// Night mode comes back on only if it was saved on and the night-mode content is
		// installed.
		m_nightMode.value = m_prefs.globals.lastRoomNight && GameManager.NightModeInstalled;
		m_nightMode.sprite = nightModeIcon;
		m_nightMode.title = LocalizationKeys.network_game_params_night_mode.Localized();
		m_nightMode.onChangedValue += NightModeChangedHandler;
		paramsList.AddItem(m_nightMode);
		// Must run before FillLightSwitcher, because the light scene name depends on
		// m_nightMode.value.
		m_nightMode.OnChangeValue();
		if (m_lightSwitcher == null)
		{
			m_lightSwitcher = new SwitchListSettingsItem
			{
				title = LocalizationKeys.network_game_params_light_mode.Localized(),
				sprite = lightModeIcon
			};
		}
		else
		{
			m_lightSwitcher.list.Clear();
		}
		// Reads both the track index and the night value restored above.
		FillLightSwitcher();
		paramsList.AddItem(m_lightSwitcher);
		m_lightSwitcher.onChangedValue += LightSwitcherChangedHandler;
		m_lightSwitcher.OnChangeValue();
		GetOrCreateToggle(ref m_crossPlay);
		m_crossPlay.value = m_prefs.globals.lastRoomCrossPlay;
		// isCrossMPCreatedRoom mirrors the toggle from the start, not only when it changes.
		m_prefs.globals.isCrossMPCreatedRoom = m_crossPlay.value;
		m_crossPlay.sprite = crossPlayIcon;
		m_crossPlay.title = LocalizationKeys.settings_game_cross_platform_play.Localized();
		m_crossPlay.onChangedValue += CrossPlayChangedHandler;
		paramsList.AddItem(m_crossPlay);
		m_crossPlay.OnChangeValue();
		if (m_passwordMode == null)
		{
			// This title is replaced at the next assignment; only the password title is shown.
			m_passwordMode = new SwitchListSettingsItem
			{
				title = LocalizationKeys.network_game_params_track.Localized()
			};
		}
		else
		{
			m_passwordMode.list.Clear();
		}
		m_passwordMode.title = LocalizationKeys.network_game_params_password.Localized();
		m_passwordMode.list.Add(LocalizationKeys.control_off.Localized());
		m_passwordMode.list.Add(LocalizationKeys.control_on.Localized());
		// Index 0 means no password and index 1 means locked; the handler generates a fresh room
		// code whenever index 1 is applied.
		m_passwordMode.index = (m_prefs.globals.lastRoomLocked ? 1 : 0);
		m_passwordMode.onChangedValue += PasswordModeChangedHandler;
		m_passwordMode.OnChangeValue();
		paramsList.AddItem(m_passwordMode);
		// Recalculated once, after all items are added.
		paramsList.RecalcList();
		paramsList.selectedIndex = 0;
		// Flags are stored as a byte in prefs and cast back; this overrides the true set by
		// GetOrCreateToggle for the five mode toggles.
		SetSettingsFromFlags((RoomData.RoomSettingFlags)(byte)m_prefs.globals.lastRoomFlags);
		ShowBottomPanel(new ActionHintData[2]
		{
			new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_goto_back.Localized(),
				type = GameInput.ActionType.NavCancelBtnB,
				action = Cancel
			},
			new ActionHintData
			{
				hint = LocalizationKeys.network_game_btn_create.Localized(),
				type = GameInput.ActionType.NavSelectBtnA,
				action = CreateRoom
			}
		});
	}

	/// <summary>
	/// Detaches exactly the handlers OnActivate attached, so the next activation does not subscribe
	/// them twice; it also releases any input lock taken by CreateRoom or the rename flow.
	/// </summary>
	protected override void OnDeactivate()
	{
		UILockInputContext.DisableLock();
		m_trackSwitcher.onChangedValue -= TrackSwitcherChangedHandler;
		m_adhLimit.onChangedValue -= AdhLimitChangedHandler;
		m_driftMode.onChangedValue -= DriftModeChangedHandler;
		m_timeAttackMode.onChangedValue -= TimeAttackModeChangedHandler;
		m_clippingMode.onChangedValue -= ClippingModeChangedHandler;
		m_collisionsMode.onChangedValue -= CollisionModeChangedHandler;
		m_voteMode.onChangedValue -= VoteModeChangedHandler;
		m_nightMode.onChangedValue -= NightModeChangedHandler;
		m_lightSwitcher.onChangedValue -= LightSwitcherChangedHandler;
		m_crossPlay.onChangedValue -= CrossPlayChangedHandler;
		m_passwordMode.onChangedValue -= PasswordModeChangedHandler;
		UnloadResources();
		base.OnDeactivate();
	}

	/// <summary>
	/// A null owner is logged, not thrown; otherwise this screen replaces the visible stack.
	/// </summary>
	public static void Show(ContextOwner owner)
	{
		if (owner == null)
		{
			UIUtils.LogNullReference("UICreateRoomContext.Show", "owner");
		}
		else
		{
			owner.HideStackAndPush<UICreateRoomContext>();
		}
	}

	/// <summary>
	/// Clears the user-entered room name that CreateRoom and OnReceiveInputText publish to
	/// NetworkGame.
	/// </summary>
	public void Cancel()
	{
		NetworkGame.USER_CREATED_ROOM_NAME = null;
		Hide();
	}

	/// <summary>
	/// With no track selected, map stays default (id 0, dlcCode 0), so the DLC check is skipped.
	/// </summary>
	public void CreateRoom()
	{
		NetworkMapItem map = default(NetworkMapItem);
		if (m_trackSwitcher.selectedItem != null)
		{
			map = (NetworkMapItem)m_trackSwitcher.selectedItem;
		}
		if (map.dlcCode != 0 && !Overlay.instance.IsDLCInstalled(map.dlcCode))
		{
			UIMessageBox.ShowDLCDialog(LocalizationKeys.no_dlc_track.Localized(), map.dlcCode);
			return;
		}
		// The ADH limit is parsed back from the display string of the selected option.
		int adhLimit = (int)RoomData.StringToAdhLimit((string)m_adhLimit.selectedItem);
		// Everything below runs only if NetworkController reports that the player may join under
		// this ADH limit; the input lock taken there stays on during creation.
		NetworkController.CheckAdhAndJoin(adhLimit, delegate(bool canJoin)
		{
			if (canJoin)
			{
				UILockInputContext.SetLock(owner);
				byte b = (byte)SettingsToFlags();
				// A name that is empty after trimming becomes the default, but a non-empty name is
				// kept untrimmed; for example, a 200-character name keeps its first 150
				// characters.
				if (string.IsNullOrEmpty(roomName.value.Trim()))
				{
					roomName.value = DEFAULT_ROOM_NAME;
				}
				if (roomName.value.Length > 150)
				{
					roomName.value = roomName.value.Substring(0, 150);
				}
				NetworkGame.USER_CREATED_ROOM_NAME = roomName.value;
				// Called without a callback, so its result is not used here.
				Overlay.filterTextManager.GetFilteredCachedText(TextFilterType.Roomname, Overlay.instance.GetPlatform(), roomName.value, null);
				// When user-generated content is restricted, the room is sent with the default
				// name, while USER_CREATED_ROOM_NAME keeps the typed one.
				string roomName2 = (Overlay.instance.IsUserGeneratedContentRestricted ? DEFAULT_ROOM_NAME : roomName.value);
				string empty = string.Empty;
				// The preset key stays empty when the light index is outside the list, for example
				// when the scene has no light variants.
				if (m_lightSwitcher.index >= 0 && m_lightSwitcher.index < m_lightSwitcher.list.Count)
				{
					empty = ((NetworkLightItem)m_lightSwitcher.list[m_lightSwitcher.index]).target;
				}
				NetworkController.CreateRoom(map.id, NetworkController.DecorateRoomCode(m_passwordRoom), roomName2, b, m_nightMode.value, adhLimit, m_crossPlay.value, empty);
			}
		});
	}

	public void ChangeRoomName()
	{
		UIMessageBox.ShowInputDialog(LocalizationKeys.network_room_change_name_title.Localized(), roomName.value, null, null, LocalizationKeys.Cancel.Localized(), OnReceiveInputText, LocalizationKeys.Ok.Localized());
	}

	/// <summary>
	/// Empty text (such as a cancelled dialog) changes nothing. Otherwise the raw text is shown at
	/// once and input stays locked until the filter callback replaces it.
	/// </summary>
	private void OnReceiveInputText(string text)
	{
		if (!string.IsNullOrEmpty(text))
		{
			UILockInputContext.SetLock(owner);
			roomName.value = text;
			NetworkGame.USER_CREATED_ROOM_NAME = text;
			Overlay.filterTextManager.GetFilteredCachedText(TextFilterType.Roomname, Overlay.instance.GetPlatform(), text, delegate(string filteredText)
			{
				UILockInputContext.DisableLock();
				if (!string.IsNullOrEmpty(filteredText))
				{
					// The filtered text has its colour markup converted, line breaks removed and
					// length capped at 150; an empty filter result falls back to the default name.
					roomName.value = UIUtils.ConvertNGUIColorToRich(filteredText);
					roomName.value = roomName.value.Replace("\n", "").Replace("\r", "");
					if (roomName.value.Length > 150)
					{
						roomName.value = roomName.value.Substring(0, 150);
					}
				}
				else
				{
					roomName.value = DEFAULT_ROOM_NAME;
				}
				// This is the only place lastRoomName is saved, so names kept only through
				// CreateRoom's fallback are not remembered.
				m_prefs.globals.lastRoomName = roomName.value.Trim();
			});
		}
	}

	[GameHotkey(GameInput.ActionType.NavUp, false, true)]
	public void NavigationUp()
	{
		// Clamped to 0; for example, pressing Up on the first row leaves the selection at 0.
		paramsList.selectedIndex--;
		if (paramsList.selectedIndex < 0)
		{
			paramsList.selectedIndex = 0;
		}
		paramsList.UpdateList();
	}

	[GameHotkey(GameInput.ActionType.NavDown, false, true)]
	public void NavigationDown()
	{
		paramsList.selectedIndex++;
		// Clamped to the last row, so Down on the last item does nothing.
		if (paramsList.selectedIndex >= paramsList.GetCount())
		{
			paramsList.selectedIndex = paramsList.GetCount() - 1;
		}
		paramsList.UpdateList();
	}

	[GameHotkey(GameInput.ActionType.NavRight, false, false)]
	public void NavigationRight()
	{
		// Does nothing when no item is selected.
		paramsList.GetSelectedItem()?.NextValue();
	}

	[GameHotkey(GameInput.ActionType.NavLeft, false, false)]
	public void NavigationLeft()
	{
		paramsList.GetSelectedItem()?.PrevValue();
	}

	public void LoadResources()
	{
		// The icon path is built from the selected track's icon name and is reloaded only when it
		// differs from the last path loaded, with the previous sprite unloaded first.
		string text = "ui/lobby/tracks/" + ((NetworkMapItem)m_trackSwitcher.list[m_trackSwitcher.index]).icon;
		if (m_trackIconHandler.lastPath != text)
		{
			UnloadResources();
			m_trackIconHandler.Load(text, delegate(Sprite spr)
			{
				if (trackIcon != null)
				{
					trackIcon.value = spr;
				}
			});
		}
	}

	public void UnloadResources()
	{
		m_trackIconHandler.Unload();
		trackIcon.value = null;
	}

	/// <summary>
	/// Builds the room flags from the five toggles. It also sets BaseRaceState.NightModeActive, and
	/// adds CHAMPIONSHIP_MODE when that console flag is on; night mode itself travels as a separate
	/// CreateRoom argument.
	/// </summary>
	private RoomData.RoomSettingFlags SettingsToFlags()
	{
		RoomData.RoomSettingFlags roomSettingFlags = RoomData.RoomSettingFlags.NONE;
		if (m_driftMode.value)
		{
			roomSettingFlags |= RoomData.RoomSettingFlags.DRIFT_ALLOWED;
		}
		if (m_timeAttackMode.value)
		{
			roomSettingFlags |= RoomData.RoomSettingFlags.TIME_ALLOWED;
		}
		if (m_clippingMode.value)
		{
			roomSettingFlags |= RoomData.RoomSettingFlags.CLIPPING_DUEL_ALLOWED;
		}
		if (m_collisionsMode.value)
		{
			roomSettingFlags |= RoomData.RoomSettingFlags.COLLISIONS_ACTIVE;
		}
		if (m_voteMode.value)
		{
			roomSettingFlags |= RoomData.RoomSettingFlags.VOTE_ALLOWED;
		}
		BaseRaceState.NightModeActive = m_nightMode.value;
		if (GameConsole.Bool["ChampionshipMode"])
		{
			roomSettingFlags |= RoomData.RoomSettingFlags.CHAMPIONSHIP_MODE;
		}
		return roomSettingFlags;
	}

	/// <summary>
	/// The literal bit masks must match the RoomSettingFlags values used by SettingsToFlags and
	/// SaveFlag, or a saved toggle would restore into another. For example, a stored byte of 0x03
	/// turns drift and time attack on and the other three off.
	/// </summary>
	private void SetSettingsFromFlags(RoomData.RoomSettingFlags flags)
	{
		m_driftMode.value = ((byte)flags & 1u) > 0;
		m_driftMode.OnChangeValue();
		m_timeAttackMode.value = ((byte)flags & 2u) > 0;
		m_timeAttackMode.OnChangeValue();
		m_clippingMode.value = ((byte)flags & 8u) > 0;
		m_clippingMode.OnChangeValue();
		m_collisionsMode.value = ((byte)flags & 0x10u) > 0;
		m_collisionsMode.OnChangeValue();
		m_voteMode.value = ((byte)flags & 4u) > 0;
		m_voteMode.OnChangeValue();
	}

	/// <summary>
	/// Read-modify-write of one bit in the stored byte: enabling ORs the flag in, and disabling
	/// ANDs with its complement, leaving the other bits unchanged.
	/// </summary>
	private void SaveFlag(bool enable, RoomData.RoomSettingFlags flag)
	{
		RoomData.RoomSettingFlags roomSettingFlags = (RoomData.RoomSettingFlags)(byte)m_prefs.globals.lastRoomFlags;
		roomSettingFlags = ((!enable) ? ((RoomData.RoomSettingFlags)((byte)roomSettingFlags & (byte)(~(byte)flag))) : (roomSettingFlags | flag));
		m_prefs.globals.lastRoomFlags = (byte)roomSettingFlags;
	}

	/// <summary>
	/// Reuses an existing item and resets it to true on every call.
	/// </summary>
	private void GetOrCreateToggle(ref ToggleListSettingsItem item)
	{
		item = item ?? new ToggleListSettingsItem();
		item.value = true;
	}

	/// <summary>
	/// A track is locked only if it has a non-zero DLC code that is not installed; the DLC name is
	/// shown only while locked.
	/// </summary>
	private void RefreshDLC()
	{
		NetworkMapItem networkMapItem = (NetworkMapItem)m_trackSwitcher.list[m_trackSwitcher.index];
		if (networkMapItem.dlcCode != 0)
		{
			isLockedDLC.value = !Overlay.instance.IsDLCInstalled(networkMapItem.dlcCode);
			dlcName.value = (isLockedDLC.value ? Overlay.instance.GetDLCName(networkMapItem.dlcCode) : string.Empty);
		}
		else
		{
			isLockedDLC.value = false;
			dlcName.value = string.Empty;
		}
	}

	private void FillMapSwitcher()
	{
		// Sorts the shared track list in place, so the switcher follows Track.Sort order.
		m_tracks.Sort(DB.Meta.Track.Sort);
		foreach (DB.Meta.Track track in m_tracks)
		{
			// Keeps enabled tracks whose configuration is "default" in any letter case. Hidden
			// tracks are kept only when the ChampionshipMode console flag is on.
			if (track.enabled && (GameConsole.Bool["ChampionshipMode"] || !track.hidden) && !(track.configuration.ToLower() != "default"))
			{
				m_trackSwitcher.list.Add(new NetworkMapItem
				{
					name = LocalizationService.Localize(track.name),
					id = track.id,
					icon = track.icon,
					dlcCode = track.dlcCode
				});
			}
		}
	}

	private void FillLightSwitcher()
	{
		// If the track or its light variants are not found, the method returns with the list empty
		// and the index left as it was; CreateRoom bounds-checks that index.
		m_lightSwitcher.list.Clear();
		TrackLightVariantsBase instance = ScriptableSingleton<TrackLightVariantsBase>.instance;
		int index = m_trackSwitcher.index;
		int trackId = 0;
		if (index >= 0 && index < m_trackSwitcher.list.Count)
		{
			trackId = ((NetworkMapItem)m_trackSwitcher.list[index]).id;
		}
		DB.Meta.Track track = m_tracks.Find((DB.Meta.Track t) => t.id == trackId);
		if (track == null)
		{
			return;
		}
		string sceneName = instance.GetSceneName(track.scene, m_nightMode.value);
		string[] allLightVariantForScene = instance.GetAllLightVariantForScene(sceneName);
		if (allLightVariantForScene == null || allLightVariantForScene.Length == 0)
		{
			return;
		}
		// Presets are sorted by name, then the first one reported as default is swapped into slot
		// 0. For example, [b, a, c] with c default becomes [a, b, c] and then [c, b, a].
		Array.Sort(allLightVariantForScene);
		int num = -1;
		for (int i = 0; i < allLightVariantForScene.Length; i++)
		{
			string preset = allLightVariantForScene[i];
			if (instance.IsDefaultPresetForLightScene(sceneName, preset))
			{
				num = i;
				break;
			}
		}
		if (num != -1)
		{
			ref string reference = ref allLightVariantForScene[0];
			ref string reference2 = ref allLightVariantForScene[num];
			string text = allLightVariantForScene[num];
			string text2 = allLightVariantForScene[0];
			reference = text;
			reference2 = text2;
		}
		for (int j = 0; j < allLightVariantForScene.Length; j++)
		{
			string text3 = allLightVariantForScene[j];
			bool num2 = instance.IsDefaultPresetForLightScene(sceneName, text3);
			string name = (num2 ? LocalizationKeys.default_light_preset.Localized() : LocalizationService.Localize(instance.GetVisibleNameForLightPreset(text3)));
			m_lightSwitcher.list.Add(new NetworkLightItem
			{
				name = name,
				target = text3
			});
			// The index is moved to the default entry, so changing track or night mode resets any
			// preset the player had chosen.
			if (num2)
			{
				m_lightSwitcher.index = j;
			}
		}
	}

	/// <summary>
	/// Light variants depend on the track's scene, so they are rebuilt before the new track id is
	/// saved and its icon and DLC state are refreshed.
	/// </summary>
	private void TrackSwitcherChangedHandler()
	{
		if (m_lightSwitcher != null)
		{
			FillLightSwitcher();
		}
		m_prefs.globals.lastRoomTrack = ((NetworkMapItem)m_trackSwitcher.list[m_trackSwitcher.index]).id;
		LoadResources();
		paramsList.UpdateList();
		RefreshDLC();
	}

	private void AdhLimitChangedHandler()
	{
		m_prefs.globals.lastRoomAdhLimitIndex = m_adhLimit.index;
		// For example, index 2 saves 2 and shows adhIcons[2].sprite.
		m_adhLimit.sprite = adhIcons[m_adhLimit.index].sprite;
		paramsList.UpdateList();
	}

	private void DriftModeChangedHandler()
	{
		SaveFlag(m_driftMode.value, RoomData.RoomSettingFlags.DRIFT_ALLOWED);
		m_driftMode.sprite = (m_driftMode.value ? driftIcon : driftInactiveIcon);
		paramsList.UpdateList();
	}

	private void TimeAttackModeChangedHandler()
	{
		SaveFlag(m_timeAttackMode.value, RoomData.RoomSettingFlags.TIME_ALLOWED);
		m_timeAttackMode.sprite = (m_timeAttackMode.value ? timeattackIcon : timeattackInactiveIcon);
		paramsList.UpdateList();
	}

	private void ClippingModeChangedHandler()
	{
		SaveFlag(m_clippingMode.value, RoomData.RoomSettingFlags.CLIPPING_DUEL_ALLOWED);
		m_clippingMode.sprite = (m_clippingMode.value ? clippingIcon : clippingInactiveIcon);
		paramsList.UpdateList();
	}

	private void CollisionModeChangedHandler()
	{
		SaveFlag(m_collisionsMode.value, RoomData.RoomSettingFlags.COLLISIONS_ACTIVE);
		m_collisionsMode.sprite = (m_collisionsMode.value ? collisionIcon : collisionInactiveIcon);
		paramsList.UpdateList();
	}

	private void VoteModeChangedHandler()
	{
		SaveFlag(m_voteMode.value, RoomData.RoomSettingFlags.VOTE_ALLOWED);
		m_voteMode.sprite = (m_voteMode.value ? voteIcon : voteInactiveIcon);
		paramsList.UpdateList();
	}

	private void NightModeChangedHandler()
	{
		// Turning night mode on without the content installed shows a dialog and flips the toggle
		// back, returning before the preference is saved or the lights are rebuilt.
		if (!GameManager.NightModeInstalled && m_nightMode.value)
		{
			Overlay.ShowNoNightModeDLCDialog(owner);
			m_nightMode.value = !m_nightMode.value;
			m_nightMode.sprite = (m_nightMode.value ? nightModeIcon : nightModeInactiveIcon);
			return;
		}
		if (m_lightSwitcher != null)
		{
			// Night and day use different scene names, so the light presets are rebuilt.
			FillLightSwitcher();
		}
		m_prefs.globals.lastRoomNight = m_nightMode.value;
		m_nightMode.sprite = (m_nightMode.value ? nightModeIcon : nightModeInactiveIcon);
		paramsList.UpdateList();
	}

	private void LightSwitcherChangedHandler()
	{
		paramsList.UpdateList();
	}

	private void CrossPlayChangedHandler()
	{
		m_prefs.globals.isCrossMPCreatedRoom = m_crossPlay.value;
		m_prefs.globals.lastRoomCrossPlay = m_crossPlay.value;
		m_crossPlay.sprite = (m_crossPlay.value ? crossPlayIcon : crossPlayInactiveIcon);
		paramsList.UpdateList();
	}

	private void PasswordModeChangedHandler()
	{
		// Selecting on generates a new room code each time. Under ChampionshipMode the displayed
		// option is masked as "****"; otherwise it shows the code itself.
		m_prefs.globals.lastRoomLocked = m_passwordMode.index > 0;
		if (m_passwordMode.index == 0)
		{
			m_passwordRoom = "";
			m_passwordMode.sprite = passwordInactiveIcon;
		}
		else
		{
			m_passwordRoom = DependencyInjector.Resolve<NetworkController>().GenerateRoomCode();
			m_passwordMode.sprite = passwordIcon;
			m_passwordMode.list[1] = (GameConsole.Bool["ChampionshipMode"] ? "****" : ((string)m_passwordRoom));
			m_passwordMode.ForceEnableNextElement();
		}
		paramsList.UpdateList();
	}
}
