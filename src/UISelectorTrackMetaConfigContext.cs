/*
 * Shows the layout configurations available for one track scene and race mode, with a preview, the
 * reward tiers and two saved best-score lists for the highlighted configuration. Setup stores the
 * scene and mode and rebuilds the list, and SetTrackInfo then redraws the preview, rewards and
 * best lists for the selection. m_prefs is assigned only in OnActivate, and the reward and best
 * lists read it, so activation has to happen before Setup. Selecting an item goes through its
 * OnDoubleClick.
 */
using System;
using System.Collections.Generic;
using Binding;
using Binding.Base;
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
using TrackLayout.Behaviours;
using TrackLayout.Data;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

[AudioFXBlocker(true)]
public class UISelectorTrackMetaConfigContext : BaseBindingBehaviourTarget
{
	public readonly Property<string> trackName = new StringProperty();

    public readonly Property<string> configName = new StringProperty();
    

	public RaceMode raceMode { get; private set; } = RaceMode.Freeride;

    /// <summary>
    /// Scene whose configurations are listed; it is also part of the key for saved best scores.
    /// </summary>
    public string sceneName = "";

	public TrackMetaConfigSelectorList tracksList;
    public GameObject previewNode;
    public GameObject rewardList;
    public Transform rewardPrefab;

	public GameObject bestFirstList;
	public GameObject bestSecondList;
	public Transform bestPrefab;

    private GamePrefs m_prefs;

	private List<TrackConfigMetaItem> m_trackList = new List<TrackConfigMetaItem>();

    /// <summary>
    /// The fields are set before ReloadTracks because GetItemList queries by sceneName and
    /// raceMode.
    /// </summary>
    public void Setup(string trackName, string sceneName, RaceMode raceMode)
    {
	    this.trackName.value = trackName;
	    this.sceneName = sceneName;
	    this.raceMode = raceMode;
	    ReloadTracks();
    }

