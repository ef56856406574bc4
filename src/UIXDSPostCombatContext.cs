/*
 * Results screen shown after an XDS drift battle race. OnActivate reads the XDSRaceModeState from
 * States.mainCurrent and decides whether replay and continue are allowed. It also loops the ghost
 * replay, builds the per-sector result list, fills the race and total score strings and posts an
 * activity-feed story. RefreshButtons rebuilds the bottom hints from that state. Each exit handler
 * cancels the replay-restart coroutine and then goes to the garage, restarts, continues or opens
 * the replay viewer. SetReward is called separately to fill the rewards panel, apply experience
 * and coins, and report the total-points quest event after the second race.
 */
using System.Collections;
using System.Collections.Generic;
using Binding;
using Binding.Base;
using PelvaLix;
using PelvaLix.Gameplay;
using PelvaLix.Gameplay.ClippingZone;
using PelvaLix.UI;
using DI;
using GameInput;
using MyNet.PelvaLixUnity.Gameplay.DriftGame;
using Quests;
using UnityEngine;

[AudioFXBlocker(false)]
public class UIXDSPostCombatContext : BaseBindingBehaviourTarget
{
	/// <summary>
	/// One row of the result list, either a sector with its clip zones or the total row flagged by
	/// totalMode.
	/// </summary>
	public class ResultItemNode : BaseBindingBehaviourTarget
	{
		public StringProperty sectorName = new StringProperty();

		public StringProperty points = new StringProperty();

		public StringProperty discard = new StringProperty();

		public BoolProperty discardVisible = new BoolProperty();

		public BoolProperty totalMode = new BoolProperty();

		public TransformProperty clipZonesNode = new TransformProperty();

		public void FillFrom(string name, DriftControllerXDS.SectorInfo info, Transform clipZonePrefab)
		{
			totalMode.value = false;
			sectorName.value = name;
			points.value = (info.info.isblank ? " - BLANK - " : DriftControllerXDS.ConvertScoresToResultString(info.GetFinalScores()));
			// Empty when the reason is Unknown. Otherwise the text is the xds_rsn_ key localized
			// with the lowercased enum name.
			discard.value = ((info.discardReason == SyncMultiplayer.DisqualifyReason.Unknown) ? "" : LocalizationKeys.xds_rsn_.AddLocalized(info.discardReason.ToString().ToLower()));
			discardVisible.value = info.discardReason != SyncMultiplayer.DisqualifyReason.Unknown;
			// Clip zone rows are created only when a target transform is bound.
			if (!clipZonesNode.value)
			{
				return;
			}
			// The template is kept inactive so that only the activated clones are visible.
			clipZonePrefab.gameObject.SetActive(value: false);
			for (int i = 0; i < info.clippings.Count; i++)
			{
				BaseClipping clipping = info.clippings[i];
				ClipZoneItemNode orAddComponent = Object.Instantiate(clipZonePrefab, clipZonesNode.value, worldPositionStays: false).GetOrAddComponent<ClipZoneItemNode>();
				orAddComponent.gameObject.SetActive(value: true);
				orAddComponent.FillFrom(clipping);
			}
		}

		public void FillFrom(string name, float totalScore, SyncMultiplayer.DisqualifyReason disqualifyReason)
		{
			totalMode.value = true;
			sectorName.value = name;
			points.value = DriftControllerXDS.ConvertScoresToResultString(totalScore);
			discard.value = ((disqualifyReason == SyncMultiplayer.DisqualifyReason.Unknown) ? "" : LocalizationKeys.xds_rsn_.AddLocalized(disqualifyReason.ToString().ToLower()));
			discardVisible.value = disqualifyReason != SyncMultiplayer.DisqualifyReason.Unknown;
		}
	}

	public class ClipZoneItemNode : BaseBindingBehaviourTarget
	{
		public BoolProperty failed = new BoolProperty();

		public void FillFrom(BaseClipping clipping)
		{
			// Any state other than Activated counts as failed.
			failed.value = clipping.state != BaseClipping.State.Activated;
		}
	}

	public BoolProperty isTotalResult = new BoolProperty();

	public BoolProperty isContinueAllowed = new BoolProperty();

	public StringProperty raceType = new StringProperty();

	public StringProperty playerRole = new StringProperty();

	public StringProperty firstTotalResult = new StringProperty();

	public StringProperty secondTotalResult = new StringProperty();

	public StringProperty totalResult = new StringProperty();

