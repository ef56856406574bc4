using UnityEngine;

// The Halloween event race: drifting within the time limit, where each pumpkin driven through (or touched
// while drifting, worth more) adds time and counts. The pumpkins are added to the player's event progress;
// enough of them complete the event.
[AddComponentMenu("Scripts/States/HalloweenEvent")]
public class HalloweenEventState : DriftRaceModeState
{
	public int pumpkinCount;

	public override RaceMode raceMode => RaceMode.HalloweenEvent;

	public EventSettings eventSettings => GameplayEvents.instance.eventSettings;

	protected override bool isGhostEnabled => false;

	public override void Reset(bool resetCarPosition, bool resetStatsEvents)
	{
		base.Reset(resetCarPosition, resetStatsEvents);
		pumpkinCount = 0;
	}

	protected override void StoreResult()
	{
		base.StoreResult();
		PrefsModels.PrefsEventsData events = m_prefs.eventsData;
		int trackId = m_prefs.globals.lastTrackId;
		events.pumpkinsCount += pumpkinCount;
		events.halloweenLocksTracks.TryGetValue(trackId, out int best);
		events.halloweenLocksTracks[trackId] = Mathf.Max(best, pumpkinCount);
		EventSettings settings = eventSettings;
		if (!events.halloweenComplete && settings != null && events.pumpkinsCount >= settings.maxCountPumpkins)
		{
			events.halloweenComplete = true;
			StatsManager.SetStat(StatsManager.EStats.HalloweenWin, 1);
		}
		events.Save();
	}

	protected override void ShowPostCombat()
	{
		ShowUI(false);
		GhostPlayer replay = CreateReplay();
		// the results screen plays the replay behind it from its start
		UIPostCombatCustomEventContext postCombat = contextOwner.Preload<UIPostCombatCustomEventContext>();
		postCombat.SetGhostPlayer(replay);
		contextOwner.Push<UIPostCombatCustomEventContext>();
		postCombat.SetResult(raceMode, m_raceResult, m_currentAward);
	}
}
