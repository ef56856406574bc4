/*
 * Collects the experience points earned during one race from game events, and credits them to the
 * player profile when Apply is called. Start calls Init and then subscribes handlers to the
 * race-loaded, drift, cup and race-end events. Each handler adds to the obscured running total
 * m_raceExp and, through AddExpToSource, to a per-source breakdown scaled by the prefs exp factor.
 * Settings and prefs are resolved only when the overlay reports ready, so every handler that reads
 * m_settings or m_prefs relies on that having happened first. In multiplayer, Update grants a
 * one-time start bonus after a delay, and raceExp adds network-stats XP on top of the local total.
 */
using System.Collections.Generic;
using UnityEngine;
using SyncMultiplayer;
using CodeStage.AntiCheat.ObscuredTypes;

public class GameExpController : MonoBehaviour
{
    public enum ExpSource
    {
        Drift,
        Race,
        Time,
        Cup,
        XDS,
    }

    /// <summary>
    /// Seconds of unscaled time after race load before a multiplayer session earns the start bonus
    /// in Update and the end bonus in the race-end handler.
    /// </summary>
    private const float TIME_FOR_START_MP = 60f;

    public int raceExp
    {
        // Local total plus, only in multiplayer, the network XP scaled by expFactor; e.g.
        // m_raceExp 100, xp 40 and expFactor 1.5 give 100 + 60 = 160.
        get { return (int)m_raceExp + (m_isMultiplayer ? (int)(m_prefs.expFactor * m_networkStats.xp) : 0); }
    }

    private DB.Meta.GlobalGameSettings.ExpSettings m_settings;
    private GamePrefs m_prefs;
    private NetworkGameStats m_networkStats;
    private ObscuredInt m_raceExp;
    private bool m_isMultiplayer;
    /// <summary>
    /// Starts true so that Update grants nothing until a race-loaded event arms it; it is set back
    /// to true once the bonus is paid or the race ends.
    /// </summary>
    private bool m_expForStartTaken = true;
    private float m_giveExpForStartTime;
    /// <summary>
    /// Breakdown by source whose values are already multiplied by expFactor, unlike m_raceExp,
    /// which holds unscaled amounts.
    /// </summary>
    private Dictionary<ExpSource, int> m_expBySources = new Dictionary<ExpSource, int>();

    private void Init()
    {
        m_networkStats = NetworkController.InstanceGame.stats;
        // Re-encrypts the obscured total under a fresh key before any exp is added to it.
        m_raceExp.ApplyNewCryptoKey();

        // m_settings and m_prefs stay null until this callback runs.
        GameOverlay.Overlay.OnReady += OnOverlayReady;
    }

    private void OnOverlayReady()
    {
        m_settings = DI.DependencyInjector.Resolve<DB.BaseModel>().GetSingle<DB.Meta.GlobalGameSettings>().expSettings;
        m_prefs = DI.DependencyInjector.Resolve<GamePrefs>();
    }

    public void Reset()
    {
        m_raceExp = 0;
        m_expBySources.Clear();
        // Also clears the shared network stats, so the multiplayer XP counted in raceExp restarts
        // with each race.
        m_networkStats.Clear();
    }

    public void Apply()
    {
        // The local total is scaled only here; e.g. 200 exp with a factor of 1.5 adds 300 to the
        // profile.
        int change = (int)(m_raceExp * m_prefs.expFactor);
        m_prefs.playerProfile.exp += change;
        // Zeroes the race totals once they are credited, so a second Apply call adds 0.
        Reset();
        m_prefs.playerProfile.UnlockNewLevelFeatures();

        AnalyticsService.EarnExp(change);
    }

    public void Update()
    {
        // Grants the multiplayer start bonus once, and only after TIME_FOR_START_MP seconds have
        // passed since the race loaded.
        if (!m_expForStartTaken && m_isMultiplayer && Time.unscaledTime > m_giveExpForStartTime)
        {
			m_expForStartTaken = true;
			m_raceExp += m_settings.mp_raceStart;
			AddExpToSource(ExpSource.Race, m_settings.mp_raceStart);
			GameLog.Print(AlertLevel.Notify, "PlayerProfile", "(exp) exp for race start, exp is " + m_raceExp.ToString());
        }
    }

    public int GetExpBySource(ExpSource source)
    {
        int expAmount = 0;
        // A source with no entries yet returns 0.
        m_expBySources.TryGetValue(source, out expAmount);
        return expAmount;
    }

    /// <summary>
    /// Stores the amount as given, without the expFactor scaling that AddExpToSource applies.
    /// </summary>
    public void SetExpBySource(ExpSource source, int amount)
    {
        int expAmount = 0;
        if (!m_expBySources.TryGetValue(source, out expAmount))
        {
            m_expBySources.Add(source, amount);
        }
        else
        {
            m_expBySources[source] = amount;
        }
    }

    public void AddExpToSource(ExpSource source, int amount)
    {
        int expAmount = 0;
        // Scales the amount before storing it, truncating toward zero; e.g. 7 with a factor of 1.5
        // stores 10.
        amount = (int)(amount * m_prefs.expFactor);

        if(!m_expBySources.TryGetValue(source, out expAmount))
        {
            m_expBySources.Add(source, amount);
        }
        else
        {
            m_expBySources[source] = expAmount + amount;
        }
    }