	[Dependency]
	private TransactionManager m_transactionManager;

	[SerializeField]
	private ElementNavigate m_firstSelected;

	[SerializeField]
	private UIPostCombatRewardContext m_rewards;

	public GameObject resultListNode;

	public Transform resultItemPrefab;

	public Transform clipZoneItemPrefab;

	private GamePrefs m_prefs;

	private GhostPlayer m_ghostPlayer;

	private bool m_replayAllowed;

	private bool m_continueAllowed;

	private int m_firstRaceExp;

	private int m_secondRaceExp;

	/// <summary>
	/// Remembers that the total view was opened so a reactivation restores it. Every exit action
	/// clears it.
	/// </summary>
	private bool m_prevStateTotal;

	/// <summary>
	/// Replay-restart coroutine run through TimeController. It is removed before another one starts
	/// and on leaving.
	/// </summary>
	private IEnumerator m_restartReplay;

	protected override void OnActivate()
	{
		base.OnActivate();
		if ((bool)m_firstSelected)
		{
			m_firstSelected.Select();
		}
		ShowTopPanel(ETopPanelState.Title, LocalizationKeys.mp_battle_end_result.Localized());
		m_prefs = DependencyInjector.Resolve<GamePrefs>();
		XDSRaceModeState xDSRaceModeState = States.mainCurrent as XDSRaceModeState;
		// Replay is allowed only after the second race. Continue is allowed after the second race,
		// or after a first race that was not disqualified.
		m_replayAllowed = !xDSRaceModeState.firstRace;
		m_continueAllowed = !xDSRaceModeState.firstRace || xDSRaceModeState.disqualifyReason == SyncMultiplayer.DisqualifyReason.Unknown;
		isTotalResult.value = m_prevStateTotal;
		RefreshButtons(xDSRaceModeState);
		m_ghostPlayer = xDSRaceModeState.ghostController.player;
		if (m_ghostPlayer != null)
		{
			// Removing before adding keeps repeated activations from stacking handlers.
			m_ghostPlayer.onPlayEndEvent -= OnPlayEndEvent;
			m_ghostPlayer.onPlayEndEvent += OnPlayEndEvent;
			m_ghostPlayer.Play();
		}
		if ((bool)CameraSwitch.instance)
		{
			CameraSwitch.instance.ActivateFollowCamera();
		}
		FillResultList();
		firstTotalResult.value = DriftControllerXDS.ConvertScoresToResultString(xDSRaceModeState.firstResult);
		secondTotalResult.value = DriftControllerXDS.ConvertScoresToResultString(UIXDSInfoContext.instance.scores);
		// The total is the first race result plus the scores currently held by UIXDSInfoContext.
		totalResult.value = DriftControllerXDS.ConvertScoresToResultString(xDSRaceModeState.firstResult + UIXDSInfoContext.instance.scores);
		m_topPanelContext.BringForwardByDepth();
		m_bottomPanelContext.BringForwardByDepth();
		playerRole.value = (xDSRaceModeState.firstRace ? LocalizationKeys.xds_ui_leader.Localized() : LocalizationKeys.xds_ui_chaser.Localized());
		raceType.value = (xDSRaceModeState.firstRace ? LocalizationKeys.xds_ui_race1.Localized() : LocalizationKeys.xds_ui_race2.Localized());
		PostActivityFeed(xDSRaceModeState);
	}

