/*
 * Fills the player profile screen with bindable values taken from saved prefs, stat counters and
 * the car database when it activates. Activation also shows the background, top and bottom panels
 * and subscribes to avatar and experience events; deactivation unsubscribes them and hides the
 * background. A per-car table ranks enabled cars by distance driven, each relative to the leader.
 * Resetting progress asks the player to type a random four-digit code, and a match wipes ghost
 * data and stats and restarts the game. Hotkeys move the selection in the car table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Binding;
using PelvaLix.FriendsSystem;
using PelvaLix.Profile;
using PelvaLix.Profiler;
using PelvaLix.Pvp;
using PelvaLix.RoomSystem;
using PelvaLix.Settings;
using PelvaLix.UI;
using DI;
using DG.Tweening;
using GameInput;

[GameHotkeyBlocker(true)]
[AudioFXBlocker(true)]
public class UIPlayerProfileContext : Binding.Base.BaseBindingBehaviourTarget
{
    [DI.Dependency] GamePrefs m_prefs;
    [DI.Dependency] DB.BaseModel m_model;
    
    public readonly Binding.Base.Property<Texture> avatar = new TextureProperty();
    public readonly StringProperty playerName = new StringProperty();
    public readonly IntProperty playerMoney = new IntProperty();
    public readonly StringProperty playerLevel = new StringProperty();
    public readonly StringProperty playerExp = new StringProperty();
    public readonly FloatProperty playerExpBar = new FloatProperty();
    public readonly StringProperty carCount = new StringProperty();
    public readonly StringProperty trackCount = new StringProperty();
    public readonly StringProperty driftRacesCount = new StringProperty();
    public readonly StringProperty timeattackRacesCount = new StringProperty();
    public readonly StringProperty maxPointsPerRace = new StringProperty();
    public readonly StringProperty maxPointsPerDrift = new StringProperty();
    public readonly StringProperty averagePoints = new StringProperty();
    public readonly StringProperty timeRacesCount = new StringProperty();
    public readonly StringProperty mpRacesCount = new StringProperty();
    public readonly IntProperty goldCups = new IntProperty();
    public readonly IntProperty silverCups = new IntProperty();
    public readonly IntProperty bronzeCups = new IntProperty();
    public readonly StringProperty cupsCount = new StringProperty();
    public readonly StringProperty timeInGame = new StringProperty();
    public readonly StringProperty traveledKm = new StringProperty();
    public readonly StringProperty traveledInDriftKm = new StringProperty();
    public readonly StringProperty driftScoreAggregate = new StringProperty();
    public readonly StringProperty mpWins = new StringProperty();
    public readonly StringProperty mpFriendWins = new StringProperty();


    /// <summary>
    /// Optional; when it is null the car usage table is neither built nor released.
    /// </summary>
    public CarUsageStatisticsList m_carStatsController;

    /// <summary>
    /// Number of digits in the reset code, also used as the input dialog's character limit.
    /// </summary>
    private const int MAX_CHARS_CODE = 4;
    /// <summary>
    /// The current reset code, regenerated every time the prompt opens.
    /// </summary>
    private string m_password = string.Empty;

    protected override void OnActivate()
    {
        base.OnActivate();

        HideTopPanel();

        // The background is added only when it is not already active; OnDeactivate hides it.
        if (!owner.IsActive<UIBackgroundContext>())
            owner.Add<UIBackgroundContext>();
        BringForwardByDepth();
        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.player_profile_wnd.Localized());
        
        ShowBottomPanel(new ActionHintData {hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = ActionType.NavCancelBtnB, action = OnClickClose},
                        new ActionHintData {hint = LocalizationKeys.reset_player_progess.Localized(), type = ActionType.NavBtnExpand, action = OnClickResetStats}
                        );
        
        avatar.value = GameManager.GetMainPlayerAvatarNotNull();

        playerName.value = UIUtils.FilterInvalidTags(UIUtils.ConvertNGUIColorToRich(m_prefs.playerProfile.name), false);
        playerMoney.value = m_prefs.money.coins;

        // Both counters are written through out parameters and reused for tracks. The screen shows
        // the first out value over the second, e.g. 12 / 40.
        int acount = 0, ncount = 0;

        m_prefs.locks.GetAvailableAndAllCarsCount(out ncount, out acount);
        carCount.value = ncount.ToString() + " / " + acount.ToString();

        m_prefs.locks.GetAvailableAndAllTracksCount(out ncount, out acount);
        trackCount.value = ncount.ToString() + " / " + acount.ToString();

        goldCups.value = m_prefs.stats.cups1;
        silverCups.value = m_prefs.stats.cups2;
        bronzeCups.value = m_prefs.stats.cups3;
        driftRacesCount.value = UIUtils.DigitsWithSeparate(m_prefs.stats.driftRacesPlayed);
        timeattackRacesCount.value = UIUtils.DigitsWithSeparate(m_prefs.stats.timeAttackRacesPlayed);
        maxPointsPerRace.value = UIUtils.DigitsWithSeparate(Mathf.RoundToInt(m_prefs.stats.maxPointsPerRace));
        maxPointsPerDrift.value = UIUtils.DigitsWithSeparate(Mathf.RoundToInt(m_prefs.stats.maxPointsPerDrift));
        averagePoints.value = UIUtils.DigitsWithSeparate(Mathf.RoundToInt(m_prefs.stats.averagePointsPerRace));
        timeRacesCount.value = UIUtils.DigitsWithSeparate(m_prefs.stats.timeAttackRacesPlayed);
        mpRacesCount.value = UIUtils.DigitsWithSeparate(m_prefs.stats.MPRacesPlayed);
        cupsCount.value = "🥇" + m_prefs.stats.cups1 + "  🥈" + m_prefs.stats.cups2 + "  🥉" + m_prefs.stats.cups3;

        var measureKm = LocalizationKeys.garage_setup_km_h.Localized();
        // Keeps the text before the last slash of the localized speed unit, so km/h becomes km.
        // The string must contain a slash, or Substring throws.
        var measureKmStr = measureKm.Substring(0, measureKm.LastIndexOf('/'));

        traveledKm.value = StatsManager.GetStatAsString(StatsManager.EStats.Travel, "N0") + " " + measureKmStr;
        traveledInDriftKm.value = StatsManager.GetStatAsString(StatsManager.EStats.DriftDistance, "N0") + " " + measureKmStr;
        driftScoreAggregate.value = StatsManager.GetStatAsString(StatsManager.EStats.DriftScore, "N0");
        mpWins.value = StatsManager.GetStatAsString(StatsManager.EStats.MpWins, "N0");
        mpFriendWins.value = StatsManager.GetStatAsString(StatsManager.EStats.MpFriendWins, "N0");

        // OnDeactivate removes both handlers. The direct call fills the level fields before any
        // change event arrives.
        GameManager.onMainPlayerAvatarChanged += OnAvatarChange;
        m_prefs.playerProfile.onPlayerExpChanged += OnPlayerExpChange;
        OnPlayerExpChange();


        // Calculate carstats
        if (m_carStatsController != null)
        {

            var cars = m_model.QueryAll<DB.Meta.PlayerCar>();

            m_carStatsController.Clear();
            List<CarUsageStatListItem> carStats = new List<CarUsageStatListItem>();
            foreach (var car in cars)
            {
                // Skips cars that are disabled, force-disabled or named void, compared without
                // regard to case.
                if (!car.enabled || car.forcedDisable || car.name.Equals("void", StringComparison.OrdinalIgnoreCase)) continue;

                // collect car mileage
                float mileage=0;
                // A car missing from the mileage table keeps 0, because TryGetValue writes the
                // default value on a miss.
                m_prefs.stats.carMileage.TryGetValue(car.id, out mileage);

                // convert to km
                float km = mileage * 1.60934f;

                // Mileage is multiplied by 1.60934, the miles-to-kilometres factor, so 10 becomes
                // about 16.09 km. Percent is filled in the next pass, once the maximum is known.
                CarUsageStatListItem carStat = new CarUsageStatListItem{
                    spriteName="ui/catalog/"+car.icon,
                    name=car.name,
                    percent=0,
                    kilometers = km
                };
                carStats.Add(carStat);
            }

            // Max throws on an empty list, so at least one car must pass the filter. Each share is
            // that car's distance over the largest: 50 of 200 km gives 0.25, and every share is 0
            // when the leader has 0 km.
            float maxKm = carStats.Max(x => x.kilometers);
            // Hours are estimated at a constant 120 km/h, so 240 km gives 7200 seconds.
            foreach (var carStat in carStats)
            {
                carStat.percent = maxKm > 0 ? carStat.kilometers / maxKm : 0;
                m_carStatsController.AddItem(carStat);

                // time
                carStat.hours = SecondsToReadableString(Mathf.RoundToInt((carStat.kilometers/120)*3600));
            }

            // Orders the rows longest distance first, then RecalcList refreshes the table.
            m_carStatsController.Sort((x, y) => x.kilometers > y.kilometers ? -1 : 1);
            m_carStatsController.RecalcList();
        }
    }

    protected override void OnDeactivate()
    {
        // Releases every car row created during activation.
        if (m_carStatsController != null)
            foreach (var item in m_carStatsController.items)
                item.Release();

        owner.Hide<UIBackgroundContext>();

        GameManager.onMainPlayerAvatarChanged -= OnAvatarChange;
        m_prefs.playerProfile.onPlayerExpChanged -= OnPlayerExpChange;
        base.OnDeactivate();
    }

    protected void Update()
    {
        // The time in game is reformatted every frame while the component runs.
        timeInGame.value = SecondsToReadableString(m_prefs.stats.timeInGame);
    }

    /// <summary>
    /// Under one day the value is formatted as hours, minutes and seconds. From one day up only
    /// whole days are shown, so 90000 seconds gives 1 and the day word, and the remaining hours are
    /// dropped.
    /// </summary>
    protected static string SecondsToReadableString(long seconds)
    {
        var t = TimeSpan.FromSeconds(seconds);
        if(t.Days > 0)
        {
            return t.Days.ToString("N0", UIUtils.numbersFormatter) + " " + UIUtils.GetDayString(t.Days) + " ";
        }
        else
        {
            return UIUtils.TimeToHMSString(seconds);
        }
    }

    public static void Show(ContextOwner owner)
    {
        if(owner == null)
        {
            UIUtils.LogNullReference("UIPlayerProfileContext.Show", "owner");
            return;
        }

        // Works as a toggle: if the profile is already the top context it is hidden; otherwise the
        // stack is hidden and a profile context is pushed.
        if(owner.topContext.GetType() == typeof(UIPlayerProfileContext))
            owner.topContext.Hide();
        else
            owner.HideStackAndPush<UIPlayerProfileContext>();
    }

    private void GenerateResetCode()
    {
        m_password = string.Empty;
        // Random.Range with int bounds excludes the upper bound, so with 4 digits the code is 1000
        // to 9999.
        m_password = UnityEngine.Random.Range((int)Mathf.Pow(10, MAX_CHARS_CODE-1), (int)Mathf.Pow(10, MAX_CHARS_CODE)).ToString();
    }

    public void OnClickResetStats()
    {
        GenerateResetCode();
        // The code is appended to the message, and the integer-only field is limited to the same
        // number of characters. The OK callback receives the typed text.
        UIMessageBox.ShowInputDialog(LocalizationKeys.player_profile_reset_stats_message.Localized() + "\n" +  m_password, string.Empty, null, InputField.ContentType.IntegerNumber, null, LocalizationKeys.Cancel.Localized(), OnClickOkWithCode, LocalizationKeys.Yes.Localized(), MAX_CHARS_CODE);
        
    }

    private void OnClickOkWithCode(string text)
    {
        // A match also requires that a code has been generated. It then deletes ghost data, clears
        // stats, calls GameConsole.TakeAll, hides the screen and restarts the game.
        if(m_password != string.Empty && text == m_password)
        {
            GhostData.DeleteAllGhostData();
            StatsManager.ClearStats();
            GameConsole.TakeAll();
            Hide();
            GameManager.GameRestart();
        }
            
        // Reopens the prompt with a new code after a short delay, whether or not the code matched.
        // Invoke finds the method by its name string, so renaming OnClickResetStats breaks this
        // call.
        Invoke("OnClickResetStats", 0.001f);
    }

    private void OnAvatarChange(Texture2D newAvatar)
    {
        avatar.value = newAvatar;
    }
    
    private void OnPlayerExpChange()
    {
        playerLevel.value = "lvl " + m_prefs.playerProfile.level;
        playerExp.value = UIUtils.DigitsWithSeparate(m_prefs.playerProfile.exp) + " / " + UIUtils.DigitsWithSeparate(m_prefs.playerProfile.nextLevelExp);
        // Progress within the current level, so exp 1500 between 1000 and 2000 gives 0.5. The
        // float cast avoids integer division.
        playerExpBar.value = (float)(m_prefs.playerProfile.exp - m_prefs.playerProfile.prevLevelExp) / (m_prefs.playerProfile.nextLevelExp - m_prefs.playerProfile.prevLevelExp);
    }

    public void OnClickShowRating()
    {
        Hide();
    }

    public void OnClickClose()
    {
        Hide();
    }

    /// <summary>
    /// Bound to NavDown: moves the car selection one row further and stops at the last row; an
    /// empty table sets the index to -1.
    /// </summary>
    [GameHotkey(ActionType.NavDown)]
    public void UpSelection()
    {
        if (m_carStatsController != null)
        {
            if (m_carStatsController.GetCount() == 0)
            {
                m_carStatsController.selectedIndex = -1;
                return;
            }

            m_carStatsController.selectedIndex++;
            if (m_carStatsController.selectedIndex >= m_carStatsController.GetCount())
                m_carStatsController.selectedIndex = m_carStatsController.GetCount() - 1;
        }
    }

    /// <summary>
    /// Bound to NavUp: moves the selection one row back and stops at row 0; an empty table sets the
    /// index to -1.
    /// </summary>
    [GameHotkey(ActionType.NavUp)]
    public void DownSelection()
    {
        if (m_carStatsController != null)
        {
            if (m_carStatsController.GetCount() == 0)
            {
                m_carStatsController.selectedIndex = -1;
                return;
            }

            m_carStatsController.selectedIndex--;
            if (m_carStatsController.selectedIndex < 0)
                m_carStatsController.selectedIndex = 0;                    
        }
    }
}