    public void HandleXDSFinishRace(int exp)
    {
        m_raceExp += exp;
        AddExpToSource(ExpSource.XDS, exp);
    }

    private void Start()
    {
        Init();

        GameEvents.OnRaceLoaded.Subscribe(GameEventFlag.Global, (e) =>
        {
            Reset();
            m_expForStartTaken = false;
            
            // While loading, the mode is read from the load state; otherwise it is read from the
            // main state's type.
            if(States.current is LoadRaceState)
            {
                m_isMultiplayer = (States.current as LoadRaceState).currentRaceMode == RaceMode.NetworkFreeride;
            }
            else
            {
                m_isMultiplayer = States.mainCurrent is SyncNetFreerideRaceModeState;
            }

            m_giveExpForStartTime = Time.unscaledTime + TIME_FOR_START_MP;

            // Single-player races start from the raceStart bonus, which replaces the reset total;
            // multiplayer gets its start bonus later, from Update.
            if(!m_isMultiplayer)
            {
                m_raceExp = m_settings.raceStart;
                AddExpToSource(ExpSource.Race, m_settings.raceStart);
            }
            
			GameLog.Print(AlertLevel.Notify, "PlayerProfile", "(exp) race start, exp is " + m_raceExp.ToString());
        });

        GameEvents.OnDriftExpEarned.Subscribe(GameEventFlag.Global, (e) =>
        {
            // Zero or negative drift points are ignored; fractional points are rounded to the
            // nearest integer.
            if(e.expPoints > 0f)
            {
	            int amount = Mathf.RoundToInt(e.expPoints);
	            m_raceExp += amount;
			    AddExpToSource(ExpSource.Drift, amount);
				GameLog.Print(AlertLevel.Notify, "PlayerProfile", "(exp " + amount.ToString() + ") drift taken, exp is " + m_raceExp.ToString());
            }       
        });

        GameEvents.OnRaceCupEarned.Subscribe(GameEventFlag.Global, (e) =>
        {
            int amount = 0;

            // cupIndex 1, 2 and 3 map to gold, silver and bronze; any other index adds 0.
            switch (e.cupIndex)
            {
                case 1: { amount = m_settings.gold; break; }
                case 2: { amount = m_settings.silver; break; }
                case 3: { amount = m_settings.bronze; break; }
            }

            m_raceExp += amount;
            AddExpToSource(ExpSource.Cup, amount);
        });

        GameEvents.OnRaceEnd.Subscribe(GameEventFlag.Global, (e) =>
        {
            // Disarms a pending start bonus so that Update cannot grant it after the race has
            // ended.
            m_expForStartTaken = true;

            if (e != null)
            {
	            // A cancelled single-player race discards the local total and returns before any
	            // end bonus is added; the per-source breakdown is left as it is.
	            if(!e.isCompleted && !m_isMultiplayer)
	            {
					GameLog.Print(AlertLevel.Notify, "PlayerProfile", "(exp) race canceled, exp is discarded [" + m_raceExp.ToString() + "]");
					m_raceExp = 0;
		            return;
	            }

				if(m_isMultiplayer)
				{
					m_networkStats.SendUserActiveSignal();
					// Time played minus idle time, times the rate; e.g. 300 s since gameStart, 20
					// s idle and 0.5 per second give 140.
					int exp = Mathf.RoundToInt(((Time.unscaledTime - m_networkStats.gameStart - m_networkStats.badTime) * m_settings.elapsedPerSecond));
		            m_raceExp += exp;
			        AddExpToSource(ExpSource.Time, exp);
			        if (e.award != null)
			        {
						GameLog.Print(AlertLevel.Notify, "PlayerProfile", "(exp) race finished, exp for time (" + e.award.raceTimeSpent.ToString() + ") spent is " + exp.ToString());
			        }
					GameLog.Print(AlertLevel.Notify, "PlayerProfile", "(exp) idle time is " + m_networkStats.badTime.ToString());
				}
				else
				{
					if(e.award != null)
					{
						// Unused race time earns exp; e.g. 12.4 s left at 10 per second gives 124.
						int exp = Mathf.RoundToInt(e.award.raceTimeLeft * m_settings.estimatePerSecond);
						m_raceExp += exp;
						AddExpToSource(ExpSource.Time, exp);
						GameLog.Print(AlertLevel.Notify, "PlayerProfile", "(exp) race finished, exp for time (" + e.award.raceTimeLeft.ToString() + ") left is " + exp.ToString());
					}
				}
            }

			// Runs even when the event is null; in multiplayer the end bonus is paid only once the
			// start delay has elapsed.
			if(m_isMultiplayer)
			{
				if(Time.unscaledTime > m_giveExpForStartTime)
				{
					m_raceExp += m_settings.mp_raceEnd;
					AddExpToSource(ExpSource.Race, m_settings.mp_raceEnd);
				}
			}
			else
			{
				m_raceExp += m_settings.raceEnd;
				AddExpToSource(ExpSource.Race, m_settings.raceEnd);
			}
            
			GameLog.Print(AlertLevel.Notify, "PlayerProfile", "(exp) race finished, exp is " + m_raceExp.ToString());
        });
    }
}
