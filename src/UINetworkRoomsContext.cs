/*
 * Runs the multiplayer lobby screen: on activation it subscribes to the network game's room-list
 * updates and merges each one into a local list of RoomData entries, each with a timeLeft value
 * that every update refreshes and that RemoveOldRooms prunes at zero. The list is sorted by a
 * user-ordered chain of comparators and drawn into pooled RoomUILine rows. Filters (room-name
 * text, track, adh limit and toggle flags) are saved into m_prefs.globals, and each change calls
 * SetRoomsOld so that the next update keeps only rooms that arrive in it. Keyboard and gamepad
 * input moves between three modes held in navigateMode: List, Header and Filters. The sort chain
 * is saved to a console string and restored from it. OnActivate must run before any handler fires,
 * and OnDeactivate removes the subscriptions it made.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Binding;
using Binding.Base;
using CodeStage.AntiCheat.ObscuredTypes;
using DB;
using DB.Meta;
using DG.Tweening;
using GameInput;
using GameOverlay;
using NetworkExtensions;
using PrefsModels;
using Rewired;
using SignalsAndClicks.Data;
using SyncMultiplayer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

[GameHotkeyBlocker(true)]
[AudioFXBlocker(true)]
public class UINetworkRoomsContext : BaseBindingBehaviourTarget
{
	/// <summary>
	/// Pairs an inspector-assigned filter button with the FilterButtonType it toggles. OnActivate
	/// wires each entry to OnClickFilterHandler, and OnDeactivate strips its runtime click
	/// listeners.
	/// </summary>
	[Serializable]
	public class OptionsFilterData
	{
		public Button              button;
		public FilterButtonType    filterType;

		public void      AddListener(Action<FilterButtonType> action)
		{
			// The delegate reads filterType when the click happens, so it passes the field's value
			// at click time rather than its value when the listener was added.
			button.onClick.AddListener(delegate { action.SafeCall(filterType); });
		}

		public void      RemoveAllListeners()
		{
			// Removes every listener added at runtime, not only the one added by AddListener.
			button.onClick.RemoveAllListeners();
		}
	}

	/// <summary>
	/// Seconds after the room-name field leaves edit mode during which ActivateInputIfNeed and
	/// NavigationCancel ignore presses. This keeps the press that ended editing from also reopening
	/// the field or leaving the lobby.
	/// </summary>
	private const float   INPUT_FILTER_DELAY = 0.5f;
	/// <summary>
	/// Longest gap, in unscaled seconds, between two clicks on the same row for IsDoubleClick to
	/// count them as a join request.
	/// </summary>
	private const float   DOUBLE_CLICK_TIME = 0.2f;
	/// <summary>
	/// Seconds after the last noticeable scroll during which UpdateList only refreshes rooms it
	/// already holds. In that window it neither adds nor removes rooms, so rows do not shift under
	/// the user.
	/// </summary>
	private const float   SCROLL_COOLDOWN = 5f;

	/// <summary>
	/// The timeLeft given to a room each time it appears in an update. A room that loses focus is
	/// also set back to this value when no filter is active.
	/// </summary>
	[SerializeField]
	private const float   MAX_ROOM_LIFE_TIME = 15f;
	/// <summary>
	/// The timeLeft given to the focused room while no filter is active. It is longer than the
	/// value for unfocused rows.
	/// </summary>
	[SerializeField]
	private const float   SELECTED_ROOM_LIFE_TIME = 40f;
	/// <summary>
	/// Replaces both lifetimes above, for the newly focused row and the row losing focus, whenever
	/// IsActiveFilter is true.
	/// </summary>
	private const float   SELECTED_ROOM_LIFE_TIME_ACTIVE_FILTER = 3f;
	/// <summary>
	/// Row prefab that GOPool clones; OnActivate keeps it inactive so it never shows as a room.
	/// </summary>
	[SerializeField]
	private RoomUILine    m_roomLineTemplate;

	/// <summary>
	/// Selects where directional input goes: List moves the focused room row, Header moves
	/// indexHeaderSelection across the sort columns, and Filters moves the selected side-panel
	/// element.
	/// </summary>
	public enum ENavMode
	{
		List,
		Header,
		Filters

	}

	/// <summary>
	/// Reused row objects. After a redraw, entry i shows m_roomList[i]. FindRoomUI and
	/// MoveRoomFocus only consider rows that are active in the hierarchy.
	/// </summary>
	private          List<RoomUILine>         m_roomLinesPool                   = new List<RoomUILine>(64);
	/// <summary>
	/// Rooms kept across updates. Entries leave only through expiry, removal by name, the ignored
	/// list or a forced clear.
	/// </summary>
	private          List<RoomData>           m_roomList                        = new List<RoomData>(64);
	/// <summary>
	/// Comparator chain whose first entry is the primary sort. InitiateSorter fills it, and
	/// ToggleSorter moves a clicked column to the front.
	/// </summary>
	private          List<SortDescriptor>     m_sortPriorities                  = new List<SortDescriptor>();
	/// <summary>
	/// Row that carries the focus highlight, or null; only SetFocusUI assigns it.
	/// </summary>
	private          RoomUILine               m_currentFocusedRoom;

	/// <summary>
	/// Room ids that RemoveIgnoredRooms drops on every update. The list is public and static, so
	/// its entries outlive this screen's activations.
	/// </summary>
	public static                List<string> ignoredRooms = new List<string>();

	private                  ENavMode      navigateMode       = ENavMode.Header;

	[SerializeField]
	private TMP_InputField                   m_tmpInput;
	/// <summary>
	/// Track filter choices. Index 0 is the all-tracks key, and IsActiveFilter and OnResetFilters
	/// treat index 0 as no track filter.
	/// </summary>
	private List<string>                     m_trackNameOptions = new List<string>();

	/// <summary>
	/// Cycle order for the adh limit switcher, starting with NONE; prefs store the selected flag as
	/// its int value.
	/// </summary>
	private readonly List<RoomData.AdhLimitFlags> m_adhLimitOptions = new List<RoomData.AdhLimitFlags>();

	[SerializeField]
	private GameObject                       m_trackSwitcherGO, m_vinylShowOptionsGO, m_adhLimitFilterGO;

	/// <summary>
	/// Sum of userCount over the listed rooms, recomputed on each redraw.
	/// </summary>
	public readonly Property<int>            playerCount = new IntProperty();
	public readonly Property<bool>           canJoin = new BoolProperty();
	public readonly Property<bool>           canCreate = new BoolProperty();

	/// <summary>
	/// The int of m_sortPriorities[0].mode, updated by ToggleSorter.
	/// </summary>
	public readonly Property<int>            activeSorter = new IntProperty();

	/// <summary>
	/// Per-column direction flags. The same objects are stored in each
	/// SortDescriptor.reversedProperty, so flipping one of them reverses that column's comparator.
	/// </summary>
	public readonly Property<bool>           captionReversed = new BoolProperty();
	public readonly Property<bool>           nameReversed = new BoolProperty();
	public readonly Property<bool>           lockedReversed = new BoolProperty();
	public readonly Property<bool>           playersReversed = new BoolProperty();
	public readonly Property<bool>           settingsReversed = new BoolProperty();

	public readonly Property<bool>           voidBarsOnBg = new BoolProperty();

	/// <summary>
	/// Highlighted header column as an ESortMode index, or -1 when no header is highlighted.
	/// </summary>
	public readonly Property<int>            indexHeaderSelection = new IntProperty();
	/// <summary>
	/// Column whose sort arrow is shown; it starts at -1, and SetVisibilitiArrow sets it to the
	/// column just toggled.
	/// </summary>
	public           IntProperty             visibleArrow = new IntProperty(-1);

	/// <summary>
	/// Whether the server config allows cross-platform play. It gates the CurrentPlatform vinyl
	/// option and the enable-cross-play hint.
	/// </summary>
	public readonly BoolProperty             enableCrossMP = new BoolProperty();
	/// <summary>
	/// The player's cross-play choice, mirrored into prefs.globals.crossPlatformPlay.
	/// </summary>
	public readonly BoolProperty             crossMpToggle = new BoolProperty();

	/// <summary>
	/// True only on the Steam platform.
	/// </summary>
	public readonly BoolProperty             enableWorkshop = new BoolProperty();
	public readonly BoolProperty             workshopToggle = new BoolProperty();

	public readonly StringProperty           serverRegion = new StringProperty();

	private readonly StringProperty          m_vinylOptionsCaption = new StringProperty();
	private readonly StringProperty          m_trackName           = new StringProperty();
	private readonly StringProperty          m_adhLimitString      = new StringProperty();
	/// <summary>
	/// Shown as listed/total, where the total comes from the master server.
	/// </summary>
	private readonly StringProperty          m_roomsCount          = new StringProperty();

	/// <summary>
	/// True while the name field is in edit mode and input is locked to this context. Directional
	/// keys in Filters mode do nothing while it is set.
	/// </summary>
	private readonly BoolProperty            m_activeRoomNameInput                 = new BoolProperty();
	private readonly BoolProperty            m_showFilterQueryEmpty                = new BoolProperty();
	private readonly BoolProperty            m_showEnableCrossPlatformText         = new BoolProperty();
	private readonly BoolProperty            m_roomNameActiveFilter                = new BoolProperty();
	private readonly BoolProperty            m_showLoadingSpinner                  = new BoolProperty();
	/// <summary>
	/// Set when the friends flag is on. OnClickFilterHandler also sets it when another filter is
	/// clicked while friends is on, because that click is refused.
	/// </summary>
	private readonly BoolProperty            m_friendsFilterActive                 = new BoolProperty();
	private readonly BoolProperty            m_showGamePadHotkeysTracks            = new BoolProperty();
	private readonly BoolProperty            m_showGamePadHotkeysVinyls            = new BoolProperty();
	private readonly BoolProperty            m_showGamePadHotkeysAdh               = new BoolProperty();

	/// <summary>
	/// Each field holds the int of its FilterButtonType's current flag value from
	/// m_lobbyFilterState, for display.
	/// </summary>
	private readonly IntProperty             m_driftModeIndexView                 = new IntProperty();
	private readonly IntProperty             m_timeAttackIndexView                = new IntProperty();
	private readonly IntProperty             m_clippingPointsIndexView            = new IntProperty();
	private readonly IntProperty             m_collisionsIndexView                = new IntProperty();
	private readonly IntProperty             m_voteIndexView                      = new IntProperty();
	private readonly IntProperty             m_nightModeIndexView                 = new IntProperty();
	private readonly IntProperty             m_passwordIndexView                  = new IntProperty();
	private readonly IntProperty             m_fullRoomIndexView                  = new IntProperty();
	private readonly IntProperty             m_friendsIndexView                   = new IntProperty();

	[DI.Dependency]
	private DB.BaseModel                     m_model;
	[DI.Dependency]
	private GamePrefs                        m_prefs;

	[SerializeField]
	protected ScrollRect     m_scrollRect;
	/// <summary>
	/// m_onEndEditTime is realtimeSinceStartup at the moment editing ended, read by
	/// NeedSkipInputFilterPress; m_scrollTime is unscaledTime of the last noticeable scroll.
	/// </summary>
	private       float      m_onEndEditTime, m_scrollTime;
	/// <summary>
	/// The first flag makes the next UpdateList skip the scroll cooldown. The second re-ages the
	/// rooms once more after a lobby request that was in progress when a filter changed.
	/// </summary>
	private       bool       m_ignoreScrollCoolTimeToNextUpdate, m_forceOldRoomListOnNextUpdate;
	/// <summary>
	/// Last vertical scroll position, used to ignore jitter below 0.01.
	/// </summary>
	private       float      m_scrollerLastY;
	/// <summary>
	/// Room id that was focused before entering Filters mode; NavigationLeft restores it when
	/// leaving the panel.
	/// </summary>
	private       string     m_lastSelectedRoom;
	/// <summary>
	/// Set by every Filters-mode submit. The next OnClick call clears it and returns early, without
	/// doing anything else.
	/// </summary>
	private       bool       m_navigationSubmitActionCalled;
	/// <summary>
	/// Makes OnReceiveInputText treat the dialog text as a room code instead of a name filter.
	/// </summary>
	private       bool       m_onJoinPassPressed;
	private       UIReportContext m_reportContext;
	/// <summary>
	/// Toggle-filter flags, loaded from prefs in InitFilters or created fresh when prefs hold none.
	/// </summary>
	private       LobbyFilterState m_lobbyFilterState;

	public List<OptionsFilterData>      optionsFilterDatas;

	/// <summary>
	/// One column in the sort chain; the comparator receives both rooms and the column's current
	/// reversed flag.
	/// </summary>
	private class               SortDescriptor
	{
		public ESortMode        mode;
		public Property<bool>   reversedProperty;
		public Func<RoomData, RoomData, bool, int>  comparator;
	}

	/// <summary>
	/// Declaration order matters. The values double as header indices 0 to 4 in
	/// indexHeaderSelection, NavigationRight's upper bound of 4, and the ints that SaveSorter
	/// writes.
	/// </summary>
	public enum                 ESortMode
	{
		Locked,
		Caption,
		Name,
		Settings,
		Players
	}

	protected override void OnActivate()
	{
		// Hides the template so it never appears as a room.
		m_roomLineTemplate.gameObject.SetActive(false);
		base.OnActivate();

		// Re-adds the background context only when its object is inactive.
		if (!owner.Get<UIBackgroundContext>().gameObject.activeSelf)
		{
			owner.Add<UIBackgroundContext>();
		}

		if (m_reportContext == null)
		{
			m_reportContext = owner.Get<UIReportContext>();
		}

		BringForwardByDepth();

		// InitiateSorter must run before InitNavigationMode, which may re-apply the saved column
		// to the chain built here.
		InitiateSorter();

		if (!NetworkController.IsActive)
		{
			NetworkController.LobbyEnter();
		}

		// Each subscription here is removed in OnDeactivate; a subscription left behind would call
		// back into an inactive screen.
		NetworkController.InstanceGame.OnGameListUpdate += OnGameListUpdate;
		WebConfigManager.changeRegionAction += OnChangeRegionHandler;
		SmartfoxLobby.sendLobbyRequestAction += SendLobbyRequestActionHandler;
		m_scrollRect.onValueChanged.AddListener(OnScrollValueChangeHandler);
		m_tmpInput.onEndEdit.AddListener(OnEndEditInputHandler);
		m_tmpInput.onValueChanged.AddListener(OnValueChangedHandler);

		optionsFilterDatas.ForEach(data => {
			data.AddListener(OnClickFilterHandler);
		});

		InputManager.instance.onChangeActiveDevice += OnChangeActiveDeviceHandler;

		// Sets the region caption and rebuilds the list through the same handler that region
		// changes use.
		OnChangeRegionHandler(m_prefs.globals.currentRegion);

		playerCount.value = 0;
		enableCrossMP.value = WebConfigManager.ServerAllowCrossPlatform;
		// A platform restriction overrides the saved cross-play preference before the toggle reads
		// it.
		if (Overlay.instance.IsCrossPlayRestricted)
		{
			m_prefs.globals.crossPlatformPlay = false;
		}

		NetworkController.InstanceGame?.SetToNullCrossMPCreatedRoom();

		crossMpToggle.value = m_prefs.globals.crossPlatformPlay;

		enableWorkshop.value = Overlay.instance.GetPlatform() == UserPlatform.Id.Steam;
		workshopToggle.value = m_prefs.globals.workshopNetworkCars;

		m_vinylOptionsCaption.value = GetLocalizedVinylOption();

		m_showGamePadHotkeysTracks.value = false;
		m_showGamePadHotkeysVinyls.value = false;
		m_showGamePadHotkeysAdh.value = false;

		// Clears the list and refills it from the rooms the network game currently holds.
		ClearGameList();

		m_showFilterQueryEmpty.value = false;

		RefreshBottomPanel();
		// InitTrackSwitcher and InitAdhLimitFilter call SetRoomsOld, so the rooms loaded above are
		// dropped by the next update unless that update contains them again.
		InitRoomName();
		InitTrackSwitcher();
		InitAdhLimitFilter();
		InitFilters();
		InitNavigationMode();

		// Clears the selected element after one frame, so no filter element starts highlighted.
		StartCoroutine(DisabeFilterSelectionAtStart());
		// Discards any re-aging that SetRoomsOld queued during the init calls above.
		m_forceOldRoomListOnNextUpdate = false;

		NetworkController.UpdateCurrentCarProfile();
	}

	protected override void OnDeactivate()
	{
		NetworkController.InstanceGame.OnGameListUpdate -= OnGameListUpdate;
		WebConfigManager.changeRegionAction -= OnChangeRegionHandler;
		SmartfoxLobby.sendLobbyRequestAction -= SendLobbyRequestActionHandler;
		m_scrollRect.onValueChanged.RemoveListener(OnScrollValueChangeHandler);
		m_tmpInput.onEndEdit.RemoveListener(OnEndEditInputHandler);
		m_tmpInput.onValueChanged.RemoveListener(OnValueChangedHandler);

		optionsFilterDatas.ForEach(data => {
			data.RemoveAllListeners();
		});

		InputManager.instance.onChangeActiveDevice -= OnChangeActiveDeviceHandler;
		// Persists the chain so InitiateSorter can restore it on the next activation.
		SaveSorter();

		owner.Hide<UIBackgroundContext>();

		base.OnDeactivate();
	}

	/// <summary>
	/// Last toggled header column. It is static, so it survives reactivation. It gates restoring
	/// the saved sort chain and is null until a column is toggled or after
	/// ResetSavedHeaderSortSelection.
	/// </summary>
	private static int? m_savedIndexHeaderSelection = null;
	/// <summary>
	/// Makes the next ToggleSorter move its column to the front without flipping the direction; it
	/// is used when a saved column is re-applied.
	/// </summary>
	private bool m_needSkipReserveArrows;
    
	public static void ResetSavedHeaderSortSelection()
	{
		m_savedIndexHeaderSelection = null;
	}

	/// <summary>
	/// Returns false. Directional input is handled by the GameHotkey methods in this class.
	/// </summary>
	public override bool IsAllowNavigation()
	{
		return false;
	}

	private void InitNavigationMode()
	{
		if (!m_savedIndexHeaderSelection.HasValue)
		{
			ForceSetListNavigationMode();
			return;
		}

		// With a saved column, re-applies it as the primary sort without reversing it;
		// ToggleSorter leaves the screen in Header mode.
		m_needSkipReserveArrows = true;
		SubmitSort(m_savedIndexHeaderSelection.Value);
	}
    
	internal void OnClickRoomLine(RoomUILine roomLine)
	{
		InputManager.PlayClickSound();

		ForceSetListNavigationMode();
		SetFocusUI(roomLine);

		// A second click on the same row within DOUBLE_CLICK_TIME runs the List-mode submit, which
		// tries to join that room.
		if (IsDoubleClick(roomLine))
		{
			NavigationSubmit();
		}
	}

	private RoomUILine m_lastClickLine;
	private float      m_lastClickTime;

	/// <summary>
	/// Records this click before returning, so each click is compared only with the one before it.
	/// Example: clicks at 1.00 s and 1.15 s on the same row give a delta of 0.15, which is at most
	/// 0.2, so the result is true. A click on another row starts a new pair.
	/// </summary>
	private bool IsDoubleClick(RoomUILine roomLine)
	{
		float time = Time.unscaledTime;
		float delta = time - m_lastClickTime;
		RoomUILine lastClickLine = m_lastClickLine;

		m_lastClickLine = roomLine;
		m_lastClickTime = time;

		return roomLine != null && lastClickLine == roomLine && delta <= DOUBLE_CLICK_TIME;
	}

	private IEnumerator DisabeFilterSelectionAtStart()
	{
		// Waits one frame before clearing the selection.
		yield return null;
		selectedItem = null;
	}

	private void OnScrollValueChangeHandler(Vector2 val)
	{
		// While the ignore flag is set, neither the time nor the last y is updated, so the next
		// scroll is measured against the older position. Only moves larger than 0.01 in normalized
		// units restart the cooldown.
		if (!m_ignoreScrollCoolTimeToNextUpdate)
		{
			if (Mathf.Abs(m_scrollerLastY - val.y) > 0.01f)
			{
				m_scrollTime = Time.unscaledTime;
			}

			m_scrollerLastY = val.y;
		}
	}

	private void OnChangeActiveDeviceHandler(Controller controller)
	{
		// Recomputes the hints only when one of them is showing; switching to a non-joystick
		// device hides them.
		if (m_showGamePadHotkeysTracks.value ||
		    m_showGamePadHotkeysVinyls.value ||
		    m_showGamePadHotkeysAdh.value)
		{
			ShowTrackSwitcherHotkeysIfNeed();
		}
	}

	private void RefreshBottomPanel()
	{
		// Registers the six action hints with their handlers; OnReActivate calls this again.
		ShowBottomPanel(new[]
		{
			new ActionHintData { hint   = LocalizationKeys.nav_hint_goto_back.Localized(),
			                     type   = ActionType.NavCancelBtnB,
			                     action = NavigationCancel },

			new ActionHintData { hint   = LocalizationKeys.nav_hint_select.Localized(),
			                     type   = ActionType.NavSelectBtnA,
			                     action = NavigationSubmit },

			new ActionHintData { hint   = LocalizationKeys.network_game_btn_joinpass.Localized(),
			                     type   = ActionType.NavAdditional0BtnX,
			                     action = NavigationJoinByPass },

			new ActionHintData { hint   = LocalizationKeys.change_server.Localized(),
			                     type   = ActionType.NavBtnExpandRight,
			                     action = NavigationChangeServerRegion },

			new ActionHintData { hint   = LocalizationKeys.nav_select_report.Localized(),
			                     type   = ActionType.NavReport,
			                     action = NavigationReportRoom },

			new ActionHintData { hint   = LocalizationKeys.network_game_btn_create.Localized(),
			                     type   = ActionType.NavAdditional1BtnY,
			                     action = NavigationCreateRoom }
		}, null);
	}

	private void InitRoomName()
	{
		// Setting text can raise onValueChanged, whose handler was attached above; that handler
		// also saves the pref and ages the rooms.
		m_tmpInput.text = m_prefs.globals.lobbyRoomNameInputFilter;
		m_roomNameActiveFilter.value = !string.IsNullOrEmpty(m_tmpInput.text);
	}

	private void InitTrackSwitcher()
	{
		var tracks = m_model.QueryAll<Track>();
		tracks.Sort(Track.Sort);

		m_trackNameOptions.Clear();
		m_trackNameOptions.Add(LocalizationKeys.lobby_all_tracks_filter.KeyValue);

		foreach (var track in tracks)
		{
			// Lists only enabled tracks in the default configuration, comparing the configuration
			// name in lower case. Hidden tracks appear only when the ChampionshipMode console flag
			// is on.
			if (track.enabled && (GameConsole.Bool["ChampionshipMode"] || !track.hidden) && track.configuration.ToLower() == "default")
			{
				m_trackNameOptions.Add(track.name);
			}
		}

		string savedTrack = m_prefs.globals.lobbyTrackNameSwitcherFilter;
		// An empty saved value selects the all-tracks entry. A saved name that is not in the list
		// is still applied unchanged.
		string selectedTrack = string.IsNullOrEmpty(savedTrack) ? m_trackNameOptions[0] : savedTrack;

		SetAndSaveTrackNameOption(selectedTrack);
	}

	private void InitAdhLimitFilter()
	{
		m_adhLimitOptions.Clear();
		m_adhLimitOptions.Add(RoomData.AdhLimitFlags.NONE);
		m_adhLimitOptions.Add(RoomData.AdhLimitFlags.ADH_90);
		m_adhLimitOptions.Add(RoomData.AdhLimitFlags.ADH_100);
		m_adhLimitOptions.Add(RoomData.AdhLimitFlags.ADH_110);
		m_adhLimitOptions.Add(RoomData.AdhLimitFlags.ADH_120);

		// Applies the saved int without checking it against the options; if it matches none,
		// SetNextAdhLimitOption starts stepping from index -1.
		SetAndSaveAdhLimitOption(m_prefs.globals.lobbyAdhLimitFilter);
	}

	private void InitFilters()
	{
		m_lobbyFilterState = m_prefs.globals.lobbyFilterState;
		if (m_lobbyFilterState == null)
		{
			m_lobbyFilterState = new LobbyFilterState();
		}

		SetFilterDataValues();
	}

	private void SetFilterDataValues()
	{
		// Refreshes every button's view from the state and saves each flag.
		foreach (var data in optionsFilterDatas)
		{
			SetFiltersUIAndSave(data.filterType);
		}
	}

	private void OnClickFilterHandler(FilterButtonType filterType)
	{
		// Any filter click clears the room-name text first. While the friends flag is on, only the
		// friends button changes state; any other click just shows the friends notice.
		ClearRoomNameFilter();
		if (FriendFilterEnabled() && filterType != FilterButtonType.Friends)
		{
			m_friendsFilterActive.value = true;
			return;
		}

		// Advances the flag to its next value; the state object defines the cycle.
		m_lobbyFilterState.SetNextFlag(filterType);

		SetFiltersUIAndSave(filterType);
		SetRoomsOld();
	}

	private bool FriendFilterEnabled()
	{
		return m_lobbyFilterState.IsFlagEnabled(FilterButtonType.Friends);
	}

	private void SetFiltersUIAndSave(FilterButtonType filterType)
	{
		IntProperty view = null;

		switch (filterType)
		{
			case FilterButtonType.DriftMode:    view = m_driftModeIndexView; break;
			case FilterButtonType.TimeAttack:   view = m_timeAttackIndexView; break;
			case FilterButtonType.ClippingPoints:   view = m_clippingPointsIndexView; break;
			case FilterButtonType.Collisions:       view = m_collisionsIndexView; break;
			case FilterButtonType.Vote:             view = m_voteIndexView; break;
			case FilterButtonType.NightMode:        view = m_nightModeIndexView; break;
			case FilterButtonType.Password:         view = m_passwordIndexView; break;
			case FilterButtonType.FullRoom:         view = m_fullRoomIndexView; break;
			case FilterButtonType.Friends:          view = m_friendsIndexView; break;
		}

		// Filter types without a view field are neither displayed nor saved.
		if (view == null)
		{
			return;
		}

		view.value = (int)m_lobbyFilterState.GetFlagValue(filterType);
		m_friendsFilterActive.value = FriendFilterEnabled();

		m_lobbyFilterState.SaveFlag(filterType);
	}

	private void SetAndSaveTrackNameOption(string trackName)
	{
		// The pref stores the raw key or track name; only the on-screen caption is localized.
		m_trackName.value = LocalizationService.Localize(trackName);
		m_prefs.globals.lobbyTrackNameSwitcherFilter = trackName;
		SetRoomsOld();
	}

	public void SetNextTrackOption(bool next)
	{
		// Disabled while the friends filter is on. Otherwise steps one option with wraparound:
		// with 4 options at index 3, next gives 4, which wraps to 0. From index 0, previous gives
		// -1, which wraps to 3. An unknown saved name gives index -1, so next lands on 0 and
		// previous on -2, which the lower-bound check turns into the last option.
		if (FriendFilterEnabled())
		{
			return;
		}

		ClearRoomNameFilter();

		int index = m_trackNameOptions.FindIndex(el => el.Equals(m_prefs.globals.lobbyTrackNameSwitcherFilter));

		if (!next)
		{
			index--;
		}
		else
		{
			index++;
		}

		if (index > m_trackNameOptions.Count - 1)
		{
			index = 0;
		}
		if (index < 0)
		{
			index = m_trackNameOptions.Count - 1;
		}

		SetAndSaveTrackNameOption(m_trackNameOptions[index]);
	}

	public void SetNextAdhLimitOption(bool next)
	{
		// Uses the same wraparound as the track switcher over the five limits, matching the saved
		// int against each flag's int value. Unlike the track switcher, it leaves the room-name
		// filter unchanged.
		if (FriendFilterEnabled())
		{
			return;
		}

		int index = m_adhLimitOptions.FindIndex(adh => (int)adh == m_prefs.globals.lobbyAdhLimitFilter);

		if (!next)
		{
			index--;
		}
		else
		{
			index++;
		}

		if (index > m_adhLimitOptions.Count - 1)
		{
			index = 0;
		}
		if (index < 0)
		{
			index = m_adhLimitOptions.Count - 1;
		}

		SetAndSaveAdhLimitOption((int)m_adhLimitOptions[index]);
	}

	private void SetAndSaveAdhLimitOption(int limit)
	{
		// The caption joins the localized label and the limit's text with a space.
		m_adhLimitString.value = LocalizationKeys.network_game_params_adh_limit_short.Localized() + " " + RoomData.AdhLimitToString((RoomData.AdhLimitFlags)limit);
		m_prefs.globals.lobbyAdhLimitFilter = limit;
		SetRoomsOld();
	}

	public void OnResetFilters()
	{
		// Each setter below marks rooms old, so the next update shows only rooms that match the
		// defaults.
		ClearRoomNameFilter();
		SetAndSaveTrackNameOption(m_trackNameOptions[0]);
		SetAndSaveAdhLimitOption(0);
		m_lobbyFilterState.Reset();
		SetFilterDataValues();
	}

	private void ClearRoomNameFilter()
	{
		// Clears both the saved filter and the field. Assigning text can raise onValueChanged,
		// which saves again and ages the rooms.
		m_prefs.globals.lobbyRoomNameInputFilter = m_tmpInput.text = string.Empty;
	}

	public void OnReActivate()
	{
		RefreshBottomPanel();
	}
	
	private void OnChangeRegionHandler(string newRegion)
	{
		// Updates the caption, then rebuilds the list from scratch because the rooms belonged to
		// the previous region.
		var localizedRegion = WebConfigManager.GetLocalizedServer(newRegion);
		serverRegion.value = LocalizationKeys.server_current.LocalizedFormat(localizedRegion);
		ClearGameList();
	}

	private void SendLobbyRequestActionHandler(bool startLobbyRequest)
	{
		m_showLoadingSpinner.value = startLobbyRequest;
	}

    private void ForceSetListNavigationMode(bool needResetHeaderSelection = true)
	{
		// Passing false keeps the header highlight and the filter selection.
		navigateMode = ENavMode.List;

		if (needResetHeaderSelection)
		{
			indexHeaderSelection.value = -1;
		    ResetFilterMode();
		}
	}

	private void UpdateList(bool forceClearList, string removedRoom)
	{
		List<SmartfoxLobby.RoomLobbyInfo> rooms = NetworkController.InstanceGame.GetRooms();
		// The cooldown applies while the last scroll is less than SCROLL_COOLDOWN seconds old,
		// unless the ignore flag was set by a clear or by SetRoomsOld; the flag is consumed here.
		// Example: a scroll at 100.0 s and an update at 103.0 s give 3 < 5, so only known rooms
		// are refreshed.
		var isScrollCooldown = !m_ignoreScrollCoolTimeToNextUpdate && Time.unscaledTime - m_scrollTime < SCROLL_COOLDOWN;
		m_ignoreScrollCoolTimeToNextUpdate = false;

		if (forceClearList)
		{
			m_roomList.Clear();
			m_ignoreScrollCoolTimeToNextUpdate = true;
		}

		if (!isScrollCooldown)
		{
			// The removed room is matched on RoomData.name, not on roomId.
			if (!string.IsNullOrEmpty(removedRoom))
			{
				m_roomList.RemoveAll(room => room.name == removedRoom);
			}

			for (int i = 0; i < rooms.Count; i++)
			{
				AddOrUpdateRoomData(rooms[i], false);
			}

			// Rooms in this update were just reset to MAX_ROOM_LIFE_TIME, so this removes only
			// rooms whose time ran out or that SetRoomsOld zeroed and that were absent from the
			// update.
			RemoveOldRooms();
		}
		else
		{
			// During the cooldown, new rooms are skipped and nothing is removed, so row positions
			// stay put.
			for (int i = 0; i < rooms.Count; i++)
			{
				AddOrUpdateRoomData(rooms[i], true);
			}
		}

		// Re-ages the rooms that just arrived, because they answered a lobby request made before
		// the last filter change.
		if (m_forceOldRoomListOnNextUpdate)
		{
			m_forceOldRoomListOnNextUpdate = false;
			SetRoomsOld();
		}

		// Ignored rooms are removed after all merging, so a room on the ignored list never reaches
		// the rows.
		RemoveIgnoredRooms();

		UpdateRoomUILinesFromRoomData();
		EnsureVisibleCurrentFocus();
		RequestRoomsCount();

		m_showFilterQueryEmpty.value = m_roomList.Count == 0;
		m_showEnableCrossPlatformText.value = NeedShowEnableCrossMpText();
	}

	private void EnsureVisibleCurrentFocus()
	{
		// Snaps only when the focused row is off-screen, so a visible row is left where it is.
		if (m_currentFocusedRoom != null && !m_scrollRect.IsScrollItemVerticalyVisible(m_currentFocusedRoom.rectTransform))
		{
			m_scrollRect.SnapScrollTo(m_currentFocusedRoom.rectTransform);
		}
	}

	private void UpdateRoomUILinesFromRoomData()
	{
		// Focus is saved as a room id before sorting, because after the sort the focused row
		// object can show a different room.
		string saveCurrentFocus = SaveCurrentFocus();
		m_roomList.Sort(CompareToSort);
		// Sizes the pool to the list count. The loop below indexes m_roomLinesPool by list
		// position, so it needs at least that many rows.
		GOPool.Allocate(m_roomLineTemplate, ref m_roomLinesPool, m_roomList.Count, uiRoom => uiRoom.context = this, OnRoomUIDeactivated);

		int totalPlayerCount = 0;
		for (int i = 0; i < m_roomList.Count; i++)
		{
			var roomData = m_roomList[i];
			roomData.UpdateDynamicProps();
			totalPlayerCount = totalPlayerCount + roomData.userCount;
			var roomLine = m_roomLinesPool[i];
			UpdateUIRoomInfo(roomData, roomLine);
		}
		playerCount.value = totalPlayerCount;
		// Re-focusing goes through SetFocusUI, which extends the focused room's timeLeft again
		// after AddOrUpdateRoomData reset it to MAX_ROOM_LIFE_TIME.
		SetFocus(saveCurrentFocus);
	}

	private void UpdateUIRoomInfo(RoomData roomData, RoomUILine roomLine)
	{
		roomLine.UpdateFrom(roomData);
	}

	private void OnRoomUIDeactivated(RoomUILine roomLine)
	{
		// GOPool receives this as the callback for rows it no longer needs; it hides the row.
		roomLine.gameObject.SetActive(false);
		roomLine = null;
	}

	private void RemoveOldRooms()
	{
		for (int i = 0; i < m_roomList.Count; i++)
		{
			// After RemoveAt, i steps back so the element that shifted into slot i is also
			// checked; RemoveIgnoredRooms uses the same pattern.
			if (m_roomList[i].timeLeft <= 0)
			{
				m_roomList.RemoveAt(i--);
			}
		}
	}

	private void SetRoomsOld()
	{
		// Zeroing every timeLeft means the next update outside the cooldown keeps only rooms that
		// arrive in it. The ignore flag keeps that update out of the scroll cooldown.
		for (int i = 0; i < m_roomList.Count; i++)
		{
			m_roomList[i].timeLeft = 0;
		}

		m_ignoreScrollCoolTimeToNextUpdate = true;

		// If a lobby request is in progress, its reply is aged again in UpdateList once it
		// arrives.
		if (SmartfoxLobby.lobbyPostRequestInProgress)
		{
			m_forceOldRoomListOnNextUpdate = true;
		}
	}

	private void RemoveIgnoredRooms()
	{
		for (int i = 0; i < m_roomList.Count; i++)
		{
			var roomData = m_roomList[i];
			if (ignoredRooms.Contains(roomData.roomId))
			{
				m_roomList.RemoveAt(i--);
			}
		}
	}

	private void RemoveModdedRooms()
	{
		for (int i = 0; i < m_roomList.Count; i++)
		{
			if (m_roomList[i].isModedRoom)
			{
				m_roomList.RemoveAt(i--);
			}
		}
	}

	void Update()
	{
		// Each frame calls RoomData.Update on every listed room.
		UpdateRooms();
	}

	void UpdateRooms()
	{
		for (int i = 0; i < m_roomList.Count; i++)
		{
			m_roomList[i].Update();
		}
	}

	//--- Lobby ---
	private void AddOrUpdateRoomData(SmartfoxLobby.RoomLobbyInfo roomLobbyInfo, bool onlyUpdate)
	{
		var roomData = FindRoomData(roomLobbyInfo.roomId);
		if (roomData == null)
		{
			if (onlyUpdate)
			{
				return;
			}

			// The track name is looked up only when the room is first added.
			roomData = new RoomData(roomLobbyInfo, GetTrackName(roomLobbyInfo.options));
			m_roomList.Add(roomData);
		}
		else
		{
			roomData.roomLobbyInfo = roomLobbyInfo;
		}
		// Every room seen in an update, new or known, gets MAX_ROOM_LIFE_TIME. This replaces any
		// focus lifetime until SetFocus applies it again.
		roomData.timeLeft = MAX_ROOM_LIFE_TIME;
	}

	private RoomData FindRoomData(string roomId)
	{
		// Linear search by roomId; returns null when no room matches.
		for (int i = 0; i < m_roomList.Count; i++)
		{
			var item = m_roomList[i];
			if (item.roomId == roomId)
			{
				return item;
			}
		}
		return null;
	}

	private RoomData FindFirstRoomData()
	{
		if (m_roomList != null && m_roomList.Count > 0)
		{
			return m_roomList[0];
		}

		return null;
	}

	private RoomUILine FindRoomUI(RoomData item)
	{
		if (item != null)
		{
			// Only rows active in the hierarchy are searched, so rows left over from a longer list
			// never match.
			for (int i = 0; i < m_roomLinesPool.Count; i++)
			{
				RoomUILine roomLine = m_roomLinesPool[i];
				if (roomLine.gameObject.activeInHierarchy && roomLine.roomData.roomId == item.roomId)
				{
					return roomLine;
				}
			}
		}
		return null;
	}

	void SetFocus(string roomId)
	{
		RoomData roomData = FindRoomData(roomId);
		SetFocusUI(FindRoomUI(roomData));
	}

	bool SetFocusUI(RoomUILine roomLine)
	{
		// Returns true when anything changed, meaning a previous focus was cleared or a new row
		// received it. Rooms already at timeLeft 0 stay at 0, so focusing does not revive a room
		// marked old. Example with no filter active: the old row drops from 40 to 15 and the new
		// row rises to 40; with a filter active, both get 3.
		bool hasChanges = false;

		var isActiveFilter = IsActiveFilter();

		if (m_currentFocusedRoom != null)
		{
			m_currentFocusedRoom.SetFocus(false);
			if (m_currentFocusedRoom.roomData.timeLeft > 0)
			{
				m_currentFocusedRoom.roomData.timeLeft = isActiveFilter ? SELECTED_ROOM_LIFE_TIME_ACTIVE_FILTER : MAX_ROOM_LIFE_TIME;
			}
			m_currentFocusedRoom = null;
			hasChanges = true;
		}

		if (roomLine == null)
		{
			return hasChanges;
		}

		hasChanges = true;
		m_currentFocusedRoom = roomLine;
		m_currentFocusedRoom.SetFocus(true);
		if (m_currentFocusedRoom.roomData.timeLeft > 0)
		{
			m_currentFocusedRoom.roomData.timeLeft = isActiveFilter ? SELECTED_ROOM_LIFE_TIME_ACTIVE_FILTER : SELECTED_ROOM_LIFE_TIME;
		}

		return hasChanges;
	}

	private string SaveCurrentFocus()
	{
		// Returns null when nothing is focused, an empty string when the focused row has no room
		// data, and the room id otherwise.
		if (m_currentFocusedRoom == null)
		{
			return null;
		}

		if (m_currentFocusedRoom.roomData == null)
		{
			return string.Empty;
		}

		return m_currentFocusedRoom.roomData.roomId.ToString();
	}

	private void OnGameListUpdate(List<string> removedRooms = null)
	{
		// A null argument means a full refresh, so the list is cleared. Otherwise only the first
		// removed name is passed on; for ["a","b"], only a is removed now, and b leaves when it
		// expires.
		UpdateList(removedRooms == null, removedRooms?.Count > 0 ? removedRooms[0] : null);
	}

	private void RequestRoomsCount()
	{
		// The callback reads m_roomList.Count when it runs, not when the request was sent.
		NetworkRequestsUtils.GetRoomsUsersCount(WebConfigManager.MultiplayerMasterServerUrl, (totalRoomsCount, usersCount) =>
		{
			m_roomsCount.value = $"{m_roomList.Count}/{totalRoomsCount}";
		});
	}
	
	public string GetTrackName(SmartfoxRoomOptions roomOptions)
	{
		Track track = m_model.GetById<Track>(roomOptions.TrackID);
		// An unknown track id gives an empty name.
		if (track == null)
		{
			return string.Empty;
		}

		return track.name;
	}
	
	private bool NeedShowEnableCrossMpText()
	{
		var networkGame = NetworkController.InstanceGame;
		// The hint shows only when the server allows cross-play but the player has it off, when no
		// admin restriction applies, and when rooms whose join flag is CROSS_DISABLE outnumber the
		// listed rooms. Example: 12 such rooms against 5 listed rooms shows it.
		if (networkGame == null || !enableCrossMP.value || crossMpToggle.value)
		{
			return false;
		}

		var unfilteredRooms = networkGame.GetUnfilteredRooms();

		int disabledRoomsCount = 0;
		foreach (var roomInfo in unfilteredRooms)
		{
			if (NetworkGame.GetJoinFlag(roomInfo.options) == JOIN_FLAG.CROSS_DISABLE)
			{
				disabledRoomsCount++;
			}
		}

		return disabledRoomsCount > m_roomList.Count && !networkGame.isRestrictCrossMpByAdmin;
	}

	//view panel

	private void Resort(bool needScroll = true)
	{
		// Re-sorts and redraws the held rooms without fetching new data.
		UpdateRoomUILinesFromRoomData();
		EnsureVisibleCurrentFocus();
	}

	//--- Comparator ---

	private int CompareToSort(RoomData lhs, RoomData rhs)
	{
		var result = 0;

		// Rooms without roomOptions are ordered first. Otherwise the comparators are tried in
		// priority order, the first nonzero result wins, and the result is 0 when every comparator
		// ties.
		if (ComparatorByRoomInfo(lhs, rhs, out result))
		{
			return result;
		}

		foreach (var sortDescriptor in m_sortPriorities)
		{
			result = sortDescriptor.comparator(lhs, rhs, sortDescriptor.reversedProperty.value);
			if (result != 0)
			{
				return result;
			}
		}

		return result;
	}

	private void ClearGameList()
	{
		UpdateList(true, null);
	}

	private bool IsActiveFilter()
	{
		// The filter counts as active when the name field has text, a track other than index 0 is
		// chosen, or any flag differs from its default; the adh limit is not checked. With no
		// track options loaded, the track part counts as active, and a null state counts the flags
		// as active.
		var roomNameFilterEmpty = string.IsNullOrEmpty(m_tmpInput.text);
		var trackNameFilterEmpty = m_trackNameOptions.Count > 0 && m_trackNameOptions[0] == m_prefs.globals.lobbyTrackNameSwitcherFilter;
		var filterStatesEmpty = m_lobbyFilterState != null && m_lobbyFilterState.IsDefaultState();
		var isActiveFilter = !roomNameFilterEmpty || !trackNameFilterEmpty || !filterStatesEmpty;

		return isActiveFilter;
	}

	private void OnReceiveInputText(string text)
	{
		// The flag chooses between the join path and the name-filter path and is cleared on the
		// join path; empty join text does nothing.
		if (m_onJoinPassPressed)
		{
			m_onJoinPassPressed = false;
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			
			NetworkController.JoinByPass(NetworkController.DecorateRoomCode(text));
		}
		else
		{
			m_prefs.globals.lobbyRoomNameInputFilter = m_tmpInput.text = text;
			SetRoomsOld();
		}
	}

	//--- Dialog Messages ---

	public void OnJoinPress()
	{
		// Checks run in order. A full room shows a notice (for example, userCount 8 with
		// MaxPlayers 8). A locked room opens the code dialog. A mod name mismatch shows a hint.
		// Only after these checks is input locked and CreateRoom called with the focused room's
		// options and this player's cross-play pref.
		RoomData currentRoomData = m_currentFocusedRoom != null ? m_currentFocusedRoom.roomData : null;
		if (currentRoomData == null)
		{
			return;
		}

		if (currentRoomData.userCount >= currentRoomData.roomOptions.MaxPlayers)
		{
			GUICommonGodVoice.ShowText(LocalizationKeys.network_game_room_full.Localized(), 10f);
			return;
		}

		if (currentRoomData.isLocked)
		{
			OnJoinPassPress();
			return;
		}

		var info = currentRoomData.roomOptions;
		if (info.ModName != ModelValidator.modelName)
		{
			UIMessageBox.ShowHint("",
			                      ModelValidator.isValid
				                      ? LocalizationKeys.mod_wrong_version_info.Localized()
				                      : LocalizationKeys.mod_wrong_version_info2.Localized(),
			                      LocalizationKeys.mod_wrong_version.Localized());
			return;
		}

		UILockInputContext.SetLock(owner);
		var crossMP = m_prefs.globals.crossPlatformPlay;
		NetworkController.CreateRoom(info.TrackID, info.Name, info.NotFilteredCaption, (byte) info.RoomSettings, info.RoomNightMode, info.RoomAdhLimit, crossMP, info.RoomLightPreset);
	}

	public void OnChangeServerRegionPress()
	{
		// Opens the region picker only when an internet connection is reported; otherwise it shows
		// a notice.
		if (Overlay.instance.ConnectedToInternet())
		{
			UIChangeServerRegionContext.Show(owner);
		}
		else
		{
			GUICommonGodVoice.ShowText(LocalizationKeys.no_server_connection.Localized(), 3f);
		}
	}

	public void OnJoinPassPress()
	{
		m_onJoinPassPressed = true;
		// Championship mode uses a password field; otherwise the field accepts integers only.
		UIMessageBox.ShowInputDialog(LocalizationKeys.network_game_join_hint.Localized(), string.Empty, LocalizationKeys.network_game_join_edit.Localized(),
		                             GameConsole.Bool["ChampionshipMode"] ? InputField.ContentType.Password : InputField.ContentType.IntegerNumber,
		                             null, LocalizationKeys.Cancel.Localized(), OnReceiveInputText, LocalizationKeys.network_game_btn_join.Localized());
	}

	public void OnCreateRoomPress()
	{
		if (Overlay.instance.ConnectedToInternet())
		{
			UICreateRoomContext.Show(owner);
		}
		else
		{
			GUICommonGodVoice.ShowText(LocalizationKeys.no_server_connection.Localized(), 3f);
		}
	}

	public void OnChangeVinylShowOption(bool next)
	{
		var enumValues = Enum.GetValues(typeof(GlobalModel.VinylsShowOptions));

		// Steps through the enum values with wraparound. The cast below turns the array index back
		// into an enum value, so it depends on the enum values being 0 to n-1 in declaration
		// order.
		var index = Array.IndexOf(enumValues, m_prefs.globals.vinylsShowOption);

		if (!next)
		{
			index--;
		}
		else
		{
			index++;
		}

		if (index > enumValues.Length - 1)
		{
			index = 0;
		}
		if (index < 0)
		{
			index = enumValues.Length - 1;
		}

		m_prefs.globals.vinylsShowOption = (GlobalModel.VinylsShowOptions) index;

		// When cross-play is disabled, CurrentPlatform is skipped by stepping again in the same
		// direction.
		if (!enableCrossMP.value && m_prefs.globals.vinylsShowOption == GlobalModel.VinylsShowOptions.CurrentPlatform)
		{
			OnChangeVinylShowOption(next);
			return;
		}

		m_vinylOptionsCaption.value = GetLocalizedVinylOption();
	}

	string GetLocalizedVinylOption()
	{
		LocalizationKeys.Key key = null;
		switch (m_prefs.globals.vinylsShowOption)
		{
			case GlobalModel.VinylsShowOptions.NotShow:
				key = LocalizationKeys.show_vinyls_option_none;
				break;
			case GlobalModel.VinylsShowOptions.CurrentPlatform:
				key = LocalizationKeys.show_vinyls_option_current_platform;
				break;
			case GlobalModel.VinylsShowOptions.All:
				key = LocalizationKeys.show_vinyls_option_all;
				break;
		}

		// A value without a case gives an empty caption.
		if (key != null)
		{
			return key.Localized();
		}

		return string.Empty;
	}

	public void OnEnableCrossMpPress()
	{
		var networkGame = NetworkController.InstanceGame;

		if (networkGame == null)
		{
			return;
		}

		// An admin restriction forces cross-play off and shows an error with the restriction's end
		// time.
		if (networkGame.isRestrictCrossMpByAdmin)
		{
			crossMpToggle.value = false;
			m_prefs.globals.crossPlatformPlay = false;
			networkGame.ShowAdminRestrictAccessError(
				networkGame.restrictCrossMpByAdminTimeEnd,
				LocalizationKeys.admin_restricted_cross_mp
			);
			return;
		}

		crossMpToggle.value = !crossMpToggle.value;
		if (m_prefs.globals.crossPlatformPlay != crossMpToggle.value)
		{
			m_prefs.globals.crossPlatformPlay = crossMpToggle.value;
		}
		
		// Turning cross-play on starts a platform check, and its callback can switch it back off.
		if (m_prefs.globals.crossPlatformPlay)
		{
			Overlay.instance.CheckSystemCrossPlatformAbility((restrictedCrossMp =>
			{
				if (restrictedCrossMp)
				{
					crossMpToggle.value = false;
					m_prefs.globals.crossPlatformPlay = false;
				}
			}));
		}
		// Rooms are aged right away, even if the platform check later reverts the toggle.
		SetRoomsOld();
	}
	
	private void OnReportRoomPress()
	{
		// Reports only from List mode with a focused room. It gathers the room's caption, user
		// count and id, the number of listed rooms, the sum of PlayerCount over listed rooms (for
		// example, rooms with 4, 2 and 6 players give 12) and the creator id, found by scanning
		// the list for the same id.
		if (navigateMode == ENavMode.List)
		{
			if (m_currentFocusedRoom == null)
			{
				GUICommonGodVoice.ShowText(LocalizationKeys.report_select_room.Localized(), 3f);
				return;
			}

			var roomData = m_currentFocusedRoom.roomData;
			if (roomData == null)
			{
				return;
			}

			ObscuredString roomId = roomData.roomId;
			string roomName = roomData.roomCaption;
			var roomSize = roomData.userCount;
			var roomsList = m_roomList;
			var lobbyRoomsCount = roomsList.Count;
			int lobbyPlayersCount = 0;
			string creatorId = string.Empty;

			foreach (var roomData1 in roomsList)
			{
				lobbyPlayersCount += roomData1.roomOptions.PlayerCount;
			}

			foreach (var roomData1 in roomsList)
			{
				if (roomData1.roomId == roomId)
				{
					creatorId = roomData1.roomOptions.RoomCreatorId;
					break;
				}
			}

			var parameters = new Dictionary<string, string>()
			{
				{"roomName", roomName},
				{"roomSize", roomSize.ToString()},
				{"roomId", roomId},
				{"lobbyRoomsCount", lobbyRoomsCount.ToString()},
				{"lobbyPlayersCount", lobbyPlayersCount.ToString()},
				{"creatorId", creatorId}
			};

			m_reportContext.Show(owner, parameters);
		}
		else
		{
			GUICommonGodVoice.ShowText(LocalizationKeys.report_select_room.Localized(), 3f);
		}
	}

	public void OnEnableWorkshopPress()
	{
		// Flips the toggle and saves it.
		workshopToggle.value = !workshopToggle.value;
		
		m_prefs.globals.workshopNetworkCars = workshopToggle.value;
	}

	//--- Sorter ---

	public void OnClickSortByCaption()
	{
		// Each header handler toggles its column, as described at ToggleSorter, then redraws.
		ToggleSorter(ESortMode.Caption);
		Resort();
	}

	public void OnClickSortBySettings()
	{
		ToggleSorter(ESortMode.Settings);
		Resort();
	}

	public void OnClickSortByLocked()
	{
		ToggleSorter(ESortMode.Locked);
		Resort();
	}

	public void OnClickSortByPlayers()
	{
		ToggleSorter(ESortMode.Players);
		Resort();
	}

	public void OnClickSortByName()
	{
		ToggleSorter(ESortMode.Name);
		Resort();
	}

    private void InitiateSorter()
	{
		var defaultSorter = GetDefaultSorter();
		// Trim removes the trailing space that SaveSorter writes.
		string savedSortersString = GameConsole.String["#network_lobby_sorter"].Trim();
		string[] sorterSplit = savedSortersString.Split(' ');
		// The saved chain is used only when a header column was saved during this run. It holds
		// "mode reversed" int pairs: "2 1 0 0 3 0 4 1 1 0" gives Name reversed first, then Locked,
		// Settings, Players reversed and Caption.
		if (string.IsNullOrEmpty(savedSortersString) || !m_savedIndexHeaderSelection.HasValue)
		{
			m_sortPriorities = defaultSorter;
		}
		else
		{
			try
			{
				for (int i = 0; i < sorterSplit.Length / 2; i++)
				{
					ESortMode mode = (ESortMode) int.Parse(sorterSplit[2 * i]);
					bool isReversed = int.Parse(sorterSplit[2 * i + 1]) > 0;
					var item = defaultSorter.Find(x => x.mode == mode);
					if (item != null)
					{
						item.reversedProperty.value = isReversed;
						m_sortPriorities.Add(item); 
					}
				}

				// A chain that does not hold as many entries as the default falls back to the
				// default order.
				if (m_sortPriorities.Count != defaultSorter.Count)
				{
					m_sortPriorities = defaultSorter;
				}
			}
			catch
			{
				// ignore
			}
		}
	}

	private void SaveSorter()
	{
		// Writes each mode's int and 1 or 0 for its direction, separated by spaces and in priority
		// order.
		var saveSortersString = "";
		foreach (var sorter in m_sortPriorities)
		{
			saveSortersString += $"{(int)sorter.mode} {(sorter.reversedProperty.value ? "1" : "0")} ";
		}

		GameConsole.String["#network_lobby_sorter"] = saveSortersString;
	}

	private List<SortDescriptor> GetDefaultSorter()
	{
		// Builds one descriptor per ESortMode in declaration order, so Locked comes first by
		// default. Each descriptor is bound to its comparator and its public reversed property; a
		// mode without a case would get a comparator that always returns 0.
		var sortMethods = new List<SortDescriptor>();

		var enumValues = (ESortMode[]) Enum.GetValues(typeof(ESortMode));

		foreach (var mode in enumValues)
		{
			sortMethods.Add(new SortDescriptor {mode = mode});
		}

		foreach (var sortMethod in sortMethods)
		{
			switch (sortMethod.mode)
			{
				case ESortMode.Locked:
					sortMethod.comparator = ComparatorByRoomLocked; sortMethod.reversedProperty = lockedReversed;
					break;
				case ESortMode.Players:
					sortMethod.comparator = ComparatorByPlayerCount; sortMethod.reversedProperty = playersReversed;
					break;
				case ESortMode.Caption:
					sortMethod.comparator = ComparatorByRoomCaption; sortMethod.reversedProperty = captionReversed;
					break;
				case ESortMode.Name:
					sortMethod.comparator = ComparatorByRoomName; sortMethod.reversedProperty = nameReversed;
					break;
				case ESortMode.Settings:
					sortMethod.comparator = ComparatorByRoomSettings; sortMethod.reversedProperty = settingsReversed;
					break;
				default:
					sortMethod.comparator = (RoomData i, RoomData j, bool k) => 0;
					sortMethod.reversedProperty = new Property<bool>(false);
					break;
			}
		}

		return sortMethods;
	}
	
	private void SetVisibilitiArrow(int sort)
	{
		// Writes only when the value changes.
		if (visibleArrow.value != sort)
		visibleArrow.value = sort;
	}

	private void ToggleSorter(ESortMode mode)
	{
		// Remembers the column statically, clears room focus and switches to Header mode before
		// reordering.
		indexHeaderSelection.value = (int)mode;
		m_savedIndexHeaderSelection = indexHeaderSelection.value;

		SetFocusUI(null);
		navigateMode = ENavMode.Header;
	    ResetFilterMode();

		SortDescriptor sorter = m_sortPriorities.Find(x => x.mode == mode);
		if (sorter == null)
		{
			return;
		}

		// Clicking the current primary column flips its direction. Clicking another column moves
		// it to the front with its direction kept, so earlier choices become tie-breakers.
		// Example: the chain Name, Locked, Players becomes Players, Name, Locked when Players is
		// clicked.
		if (m_sortPriorities[0] == sorter && !m_needSkipReserveArrows)
		{
			sorter.reversedProperty.value = !sorter.reversedProperty.value;
		}
		else
		{
			m_sortPriorities.Remove(sorter);
			m_sortPriorities.Insert(0, sorter);
		}
		
		m_needSkipReserveArrows = false;
		activeSorter.value = (int)m_sortPriorities[0].mode;
		SetVisibilitiArrow(indexHeaderSelection.value);
	}

	private int ComparatorByRoomName(RoomData lhs, RoomData rhs, bool reversed)
	{
		// Compares trackName ordinally and negates the result when not reversed, so by default "B"
		// sorts before "A".
		var result = string.Compare(lhs.trackName, rhs.trackName, StringComparison.Ordinal);
		return reversed ? result : -result;
	}

	private int ComparatorByRoomSettings(RoomData lhs, RoomData rhs, bool reversed)
	{
		// More flags come first unless reversed.
		var result = 0;
		if (lhs.flagsCount > rhs.flagsCount)
		{
			result = -1;
		}
		else if (lhs.flagsCount < rhs.flagsCount)
		{
			result = 1;
		}

		return reversed ? -result : result;
	}

	private int ComparatorByRoomCaption(RoomData lhs, RoomData rhs, bool reversed)
	{
		// Ordinal comparison of notFilteredCaption, negated when not reversed, so the default
		// order is descending like the track comparator.
		var result = string.Compare(lhs.notFilteredCaption, rhs.notFilteredCaption, StringComparison.Ordinal);
		return reversed ? result: -result;
	}

	private int ComparatorByRoomLocked(RoomData lhs, RoomData rhs, bool reversed)
	{
		var result = 0;

		// Unlocked rooms come first unless reversed.
		if (lhs.isLocked && !rhs.isLocked)
		{
			result = 1;
		}
		else if (!lhs.isLocked && rhs.isLocked)
		{
			result = -1;
		}

		return reversed ? -result : result;
	}

	private int ComparatorByPlayerCount(RoomData lhs, RoomData rhs, bool reversed)
	{
		var result = 0;
		// Higher PlayerCount comes first unless reversed.
		if (lhs.roomOptions.PlayerCount > rhs.roomOptions.PlayerCount)
		{
			result = -1;
		}
		else if (lhs.roomOptions.PlayerCount < rhs.roomOptions.PlayerCount)
		{
			result = 1;
		}

		return reversed ? -result : result;
	}

	private bool ComparatorByRoomInfo(RoomData lhs, RoomData rhs, out int result)
	{
		// Returns true when at least one side lacks roomOptions and sets result so that rooms
		// without options come first. This keeps the chain's comparators from reading null
		// options. False means both sides have options and the chain decides.
		result = 0;

		bool lhsNull = lhs.roomOptions == null;
		bool rhsNull = rhs.roomOptions == null;

		if (lhsNull && !rhsNull)
		{
			result = -1;

			return true;
		}

		if (!lhsNull && rhsNull)
		{
			result = 1;

			return true;
		}

		if (lhsNull && rhsNull)
		{
			result = 0;

			return true;
		}

		return false;
	}

	// --- Navigate ---
	[GameHotkey(ActionType.NavUp, false, true)]
	public void NavigationUp()
	{
		// In List mode, failing to move up, at the top row or with no rows, switches to Header
		// mode at column 0 and clears focus. In Filters mode, up moves the selection unless the
		// name field is being edited. Header mode ignores up.
		switch (navigateMode)
		{
			case ENavMode.List:
				if (!MoveRoomFocus(-1))
				{
					indexHeaderSelection.value = 0;
					navigateMode = ENavMode.Header;
					SetFocusUI(null);
				}

				break;

			case ENavMode.Filters:
				if (!m_activeRoomNameInput.value)
				{
					selectedNavigate.Move(NavigateDirection.Up);
					ShowTrackSwitcherHotkeysIfNeed();
				}

				break;
		}
	}

	[GameHotkey(ActionType.NavDown, false, true)]
	public void NavigationDown()
	{
		switch (navigateMode)
		{
			case ENavMode.List:
				MoveRoomFocus(1);
				break;
			case ENavMode.Header:
                // From Header mode, down enters the list at its first room, or does nothing when
                // the list is empty.
                if (m_roomList.Count == 0)
                {
                    return;
                }
                indexHeaderSelection.value = -1;
                SetFocusToFirst();
                navigateMode = ENavMode.List;
				break;
			case ENavMode.Filters:
				if (!m_activeRoomNameInput.value)
				{
					var prevNavElement = selectedNavigate;
					selectedNavigate.Move(NavigateDirection.Down);
					// A move onto an inactive or disabled element is undone by reselecting the
					// previous one.
					if (!selectedNavigate.isActiveAndEnabled)
					{
						selectedItem = prevNavElement.gameObject;
					}
					ShowTrackSwitcherHotkeysIfNeed();
				}
				break;
		}
	}

	private bool MoveRoomFocus(int next)
	{
		// With no focus, focuses the first room instead of stepping. Otherwise steps by pool
		// index, which follows sort order after a redraw, and returns false at either end, on an
		// inactive row, or when the focused row is not in the pool.
		if (m_currentFocusedRoom == null)
		{
			return SetFocusToFirst();
		}

		var index = m_roomLinesPool.IndexOf(m_currentFocusedRoom);
		if (index == -1)
		{
			return false;
		}

		index += next;
		if (index >= 0 && index < m_roomLinesPool.Count)
		{
			var room = m_roomLinesPool[index];
			if (room != null && room.gameObject.activeInHierarchy)
			{
				SetFocusUI(room);
				EnsureVisibleCurrentFocus();
				return true;
			}
		}

		return false;
	}

	private bool SetFocusToFirst()
	{
		// After sorting, m_roomList[0] is the top row.
		return m_roomList.Count > 0 && SetFocusUI(FindRoomUI(m_roomList[0]));
	}

	private void ShowTrackSwitcherHotkeysIfNeed()
	{
		// Each hint shows only while its element is selected and the last controller is a
		// joystick; for other devices, left and right change these values directly.
		m_showGamePadHotkeysTracks.value = selectedItem != null && selectedItem.gameObject == m_trackSwitcherGO && InputManager.instance.lastController.type == ControllerType.Joystick;
		m_showGamePadHotkeysVinyls.value = selectedItem != null && selectedItem.gameObject == m_vinylShowOptionsGO && InputManager.instance.lastController.type == ControllerType.Joystick;
		m_showGamePadHotkeysAdh.value = selectedItem != null && selectedItem.gameObject == m_adhLimitFilterGO && InputManager.instance.lastController.type == ControllerType.Joystick;
	}

	[GameHotkey(ActionType.NavLeft, false, true)]
	public void NavigationLeft()
	{
		switch (navigateMode)
		{
			case ENavMode.Header:
				// Clamps at column 0, so from -1 a left press also lands on 0.
				indexHeaderSelection.value--;
				if (indexHeaderSelection.value < 0)
				{
					indexHeaderSelection.value = 0;
				}
				break;
			case ENavMode.Filters:
				if (!m_activeRoomNameInput.value)
				{
					// For the three value elements, a non-joystick left press steps the value back
					// instead of moving the selection.
					if (selectedItem.gameObject == m_trackSwitcherGO && InputManager.instance.lastController.type != ControllerType.Joystick)
					{
						SetNextTrackOption(false);
						break;
					}
					
					if (selectedItem.gameObject == m_vinylShowOptionsGO && InputManager.instance.lastController.type != ControllerType.Joystick)
					{
						OnChangeVinylShowOption(false);
						break;
					}
					
					if (selectedItem.gameObject == m_adhLimitFilterGO && InputManager.instance.lastController.type != ControllerType.Joystick)
					{
						SetNextAdhLimitOption(false);
						break;
					}
					var prevCount = selectedNavigate;
					selectedNavigate.Move(NavigateDirection.Left);
					// If the selection did not move, the panel's left edge was reached, so focus
					// returns to the list. It goes to the room focused before entering Filters
					// when that room is still listed, or to the first room otherwise.
					if (prevCount == selectedNavigate)
					{
						navigateMode = ENavMode.List;
	                    ResetFilterMode();
						if (m_lastSelectedRoom != null && FindRoomData(m_lastSelectedRoom) != null)
						{
							SetFocus(m_lastSelectedRoom);
						}
						else
						{
							SetFocusUI(FindRoomUI(FindFirstRoomData()));
						}
						m_lastSelectedRoom = null;
					}
					ShowTrackSwitcherHotkeysIfNeed();
				}
				break;
		}
	}

	[GameHotkey(ActionType.NavRight, false, true)]
	public void NavigationRight()
	{
		switch (navigateMode)
		{
			case ENavMode.List:
				// Remembers the focused room so NavigationLeft can restore it.
				m_lastSelectedRoom = SaveCurrentFocus();
				SetFocusUI(null);

				if (navElements != null && navElements.Count > 0)
				{
					selectedItem = navElements[0].gameObject;
				}

				navigateMode = ENavMode.Filters;
				break;

			case ENavMode.Header:
				indexHeaderSelection.value++;
				// 4 is the last ESortMode value (Players), so moving past it leaves the header for
				// the first filter element.
				if (indexHeaderSelection.value > 4)
				{
					indexHeaderSelection.value = -1;
					if (navElements != null && navElements.Count > 0)
					{
						selectedItem = navElements[0].gameObject;
					}

					navigateMode = ENavMode.Filters;
				}
				break;

			case ENavMode.Filters:
				if (!m_activeRoomNameInput.value)
				{
					// For the three value elements, a non-joystick right press steps the value
					// forward instead of moving the selection.
					if (selectedItem.gameObject == m_trackSwitcherGO && InputManager.instance.lastController.type != ControllerType.Joystick)
					{
						SetNextTrackOption(true);
						break;
					}
					
					if (selectedItem.gameObject == m_vinylShowOptionsGO && InputManager.instance.lastController.type != ControllerType.Joystick)
					{
						OnChangeVinylShowOption(true);
						break;
					}
					
					if (selectedItem.gameObject == m_adhLimitFilterGO && InputManager.instance.lastController.type != ControllerType.Joystick)
					{
						SetNextAdhLimitOption(true);
						break;
					}

					selectedNavigate.Move(NavigateDirection.Right);
				}
				break;
		}
	}

	public void NavigationSubmit()
	{
		// List joins the focused room and Header toggles the highlighted column. Filters activates
		// the selected element: a toggle flips, a button is invoked, and the name field enters
		// edit mode.
		switch (navigateMode)
		{
			case ENavMode.List:
				OnJoinPress();
				break;

			case ENavMode.Header:
				SubmitSort(indexHeaderSelection.value);
				break;

			case ENavMode.Filters:
				m_navigationSubmitActionCalled = true;
				
				var toggle = selectedNavigate.gameObject.GetComponent<Toggle>();
				if (toggle)
				{
					toggle.isOn = !toggle.isOn;
					break;
				}

				var button = selectedNavigate.gameObject.GetComponent<Button>();
				if (button)
				{
					button.onClick.Invoke();
					break;
				}

				if (selectedNavigate.gameObject.GetComponent<TMP_InputField>())
				{
					ActivateInputIfNeed();
				}
				break;
		}
	}

	private void OnEndEditInputHandler(string s)
	{
		// Leaves edit mode and ages the rooms so the next update applies the final text.
		ReleaseInputIfNeed();
		SetRoomsOld();
	}
	
	private void OnValueChangedHandler(string input)
	{
		// Each keystroke saves the filter and ages the rooms. The friends notice shows only when
		// the field is empty and the friends flag is on.
		bool isInputEmpty = string.IsNullOrEmpty(input);
		m_roomNameActiveFilter.value = !isInputEmpty;
		m_friendsFilterActive.value = isInputEmpty && FriendFilterEnabled();
		m_prefs.globals.lobbyRoomNameInputFilter = input;
		SetRoomsOld();
	}

	private void ReleaseInputIfNeed()
	{
		if (m_activeRoomNameInput.value)
		{
			// Records the end time for the INPUT_FILTER_DELAY check, then unlocks input, leaves
			// edit mode and saves the text.
			m_onEndEditTime = Time.realtimeSinceStartup;
			InputManager.ResetLockInput(this);
			m_activeRoomNameInput.value = false;
			m_tmpInput.DeactivateInputField();
			m_prefs.globals.lobbyRoomNameInputFilter = m_tmpInput.text;
		}
	}

	private void ActivateInputIfNeed()
	{
		if (!m_activeRoomNameInput.value)
		{
			// Presses within INPUT_FILTER_DELAY of ending an edit are ignored. Example: editing
			// ended at 10.0 s and a press at 10.3 s gives 0.3 < 0.5, so the press is skipped.
			if (NeedSkipInputFilterPress())
			{
				return;
			}
			m_activeRoomNameInput.value = true;
			InputManager.LockInput(this);
			m_tmpInput.ActivateInputField();
		}
	}

	private bool NeedSkipInputFilterPress()
	{
		return Time.realtimeSinceStartup - m_onEndEditTime < INPUT_FILTER_DELAY;
	}

	private void ShowConsoleInputDialog()
	{
		
	}

	public void NavigationCancel()
	{
		// Leaves for the garage unless an edit ended within INPUT_FILTER_DELAY.
		if (NeedSkipInputFilterPress())
		{
			return;
		}
		GarageGUIState.ExitToGarage();
	}

	private void ResetFilterMode()
	{
	    // Clears the filter selection and ends any edit of the name field.
	    selectedItem = null;
        ReleaseInputIfNeed();
	}

	//for btn with mouse
	public void OnClick(ElementNavigate element)
	{
		// Mouse path into Filters mode. The first call after a Filters submit is skipped.
		// Otherwise it selects the clicked element, ends any edit, clears the header highlight and
		// remembers then clears room focus. If the element is the name field, it enters edit mode.
		if (m_navigationSubmitActionCalled)
		{
			m_navigationSubmitActionCalled = false;
			return;
		}
		if (selectedItem != element.gameObject)
		{
			selectedItem = element.gameObject;
        }
		ReleaseInputIfNeed();

		if (indexHeaderSelection.value >= 0)
		{
			indexHeaderSelection.value = -1;
		}
		m_lastSelectedRoom = SaveCurrentFocus();
		SetFocusUI(null);
		navigateMode = ENavMode.Filters;

		if (element.gameObject.GetComponent<TMP_InputField>() != null)
		{
			ActivateInputIfNeed();
		}
	}

	public void NavigationJoinByPass()
	{
		OnJoinPassPress();
	}

	public void NavigationChangeServerRegion()
	{
		OnChangeServerRegionPress();
	}

	private void NavigationReportRoom()
	{
		OnReportRoomPress();
	}
	
	public void NavigationCreateRoom()
	{
		// Ignored while the name field is being edited.
		if (m_activeRoomNameInput.value)
		{
			return;
		}
		OnCreateRoomPress();
	}

	public void NavigationEnableCrossMP()
	{
		OnEnableCrossMpPress();
	}
	
	public void NavigationEnableWorkshop()
	{
		OnEnableWorkshopPress();
	}
	
	private void SubmitSort(int index)
	{
		// Indices outside the ESortMode range, such as -1 for no highlighted header, are ignored.
		if (index < 0 || index >= Enum.GetValues(typeof(ESortMode)).Length)
		{
			return;
		}
		ToggleSorter((ESortMode)index);
		Resort();
	}
}
