/*
 * Drives the track selection screen for one race mode. SetRaceMode is the main entry point: it
 * rebuilds the track rows, fills each track's cup norms and best result for the current car and
 * setup profile, updates the event counters and car header, and starts a coroutine that restores
 * the saved track once the UI is built. Navigation hotkeys and list callbacks go through
 * SetTrackInfo, which fills the detail panel and moves the highlight to that track. DoLoadRace
 * persists the choice and then either pushes the layout-config screen (sub-config mode) or starts
 * a local race. Rows are built from m_trackItems, and the visible tracksList is what every lookup
 * searches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Binding;
using Binding.Base;
using DB;
using DB.Meta;
using DG.Tweening;
using DI;
using DigitalRubyShared;
using GameOverlay;
using PrefsModels;
using UnityEngine;
using UnityEngine.UI;
using GameInput;
using StatMath.Managed;
using TrackLayout.Data;

[AudioFXBlocker(true)]
public class UISelectorTrackContext : BaseBindingBehaviourTarget
{
	public readonly Property<bool> visibleDetailPanel = new BoolProperty();

	public readonly Property<bool> isReverse= new BoolProperty();

	public readonly Property<string> trackName = new StringProperty();

	public readonly Property<Sprite> spriteTrack = new SpriteProperty();

	public readonly Property<string> goldLimit = new StringProperty();

	public readonly Property<string> silverLimit = new StringProperty();

	public readonly Property<string> bronzeLimit = new StringProperty();

	public readonly Property<string> bestResult = new StringProperty();

	public readonly Property<int> cupsLevel = new IntProperty();

	public readonly Property<bool> isTimeattack = new BoolProperty(false);

	public readonly Property<bool> isTraining = new BoolProperty(false);

	public readonly Property<bool> nightMode = new BoolProperty(false);

	public readonly Property<bool> isEventMode = new BoolProperty(false);

	public readonly Property<string> tracksCountText = new StringProperty();

	public readonly Property<string> pumpkinsCountText = new StringProperty();

	/// <summary>
	/// Event track progress as a fraction, computed in SetRaceMode as the halloweenLocksTracks
	/// entry count divided by the number of listed tracks.
	/// </summary>
	public readonly Property<float> tracksCount = new FloatProperty(0f);

	public readonly FloatProperty pumpkinsCount = new FloatProperty(0f);

	public readonly StringProperty carTitle = new StringProperty();

	public readonly StringProperty setupIcon = new StringProperty(null);

	public readonly StringProperty swapName = new StringProperty();
	public readonly BoolProperty swapInstalled = new BoolProperty(false);

	[ContextDependency]
	private GarageCar3dViewContext m_car3dView;

	[Dependency]
	private BaseModel m_model;

	[Dependency]
	private GamePrefs m_prefs;

	public GamePrefs prefs => m_prefs;

	public RaceMode? raceMode { get; private set; }

	public TrackSelectorList tracksList;

	/// <summary>
	/// One row per entry, each holding up to four track sub items, as grouped by GetItemList.
	/// </summary>
	private List<TrackSelectorListItem> m_trackItems = new List<TrackSelectorListItem>();

	/// <summary>
	/// Track the player picked or the screen opened with; it is persisted to prefs only when
	/// IsLockedTrack reports it unlocked.
	/// </summary>
	private int? m_selectedTrackId;

	/// <summary>
	/// Snapshot of the last used car taken in SetRaceMode; norms, title and winter tires all use
	/// this id.
	/// </summary>
	private int lastCarId;

	/// <summary>
	/// Set by GetItemList in XDS mode when any visible Default-configuration track has an XDS meta
	/// config; it filters the list and makes DoLoadRace open the config screen instead of starting
	/// a race.
	/// </summary>
	private bool m_subconfigsMode = false;
	/// <summary>
	/// Resolves prefs and model directly from the injector when the component wakes.
	/// </summary>
	private void Awake()
	{
		m_prefs = DependencyInjector.Resolve<GamePrefs>();
		m_model = DependencyInjector.Resolve<BaseModel>();
	}

	/// <summary>
	/// Matches the global night flag to this screen's toggle, falls back to the first unlocked
	/// track when no last track is stored (-1), and only seeds the selection from prefs if nothing
	/// was selected yet.
	/// </summary>
	protected override void OnActivate()
	{
		base.OnActivate();
		BringForwardByDepth();
		if (nightMode.value != BaseRaceState.NightModeActive)
			BaseRaceState.NightModeActive = nightMode.value;

		SetBottomPannel();
		if (m_prefs.globals.lastTrackId == -1)
		{
			m_prefs.globals.lastTrackId = FindDefaultUnlockedTrackId();
		}
		if (!m_selectedTrackId.HasValue)
			m_selectedTrackId = m_prefs.globals.lastTrackId;
		if (!owner.IsActive<UIBackgroundContext>())
			owner.Add<UIBackgroundContext>();

		if (raceMode.HasValue)
			RefreshTopPanel(raceMode.Value);
	}

	protected override void OnDeactivate()
	{
		HideTopPanel();
		HideBottomPanel();
		UnloadResources();
		base.OnDeactivate();
	}

	/// <summary>
	/// Replaces the row data with a fresh query, optionally repopulates the visible list, then
	/// loads each row's resources.
	/// </summary>
	private void ReloadTracks(bool fillVisualList = true)
	{
		m_trackItems.Clear();
		m_trackItems = GetItemList();
		if (fillVisualList)
		{
			tracksList.Clear();
			tracksList.AddRange(m_trackItems);
			tracksList.RecalcList();
		}

		LoadingResources();
	}

	/// <summary>
	/// Placeholder norm text, choosing the time-attack variant only for TimeAttack.
	/// </summary>
	private static string GetCupDimmyNormAsString(RaceMode mode)
	{
		return UIUtils.CupNormToString(mode == RaceMode.TimeAttack);
	}

	/// <summary>
	/// Loads resources and refreshes previews for every row in m_trackItems.
	/// </summary>
	private void LoadingResources()
	{
		if (tracksList == null)
		{
			return;
		}

		foreach (TrackSelectorListItem trackItem in m_trackItems)
		{
			trackItem.LoadResources();
			trackItem.UpdatePreview();
		}
	}

	/// <summary>
	/// Waits for uiBuilded so the saved track is highlighted only after the list has been laid out,
	/// then fills the detail panel from whatever ended up selected.
	/// </summary>
	private IEnumerator UpdateSelection()
	{
		yield return new WaitUntil(() => uiBuilded);
		
		SetSelection(m_prefs.globals.lastTrackId);
		SetTrackInfo(GetSelection());
	}

	/// <summary>
	/// Sorts all tracks with Track.Sort, skips disabled or hidden ones, and packs the rest into
	/// rows of four. For example, 9 visible tracks give rows of 4, 4 and 1.
	/// </summary>
	protected List<TrackSelectorListItem> GetItemList()
	{
		List<TrackSelectorListItem> list = new List<TrackSelectorListItem>();

		List<Track> db = m_model.QueryAll<Track>();
		db.Sort(Track.Sort);

        TrackSubItem[] items = new TrackSubItem[5];
		int n = 0;


		m_subconfigsMode = false;
		// The first pass only decides sub-config mode; it stops at the first qualifying track.
		var fls = raceMode == RaceMode.XDS;
		if (fls)
		{
			foreach (var track in db)
			{
				if (track.enabled && !track.hidden)
				{
					if (track.configuration == "Default")
					if (TrackMetaDB.HaveConfig(track.scene, raceMode.Value))
					{
						m_subconfigsMode = true;
						break;
					}
				}
			}
		}



		foreach (Track track in db)
		{
			if (!track.enabled || track.hidden)
			{
				continue;
			}

			if (raceMode == RaceMode.Dyno && track.configuration == "Reversed") // не показываем реверсные трэки на динамометре
			{
				continue;
			}
			// Halloween always lists only Default-configuration tracks that have a meta config for
			// this mode; XDS does the same only in sub-config mode.
			if (raceMode == RaceMode.HalloweenEvent)
			{
				if (track.configuration != "Default")
				{
					continue;
				}
				if (!TrackMetaDB.HaveConfig(track.scene, raceMode.Value))
				{
					continue;
				}
			} else if(m_subconfigsMode)
			{
				if (track.configuration != "Default")
				{
					continue;
				}
				if (!TrackMetaDB.HaveConfig(track.scene, raceMode.Value))
				{
					continue;
				}
			}


			// A row is flushed when the fourth track is added, so n never exceeds 4 before being
			// reset.
			items[n] = new TrackSubItem(this, track, m_prefs.playerProfile.level);


			++n;
			if (n > 3)
			{
				list.Add(MakeListItem(ref items));
				n = 0;
			}
		}

		// Flushes the final partial row.
		if (n > 0)
		{
			list.Add(MakeListItem(ref items));
		}

		return list;
	}

	/// <summary>
	/// Moves every slot into a new row, links each track back to its row through parentItem (needed
	/// by SetSelectionFromSubItem), and nulls the slot so the same array can collect the next row.
	/// </summary>
	private TrackSelectorListItem MakeListItem(ref TrackSubItem[] subItems)
	{
		var res = new TrackSelectorListItem();

		for (int i = 0; i < subItems.Length; ++i)
		{
			if (subItems[i] != null)
				subItems[i].parentItem = res;
			res.SetSubItem(i, subItems[i]);
			subItems[i] = null;
		}
		return res;
	}

	/// <summary>
	/// Walks tracks in query order, unsorted, and returns the first that is neither locked by
	/// default nor hidden, or -1 if none qualify.
	/// </summary>
	public int FindDefaultUnlockedTrackId()
	{
		var db = m_model.QueryAll<Track>();
		foreach (Track db_item in db)
		{
			if (db_item.defaultLocked)
			{
				continue;
			}
			else if (db_item.hidden)
			{
				continue;
			}
			else
			{
				return db_item.id;
			}
		}

		return -1;
	}

	/// <summary>
	/// The order matters: tracks must be reloaded before SetTrackInfo, because the track lookup
	/// searches the rebuilt list. Halloween mode also counts as training.
	/// </summary>
	public void SetRaceMode(RaceMode mode)
	{
		raceMode = mode;
		isTimeattack.value = mode == RaceMode.TimeAttack;
		isTraining.value = mode == RaceMode.Freeride || mode == RaceMode.XDS || mode == RaceMode.Dyno;
		isEventMode.value = mode == RaceMode.HalloweenEvent;
		if (isEventMode.value)
			isTraining.value = true;


		lastCarId = m_prefs.globals.lastCarId;
		ReloadTracks();
		SetTrackInfo(m_prefs.globals.lastTrackId);

		if (m_trackItems.Count > 0)
        {
			// Counts the non-null tracks across all rows; every row has at least one track, so
			// size is above zero here.
			int size = 0;
			foreach (var t in m_trackItems)
			{
				size += t.subItems.Count(x => x != null);
			}
			// The shown count is capped at the track total. For example, 12 entries and 10 tracks
			// show 10 of 10, while tracksCount becomes 1.2.
			tracksCountText.value = LocalizationKeys.halloweenEventTracksCount.LocalizedFormat(Mathf.Min(m_prefs.eventsData.halloweenLocksTracks.Count, size), size);
			tracksCount.value = (float)m_prefs.eventsData.halloweenLocksTracks.Count / (float)size;
		}

		if (Singleton<GameplayEvents>.instance.eventSettings != null)
		{
			// Pumpkin progress uses the event's maximum as the denominator; the text is capped at
			// that maximum.
			var limit = Singleton<GameplayEvents>.instance.eventSettings.maxCountPumpkins;
			pumpkinsCountText.value = LocalizationKeys.halloweenEventPumpkinsCount.LocalizedFormat(Mathf.Min(m_prefs.eventsData.pumpkinsCount, limit), limit);
			pumpkinsCount.value = (float)m_prefs.eventsData.pumpkinsCount / (float)limit;
		}


		StartCoroutine(UpdateSelection());

		UpdateByLockedState();
		RefreshTopPanel(mode);
		int profileIdForCar = m_prefs.carSettings.GetProfileIdForCar(lastCarId);
		var playerCar = m_model.GetById<PlayerCar>(lastCarId);
		carTitle.value = playerCar.name;
		var prof = m_model.GetById<PlayerCarProfile>(profileIdForCar);
		// Icon key built from the lowercased setup profile name, so a profile named Grip gives
		// "ico_grip".
		setupIcon.value = $"ico_{prof.name.ToLower()}";
		// Swap info is updated only when a 3D car view with a loaded car is present; otherwise the
		// previous values remain.
		if (m_car3dView != null && m_car3dView.currentCar != null)
		{
			RaceCar currentCar = m_car3dView.currentCar;
			swapInstalled.value = !currentCar.swap.isStockEngine;
			swapName.value = currentCar.swap.engineName;
		}

		// For every listed track, norms are looked up for this car, setup profile, track and mode;
		// without norms all three cups show placeholder text.
		foreach (var trackSelectorListItem in tracksList.items)
		{
			foreach (var subItem in trackSelectorListItem.subItems)
			{
				if (subItem == null) continue;
				int trackId = subItem.track.id;

				var norms = m_model.GetNorms(lastCarId, profileIdForCar, trackId, mode);
				string cup1;
				string cup2;
				string cup3;

				if (norms != null)
				{
					cup1 = UIUtils.GetCupNormAsString(norms, UIUtils.ECup.First);
					cup2 = UIUtils.GetCupNormAsString(norms, UIUtils.ECup.Second);
					cup3 = UIUtils.GetCupNormAsString(norms, UIUtils.ECup.Third);
				}
				else
				{
					cup1 = GetCupDimmyNormAsString(mode);
					cup2 = GetCupDimmyNormAsString(mode);
					cup3 = GetCupDimmyNormAsString(mode);
				}

				subItem.SetCupsInfo(cup1, cup2, cup3);
				RaceResult raceResult = UIUtils.GetRaceResult(trackId, mode);
				// Only Drift and TimeAttack show a real best result; other modes show the
				// placeholder, which SetTrackInfo later blanks out if it is empty or contains
				// "---".
				switch (mode)
				{
					case RaceMode.Drift:
						subItem.SetBestResult(UIUtils.MakeViewBestDriftPoints(trackId));
						break;
					case RaceMode.TimeAttack:
						subItem.SetBestResult(UIUtils.MakeViewBestTimeAttackPoints(trackId));
						break;
					default:
						subItem.SetBestResult(GetCupDimmyNormAsString(mode));
						break;
				}
				// A cup index is assigned only when both norms and a recorded result exist.
				if (norms != null && raceResult != null)
				{
					subItem.SetCupIndex(norms.GetCupIndex(raceResult));
				}

				subItem.UpdatePreview();
			}
		}
	}

	/// <summary>
	/// Drift, TimeAttack, Freeride and XDS get a localized title; any other mode shows the title
	/// panel without text.
	/// </summary>
	public void RefreshTopPanel(RaceMode mode)
	{
		switch (mode)
		{
			case RaceMode.Drift:
				ShowTopPanel(ETopPanelState.Title, LocalizationKeys.singlemode_dirft.Localized());
				break;
			case RaceMode.TimeAttack:
				ShowTopPanel(ETopPanelState.Title, LocalizationKeys.singlemode_timeattack.Localized());
				break;
			case RaceMode.Freeride:
				ShowTopPanel(ETopPanelState.Title, LocalizationKeys.singlemode_training.Localized());
				break;
			case RaceMode.XDS:
				ShowTopPanel(ETopPanelState.Title, LocalizationKeys.singlemode_xds.Localized());
				break;
			default:
				ShowTopPanel(ETopPanelState.Title);
				break;
		}
	}

	/// <summary>
	/// Linear search over all rows and slots; returns null if the track is not listed.
	/// </summary>
	private TrackSubItem FindTrackSubItem(int trackId)
	{
		foreach (TrackSelectorListItem trackSelectorListItem in tracksList.items)
		{
			foreach (TrackSubItem trackSelectorSubItem in trackSelectorListItem.subItems)
			{
				if (trackSelectorSubItem != null && trackSelectorSubItem.track.id == trackId)
				{
					return trackSelectorSubItem;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// If the track is not listed, the first row and its first slot are highlighted instead.
	/// </summary>
	private void SetSelection(int trackId)
	{
		ClearSelection();
		TrackSubItem trackSubItem = FindTrackSubItem(trackId);
		if (trackSubItem != null)
		{
			SetSelectionFromSubItem(trackSubItem);
		}
		else
		{
			tracksList.selectedIndex = 0;
			if (tracksList.items.Count > 0)
				tracksList.items[0].selectionIndex = 0;
		}
	}

	/// <summary>
	/// Null when no row is selected or the selected row has no selected sub item.
	/// </summary>
	public TrackSubItem GetSelection()
	{
		if (tracksList.selectedIndex > -1)
		{
			return tracksList.GetSelectedItem()?.GetSelectedSubItem();
		}
		

		return null;
	}

	private void SetTrackInfo(int trackId)
	{
		SetTrackInfo(FindTrackSubItem(trackId));
	}

	/// <summary>
	/// A null track hides the detail panel and leaves the selection unchanged. Otherwise it fills
	/// the panel and moves the highlight to this track.
	/// </summary>
	public void SetTrackInfo(TrackSubItem trackInfo)
	{
		visibleDetailPanel.value = trackInfo != null;
		if (visibleDetailPanel.value)
		{
			isReverse.value = trackInfo.isReverse;
			trackInfo?.UpdatePreview();
			trackName.value = trackInfo.name;
			goldLimit.value = trackInfo.goldLimit;
			string path = "ui/tracks/minimaps/" + trackInfo.track.largeIcon;
			spriteTrack.value = ResourcesWrapper.Load<Sprite>(path, "temp");
			silverLimit.value = trackInfo.silverLimit;
			bronzeLimit.value = trackInfo.bronzeLimit;
			// Empty or "---" results are shown as an empty string.
			bestResult.value = (string.IsNullOrEmpty(trackInfo.bestResult) || trackInfo.bestResult.Contains("---")) ? string.Empty : trackInfo.bestResult;
			cupsLevel.value = trackInfo.cupIndex;
			// A cup index below 1, for example 0 when no result exists, is displayed as level 4.
			if (cupsLevel.value < 1)
			{
				cupsLevel.value = 4;
			}
			ClearSelection();
			SetSelectionFromSubItem(trackInfo);
		}
	}

	/// <summary>
	/// Clears both the row index and every row's column index so only one track can appear
	/// highlighted.
	/// </summary>
	public void ClearSelection()
	{
		tracksList.selectedIndex = -1;
		foreach (var trackItem in tracksList.items)
		{
			trackItem.selectionIndex = -1;
		}
	}
	/// <summary>
	/// Relies on parentItem set in MakeListItem: the row's position becomes selectedIndex and the
	/// track's slot becomes that row's selectionIndex.
	/// </summary>
	public void SetSelectionFromSubItem(TrackSubItem subItem)
	{
		tracksList.selectedIndex = tracksList.items.IndexOf(subItem.parentItem);

		for (int i = 0; i < subItem.parentItem.subItems.Length; ++i)
		{
			if (subItem.parentItem.subItems[i] == subItem)
			{
				subItem.parentItem.selectionIndex = i;
				break;
			}
		}
	}

	/// <summary>
	/// Releases the resources loaded by LoadingResources; called on deactivate.
	/// </summary>
	private void UnloadResources()
	{
		foreach (TrackSelectorListItem trackItem in m_trackItems)
		{
			trackItem.UnloadResources();
		}
	}

	/// <summary>
	/// Only an unlocked selection is saved, both as the last race mode for that track and as the
	/// last track id.
	/// </summary>
	private void UpdateByLockedState()
	{
		if (m_selectedTrackId.HasValue && !IsLockedTrack(m_selectedTrackId))
		{
			m_prefs.stats.SetLastRaceModeForTrack(m_selectedTrackId.Value, raceMode.Value);
			m_prefs.globals.lastTrackId = (m_selectedTrackId.HasValue ? m_selectedTrackId.Value : (-1));
		}
	}

	/// <summary>
	/// Missing id, dependencies or track count as locked. A DLC unlock for the track or the
	/// FreeContent DLC unlocks it. Otherwise it is locked when its required level is above the
	/// player's, for example 5 against level 3, or when the lock state says so.
	/// </summary>
	private bool IsLockedTrack(int? id)
	{
		if (!id.HasValue)
		{
			return true;
		}

		if (m_model == null || m_prefs == null)
		{
			return true;
		}

		Track byId = m_model.GetById<Track>(id.Value);
		if (byId == null)
		{
			return true;
		}

		if (m_prefs.locks.IsTrackUnlockedByDLC(id.Value))
		{
			return false;
		}

		if (Overlay.instance.IsDLCInstalled(DLCCode.FreeContent))
		{
			return false;
		}

		return byId.requiredLevel > m_prefs.playerProfile.level || m_prefs.locks.GetTrackLockState(id.Value);
	}

	public void SetSelectedItemId(int? id)
	{
		m_selectedTrackId = id;
		UpdateByLockedState();
	}

	/// <summary>
	/// Persists the choice first, then acts on the current list selection, not on the id argument.
	/// </summary>
	public void DoLoadRace(int? id)
	{
		SetSelectedItemId(id);

		if (m_subconfigsMode)
		{
			var track = GetSelection();
			// In sub-config mode the player picks a layout on the next screen, which receives the
			// localized track name, scene and mode.
			if (track != null)
				owner.HideStackAndPush<UISelectorTrackMetaConfigContext>().Setup( LocalizationService.Localize(track.track.name), track.track.scene, raceMode.Value);
		}
		else 
		{
			var track = GetSelection();
			if (track != null) {
				// A matching meta config is stored as the last one, and tires are switched to
				// winter type when the track has ice. The race then loads from the config data;
				// without a config, or without a selection, it falls back to the parameterless
				// local race load.
				var config = TrackMetaDB.GetConfig(track.track.scene, track.track.configuration, raceMode.Value);
				if (config != null)
				{
					m_prefs.globals.lastMetaConfig = config;
					bool winterMode = TrackMetaDB.IsWinterTrackWithIce(id.Value);
					if(winterMode){ GUICommonGodVoice.ShowText(LocalizationKeys.tires_changed_to_winter_type.Localized()); }
					m_prefs.carSettings.SetWinterTiresForcar(lastCarId, winterMode);
					States.State<LoadRaceState>().LoadLocalRace(config.data, LoadRaceState.StartArgs.LoadingType.Normal, true);
					SoundController.PlayFX(FXSample.RaceStartSound);
				} else {
					States.State<LoadRaceState>().LoadLocalRace();
					SoundController.PlayFX(FXSample.RaceStartSound);
				}
			} else {
				States.State<LoadRaceState>().LoadLocalRace();
				SoundController.PlayFX(FXSample.RaceStartSound);
			}
		}
	}

	/// <summary>
	/// Hides the shared background together with this screen.
	/// </summary>
	public void OnClickClose()
	{
		owner.Hide<UIBackgroundContext>();
        Hide();
	}

	/// <summary>
	/// Each navigation hotkey moves within tracksList and shows the returned track; a null result
	/// hides the detail panel.
	/// </summary>
	[GameHotkey(ActionType.NavUp, false, true)]
	public void NavigationUp()
	{
		SetTrackInfo(tracksList.NavigationUp());
	}

	[GameHotkey(ActionType.NavDown, false, true)]
	public void NavigationDown()
	{
		SetTrackInfo(tracksList.NavigationDown());
	}

	[GameHotkey(ActionType.NavLeft, false, true)]
	public void NavigateLeft()
	{
		SetTrackInfo(tracksList.NavigationLeft());
	}

	[GameHotkey(ActionType.NavRight, false, true)]
	public void NavigateRight()
	{
		SetTrackInfo(tracksList.NavigationRight());
	}

	/// <summary>
	/// Activates the selected track as if it were double-clicked; does nothing when there is no
	/// selection.
	/// </summary>
	public void OnSelect()
	{
		if (tracksList.selectedIndex > -1)
		{
			var track = tracksList.GetSelectedItem()?.GetSelectedSubItem();
			if (track == null)
				return;

			track.OnDoubleClick();
		}
	}
	
	/// <summary>
	/// Turning night on needs the night mode DLC, and without it a dialog is shown instead. Turning
	/// it off is always allowed. The bottom panel is rebuilt so the hint switches between day and
	/// night.
	/// </summary>
	public void OnChangeNightMode()
	{
		if (!GameManager.NightModeInstalled && nightMode.value == false)
		{
			Overlay.ShowNoNightModeDLCDialog(owner);
			return;
		}
		
		nightMode.value = !nightMode.value;
		BaseRaceState.NightModeActive = nightMode.value;
		SetBottomPannel();
	}

	/// <summary>
	/// Builds three hints: back closes the screen, select activates the highlighted track, and L2
	/// toggles night mode with a label matching the current state.
	/// </summary>
	void SetBottomPannel()
	{
		ShowBottomPanel(new ActionHintData[]
		{
			new ActionHintData()
			{
				hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = ActionType.NavCancelBtnB,
				action = OnClickClose
			},
			new ActionHintData()
			{
				hint = LocalizationKeys.nav_hint_select.Localized(), type = ActionType.NavSelectBtnA, action = OnSelect
			},
			new ActionHintData()
			{
				hint = nightMode.value ? LocalizationKeys.nav_hint_day.Localized() : LocalizationKeys.nav_hint_night.Localized(),
				type = ActionType.NavAdditionalPrevBtnL2, action = OnChangeNightMode
			}
		});
	}

}