	protected override void OnActivate()
	{
		m_prefs = DependencyInjector.Resolve<GamePrefs>();
		base.OnActivate();
		BringForwardByDepth();
		ShowTopPanel(ETopPanelState.Title, LocalizationKeys.singlemode_xds.Localized());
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
			}
		});

		if (!owner.IsActive<UIBackgroundContext>())
			owner.Add<UIBackgroundContext>();

	}

	protected override void OnDeactivate()
	{
		HideTopPanel();
		HideBottomPanel();
		base.OnDeactivate();
	}

	/// <summary>
	/// After rebuilding, details are shown for the selection, which defaults to the first
	/// configuration.
	/// </summary>
	private void ReloadTracks(bool fillVisualList = true)
	{
		m_trackList.Clear();
		m_trackList = GetItemList();
		if (fillVisualList)
		{
			tracksList.Clear();
			tracksList.AddRange(m_trackList);
			tracksList.RecalcList();
		}

		SetTrackInfo(GetSelection());
	}


	/// <summary>
	/// One item per configuration returned for this scene and mode, kept in the order the meta DB
	/// gives.
	/// </summary>
	protected List<TrackConfigMetaItem> GetItemList()
	{
        List<TrackConfigMetaItem> list = new List<TrackConfigMetaItem>();

        var metaList = TrackMetaDB.GetConfigList(sceneName, raceMode);

        foreach (var track in metaList)
        {
            list.Add(new TrackConfigMetaItem(this, track));
        }

		
        return list;
	}

	
	private void SetSelection(int trackId)
	{
        for (int i = 0; i < tracksList.GetCount(); ++i)
        {
	        var item = tracksList.items[i];
        }
	}

	/// <summary>
	/// Falls back to the first item when nothing is selected, and returns null only for an empty
	/// list.
	/// </summary>
	public TrackConfigMetaItem GetSelection()
	{
		if (tracksList.selectedIndex > -1)
		{
			return tracksList.GetSelectedItem();
		}

        if (tracksList.GetCount() > 0)
        {
	        return tracksList.GetItem(0);
        }

		return null;
	}

    /// <summary>
    /// Rewards and best lists are cleared even for null. The list index is then taken from the item
    /// itself, and for a non-null item its layout data is pushed to the shared layout controller
    /// and bound under previewNode for the preview.
    /// </summary>
    public void SetTrackInfo(TrackConfigMetaItem trackInfo)
    {
	    UpdateRewardList(trackInfo);
	    UpdateBestLists(trackInfo);


		tracksList.selectedIndex = tracksList.IndexOf(trackInfo);

	    string name = "";
        if (trackInfo != null)
        {
            name = trackInfo.meta.GetLocalizedName();
		    Singleton<TrackLayoutController>.instance.SetDataRAW(trackInfo.meta.data, true);
		    Singleton<TrackLayoutController>.instance.BindPreview(previewNode.transform);
        }

        configName.value = name;
	}

    /// <summary>
    /// Old reward rows are destroyed first. The prefab is kept inactive as a template, and each
    /// clone is activated and filled with one reward tier for the current mode.
    /// </summary>
    private void UpdateRewardList(TrackConfigMetaItem trackInfo)
    {
	    if (rewardList)
	    {
		    UIUtils.DestroyChildren(rewardList.transform);
	    }
	    if (trackInfo == null || rewardPrefab == null)
	    {
		    return;
	    }

	    rewardPrefab.gameObject.SetActive(false);
	    foreach(var item in trackInfo.meta.GetRewardListFor(raceMode))
	    {
		    var rewardItem = Instantiate(rewardPrefab, rewardList.transform, false).gameObject.GetOrAddComponent<RewardItemNode>();
		    rewardItem.gameObject.SetActive(true);
		    rewardItem.FillFrom(item, m_prefs);
	    }
	    
    }
	private void UpdateBestLists(TrackConfigMetaItem trackInfo)
	{
		if (bestFirstList is object)
			UIUtils.DestroyChildren(bestFirstList.transform);
		if (bestSecondList is object)
			UIUtils.DestroyChildren(bestSecondList.transform);
		
		if (trackInfo == null || bestPrefab == null)
		{
			return;
		}

		// Best scores are stored under a name encoded from the configuration, mode and scene; with
		// no entry, both lists stay empty.
		var encodedName = trackInfo.meta.EncodeName(this.raceMode, this.sceneName);
		bestPrefab.gameObject.SetActive(false);

		if (!m_prefs.stats.xdsRaceTop.TryGetValue(encodedName, out var stats))
			return;
		
		// Positions restart at 1 for each list, so the first entry of either list shows as 1.
		int n = 0;
		foreach(var bestNode in stats.firstRaceTop)
		{
			var bestItem = Instantiate(bestPrefab, bestFirstList.transform, false).gameObject.GetOrAddComponent<BestItemNode>();
			bestItem.gameObject.SetActive(true);
			bestItem.FillFrom(++n, bestNode);
		}
		n = 0;
		foreach (var bestNode in stats.secondRaceTop)
		{
			var bestItem = Instantiate(bestPrefab, bestSecondList.transform, false).gameObject.GetOrAddComponent<BestItemNode>();
			bestItem.gameObject.SetActive(true);
			bestItem.FillFrom(++n, bestNode);
		}
	}

    private bool IsLockedTrack(int? id)
	{
		return false;
    }

    /// <summary>
    /// Stores the chosen configuration as the last one before loading the race from its data.
    /// </summary>
    public void LoadTrack(TrackConfigMetaItem trackInfo)
    {
	    m_prefs.globals.lastMetaConfig = trackInfo.meta;
	    States.State<LoadRaceState>().LoadLocalRace(trackInfo.meta.data);
	    SoundController.PlayFX(FXSample.RaceStartSound);
    }

    public void OnClickClose()
	{
        Hide();
    }

	public void OnSelect()
	{
		if (tracksList.selectedIndex > -1)
		{
			var track = tracksList.GetSelectedItem();
			if (track == null)
				return;

			track.OnDoubleClick();
		}
	}

	/// <summary>
	/// Moves one item left or right without wrapping, and redraws the details only when the index
	/// actually changed.
	/// </summary>
	[GameHotkey(ActionType.NavLeft, false, false)]
	public void NavigateLeft()
	{
        if (tracksList.selectedIndex > 0)
        {
	        tracksList.selectedIndex -= 1;
	        SetTrackInfo(tracksList.GetSelectedItem());
		}
	}

	[GameHotkey(ActionType.NavRight, false, false)]
	public void NavigateRight()
	{
		if (tracksList.selectedIndex < tracksList.GetCount() - 1)
		{
			tracksList.selectedIndex += 1;
			SetTrackInfo(tracksList.GetSelectedItem());
		}
	}

	public class RewardItemNode : BaseBindingBehaviourTarget
    {
	    public StringProperty points = new StringProperty();
	    public StringProperty exp = new StringProperty();
	    public StringProperty coins = new StringProperty();

	    /// <summary>
	    /// Coin and experience rewards are scaled by the player's factors and rounded, so 150 coins
	    /// with a factor of 1.2 show as 180.
	    /// </summary>
	    public void FillFrom(RewardNode reward, GamePrefs prefs)
	    {
		    points.value = DriftControllerXDS.ConvertScoresToResultString(reward.value);
		    coins.value = UIUtils.DigitsWithSeparate(Mathf.RoundToInt(reward.coinsReward * prefs.coinsFactor));
		    exp.value = UIUtils.DigitsWithSeparate(Mathf.RoundToInt(reward.expReward * prefs.expFactor));
	    }
    }

    public class BestItemNode : BaseBindingBehaviourTarget
    {
	    public StringProperty points = new StringProperty();
	    public StringProperty pos = new StringProperty();

	    /// <summary>
	    /// Shows the one-based position and the score formatted as an XDS result string.
	    /// </summary>
	    public void FillFrom(int posParam, float pointsParam)
	    {
		    pos.value = posParam.ToString();
		    points.value = DriftControllerXDS.ConvertScoresToResultString(pointsParam);
	    }
    }

}