	private void RefreshButtons(XDSRaceModeState state)
	{
		List<ActionHintData> list = new List<ActionHintData>();
		// In the second race's detail view, when not disqualified, B opens the total view. In
		// every other case B exits to the garage.
		if (!state.firstRace && !isTotalResult.value && state.disqualifyReason == SyncMultiplayer.DisqualifyReason.Unknown)
		{
			list.Add(new ActionHintData
			{
				hint = LocalizationKeys.mp_battle_end_result.Localized(),
				type = ActionType.NavCancelBtnB,
				action = delegate
				{
					m_prevStateTotal = true;
					isTotalResult.value = true;
					// Rebuilds the hints after switching, so B becomes exit and the replay and
					// continue hints disappear.
					RefreshButtons(state);
				}
			});
		}
		else
		{
			list.Add(new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_exit.Localized(),
				type = ActionType.NavCancelBtnB,
				action = GotoGarage
			});
		}
		list.Add(new ActionHintData
		{
			hint = LocalizationKeys.nav_hint_restart.Localized(),
			type = ActionType.NavAdditional0BtnX,
			action = OnRetryClick
		});
		// Replay and continue hints appear only in the detail view, never in the total view.
		if (!isTotalResult.value && m_replayAllowed)
		{
			list.Add(new ActionHintData
			{
				hint = LocalizationKeys.nav_hint_replay.Localized(),
				type = ActionType.NavAdditional1BtnY,
				action = OnReplayClick
			});
		}
		if (!isTotalResult.value && m_continueAllowed)
		{
			// Both branches call OnContinueClick. Only the hint text differs between continuing
			// after race one and retrying race two.
			if (state.firstRace)
			{
				list.Add(new ActionHintData
				{
					hint = LocalizationKeys.nav_hint_continue.Localized(),
					type = ActionType.NavSelectBtnA,
					action = OnContinueClick
				});
			}
			else
			{
				list.Add(new ActionHintData
				{
					hint = LocalizationKeys.xds_retry_second_race.Localized(),
					type = ActionType.NavSelectBtnA,
					action = OnContinueClick
				});
			}
		}
		ShowBottomPanel(list.ToArray());
	}

	public void SetReward(XDSRaceModeState xdsState, RaceMode raceMode, BaseRaceModeState.DetailedRaceAward reward)
	{
		m_rewards.Init(LocalizationKeys.xds_ui_race_reward.Localized());
		GameExpController gameExpController = DependencyInjector.Resolve<GameExpController>();
		// Must run before GetExpForPostCombat reads raceExp, and Apply runs only after the XP
		// reward has been shown.
		gameExpController.HandleXDSFinishRace((int)reward.expFinishAward);
		int expForPostCombat = GetExpForPostCombat(gameExpController);
		m_rewards.AddXpReward(expForPostCombat, (int)m_prefs.expFactor);
		gameExpController.Apply();
		// Example: finishAward 100 with coinsFactor 2 gives 200 coins. Nothing is granted when the
		// base award is zero or negative.
		int num = (int)reward.finishAward * (int)m_prefs.coinsFactor;
		if ((int)reward.finishAward > 0)
		{
			m_rewards.AddCoinsReward(num, (int)m_prefs.coinsFactor);
			m_transactionManager.OnRaceEndAward(num);
		}
		// The quest event is reported only for the second race in XDS mode.
		if (raceMode != RaceMode.XDS || xdsState.firstRace)
		{
			return;
		}
		float num2 = xdsState.firstResult + UIXDSInfoContext.instance.scores;
		// The combined score is cast to int, so 1234.7 is reported as 1234.
		List<(QuestsAsset.QuestMeta, List<QuestsAsset.QuestReward>)> list = QuestController.EventCompleted("sp_xds_total_points", (int)num2);
		if (list == null)
		{
			return;
		}
		foreach (var (questMeta, list2) in list)
		{
			foreach (QuestsAsset.QuestReward item in list2)
			{
				m_rewards.AddReward(item.icon, item.id, item.count);
			}
		}
	}

	private int GetExpForPostCombat(GameExpController expController)
	{
		XDSRaceModeState xDSRaceModeState = States.mainCurrent as XDSRaceModeState;
		int num = (int)m_prefs.expFactor;
		// The first race stores its exp and clears the second. The second race adds its own, so
		// with 50 and 30 at factor 2 the result is 160. The combined figure depends on this
		// instance having recorded the first race.
		if (xDSRaceModeState.firstRace)
		{
			m_firstRaceExp = expController.raceExp;
			m_secondRaceExp = 0;
		}
		else
		{
			m_secondRaceExp = expController.raceExp;
		}
		return (m_firstRaceExp + m_secondRaceExp) * num;
	}

	public void SetGhostPlayer(GhostPlayer ghostPlayer)
	{
		// Detaches the old player before swapping so its end event no longer reaches this screen.
		if (m_ghostPlayer != null)
		{
			m_ghostPlayer.onPlayEndEvent -= OnPlayEndEvent;
		}
		m_ghostPlayer = ghostPlayer;
		if (m_ghostPlayer != null)
		{
			m_ghostPlayer.onPlayEndEvent += OnPlayEndEvent;
		}
	}

	private void PostActivityFeed(XDSRaceModeState state)
	{
		// Disqualified races post no story. The score is the first race alone, or the combined
		// total after the second race.
		if (state.disqualifyReason == SyncMultiplayer.DisqualifyReason.Unknown)
		{
			int storyType = (state.firstRace ? 6 : 7);
			float num = (state.firstRace ? state.firstResult : (state.firstResult + UIXDSInfoContext.instance.scores));
			ActivityFeedService.ProcessStory((ActivityFeedService.StoryType)storyType, num);
		}
	}

	private void OnPlayEndEvent()
	{
		if (m_ghostPlayer != null)
		{
			// Holds the final frame, then schedules a restart, replacing any restart already
			// pending.
			m_ghostPlayer.holdLastFrame = true;
			if (m_restartReplay != null)
			{
				TimeController.RemoveCoroutine(m_restartReplay);
				m_restartReplay = null;
			}
			m_restartReplay = TimeController.RunCoroutine(RestartReplay());
		}
	}

	private IEnumerator RestartReplay()
	{
		yield return new WaitForSeconds(3f);
		// Restarts only if the replay is still exactly at its end after the three-second pause.
		if (m_ghostPlayer != null && m_ghostPlayer.progress == 1f)
		{
			m_ghostPlayer.progress = 0f;
			m_ghostPlayer.Play();
		}
	}

	public void SubmitInput()
	{
		NavigationInputModule.instance.Submit();
	}

	public void GotoGarage()
	{
		m_prevStateTotal = false;
		if (m_restartReplay != null)
		{
			TimeController.RemoveCoroutine(m_restartReplay);
			m_restartReplay = null;
		}
		States.Change<GarageGUIState>();
	}

	/// <summary>
	/// Escape always leaves for the garage and reports itself as handled.
	/// </summary>
	protected override bool OnEscape()
	{
		GotoGarage();
		return true;
	}

	public void OnContinueClick()
	{
		if (m_continueAllowed)
		{
			m_prevStateTotal = false;
			if (m_restartReplay != null)
			{
				TimeController.RemoveCoroutine(m_restartReplay);
				m_restartReplay = null;
			}
			XDSRaceModeState xDSRaceModeState = States.mainCurrent as XDSRaceModeState;
			HideTopPanel();
			HideBottomPanel();
			// The screen and its panels are hidden before DoRestart begins the next race.
			Hide();
			xDSRaceModeState.DoRestart();
		}
	}

	public void OnRetryClick()
	{
		m_prevStateTotal = false;
		if (m_restartReplay != null)
		{
			TimeController.RemoveCoroutine(m_restartReplay);
			m_restartReplay = null;
		}
		HideTopPanel();
		HideBottomPanel();
		// Retry always restarts from the first race, whichever race just ended.
		Hide();
		(States.mainCurrent as XDSRaceModeState).DoRestart(firstRace: true);
	}

	public void OnReplayClick()
	{
		if (m_replayAllowed)
		{
			m_prevStateTotal = false;
			SoundController.instance.fxAudioPause = false;
			HideTopPanel();
			HideBottomPanel();
			// Hides the context stack and pushes the replay viewer bound to the current ghost
			// player.
			owner.HideStackAndPush<UIViewingReplayContext>().Init(m_ghostPlayer);
		}
	}

	public void FillResultList()
	{
		if (!resultListNode)
		{
			return;
		}
		XDSRaceModeState xDSRaceModeState = States.mainCurrent as XDSRaceModeState;
		// Old rows are removed first so that refilling does not duplicate them.
		UIUtils.DestroyChildren(resultListNode.transform);
		DriftControllerXDS controller = UIXDSInfoContext.instance.controller;
		resultItemPrefab.gameObject.SetActive(value: false);
		// The last sector gets no row of its own. Example: 4 sectors give 3 sector rows plus the
		// total row added below.
		for (int i = 0; i < controller.sectors.Length - 1; i++)
		{
			DriftControllerXDS.SectorInfo sectorInfo = controller.sectors[i];
			ResultItemNode orAddComponent = Object.Instantiate(resultItemPrefab, resultListNode.transform, worldPositionStays: false).GetOrAddComponent<ResultItemNode>();
			orAddComponent.gameObject.SetActive(value: true);
			orAddComponent.FillFrom(DriftControllerXDS.GetSectorName(i), sectorInfo, clipZoneItemPrefab);
		}
		ResultItemNode orAddComponent2 = Object.Instantiate(resultItemPrefab, resultListNode.transform, worldPositionStays: false).GetOrAddComponent<ResultItemNode>();
		orAddComponent2.gameObject.SetActive(value: true);
		orAddComponent2.FillFrom(LocalizationKeys.xds_total.Localized(), controller.score, xDSRaceModeState.disqualifyReason);
	}
}
