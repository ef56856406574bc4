using System;
using DB;
using DI;
using UnityEngine;

// The game's time-limited events (the Halloween event): when they run, and whether the content bound to an event
// (a car) is open to the player. The Halloween content opens once the player has completed the event (every
// pumpkin found on every event track).
public class GameplayEvents : Singleton<GameplayEvents>
{
	private const string HALLOWEEN_SETTINGS = "HalloweenEventSettings";

	private EventSettings m_eventSettings;
	private GamePrefs m_prefs;

	public EventSettings eventSettings
	{
		get
		{
			if (m_eventSettings == null)
			{
				m_eventSettings = Resources.Load<EventSettings>(HALLOWEEN_SETTINGS);
			}
			return m_eventSettings;
		}
	}

	private GamePrefs prefs
	{
		get
		{
			if (m_prefs == null)
			{
				m_prefs = DependencyInjector.Resolve<GamePrefs>();
			}
			return m_prefs;
		}
	}

	public bool IsContentAvailable(GameEventCode code)
	{
		switch (code)
		{
			case GameEventCode.None:
				return true;
			case GameEventCode.Halloween:
				return IsHalloweenComplete();
		}
		return false;
	}

	public string GetEventName(GameEventCode code)
	{
		return LocalizationService.Localize("event_name_" + code.ToString().ToLowerInvariant());
	}

	// true while the event runs, with the time left to its end; locked: the event does not run now
	public bool GetTimeForEndEvent(GameEventCode code, out TimeSpan remained, out string remainedText, out bool locked)
	{
		remained = TimeSpan.Zero;
		remainedText = string.Empty;
		locked = true;
		if (code != GameEventCode.Halloween || eventSettings == null)
		{
			return false;
		}

		DateTime now = DateTime.Now;
		GetEventWindow(now, out DateTime start, out DateTime end);
		if (now < start || now >= end)
		{
			return false;
		}

		locked = false;
		remained = end - now;
		remainedText = remained.Days > 0
			? $"{remained.Days}d {remained.Hours:D2}:{remained.Minutes:D2}"
			: $"{remained.Hours:D2}:{remained.Minutes:D2}:{remained.Seconds:D2}";
		return true;
	}

	// tells the player that the content comes with the event
	public void ShowEventDialog(ContextOwner owner)
	{
		UIMessageBox.ShowHint(LocalizationService.LocalizeFormat("event_content_locked", GetEventName(GameEventCode.Halloween)),
			GetEventName(GameEventCode.Halloween), null, owner);
	}

	private bool IsHalloweenComplete()
	{
		GamePrefs gamePrefs = prefs;
		if (gamePrefs == null)
		{
			return false;
		}
		if (gamePrefs.eventsData.halloweenComplete)
		{
			return true;
		}
		int tracks = DependencyInjector.Resolve<BaseModel>().CountCustomEventTracks();
		return eventSettings != null && tracks > 0
			&& gamePrefs.eventsData.pumpkinsCount >= eventSettings.maxCountPumpkins
			&& gamePrefs.eventsData.halloweenLocksTracks.Count >= tracks;
	}

	// the event's dates this year (an event over the new year ends in the next one)
	private void GetEventWindow(DateTime now, out DateTime start, out DateTime end)
	{
		EventSettings settings = eventSettings;
		start = new DateTime(now.Year, settings.startMonth, settings.startDay);
		end = new DateTime(now.Year, settings.endMonth, settings.endDay);
		if (end <= start)
		{
			if (now < end)
			{
				start = start.AddYears(-1);
			}
			else
			{
				end = end.AddYears(1);
			}
		}
	}
}
