/*
 * Describes one track in the track selector. The constructor localizes its name, looks up its DLC
 * and decides whether it is locked by level or by a missing DLC. UpdatePreview then adds the
 * purchase-lock state and the info or price text. GetIcon loads the icon sprite lazily and
 * UnloadResources releases it. A double click chooses, in order, a level-lock message, a DLC
 * dialog, a purchase flow or loading the race.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DB;
using DB.Meta;
using GameInput;
using Services;
using TrackLayout;
using UnityEngine;
using GameOverlay;
using GLib;
using Track = DB.Meta.Track;

public class TrackSubItem
{
    private Sprite m_spriteAsset { get; set; }
    public UISelectorTrackContext context { get; private set; }
    public TrackSelectorListItem parentItem { get; set; }
    public TrackSubItemController trackSubItemController { get; set; }
    public Track track { get; private set; }
    public string name { get; private set; }
    public string dlcName { get; private set; }
    public string text { get; private set; }
    public string goldLimit { get; private set; }
    public string silverLimit { get; private set; }
    public string bronzeLimit { get; private set; }
    public string bestResult { get; private set; }

    public bool isLockedByLevel { get; private set; }
    public bool locked { get; set; }
    public bool isLockedByDLC { get; set; }
    /// <summary>
    /// A track counts as DLC only when the overlay returned a non-empty short name.
    /// </summary>
    public bool isDLC { get { return !string.IsNullOrEmpty(dlcName); } }

    public bool isUnlocked { get; private set; }
    public int coinsValue { get; private set; }
    public bool isReverse { get; private set; }
    public int cupIndex { get; private set; }

    public bool isCompleteEvent { get; private set; }

    public TrackSubItem(UISelectorTrackContext context, Track track, int playerLevel)
    {
        this.context = context;
        this.track = track;

        isCompleteEvent = IsCompleteEvent();

        name = LocalizationService.Localize(track.name).ToUpper();
        // Free tracks get an empty DLC name, which makes isDLC false.
        dlcName = track.dlcCode != DLCCode.FreeContent ? Overlay.instance.GetDLCShortName(track.dlcCode) : string.Empty;

        // DLC tracks are never level-locked; only a missing DLC locks them.
        if (isDLC)
        {
            isLockedByLevel = false;
            locked = false;
            isLockedByDLC = !Overlay.instance.IsDLCInstalled(track.dlcCode);
        }
        else
        {
            // A level lock needs both FreeContent not installed and the player below the required
            // level, for example level 7 against a requirement of 10.
            isLockedByLevel = !Overlay.instance.IsDLCInstalled(DLCCode.FreeContent) && (playerLevel < track.requiredLevel);
        }

        UpdatePreview();
    }

    private bool IsCompleteEvent()
    {
        // True only in the Halloween event race mode when the track id is listed in the event's
        // track locks.
        return context.raceMode == RaceMode.HalloweenEvent && context.prefs.eventsData.halloweenLocksTracks.ContainsKey(track.id);
    }

    public void UpdatePreview()
    {
        // Reverse only when the configuration string is exactly 'Reversed'.
        isReverse = (track.configuration == "Reversed");
        isCompleteEvent = IsCompleteEvent();

        isUnlocked = true;

        // Checks run in priority order: level, then DLC, then the purchase lock stored in prefs.
        // So locked is refreshed only when neither of the first two applies.
        if (isLockedByLevel)
        {
            // text is set only here and in the purchase branch; otherwise it keeps whatever it
            // had.
            text = LocalizationKeys.locked_track_info.LocalizedFormat(track.requiredLevel.ToString());
            isUnlocked = false;
        }
        else if (isLockedByDLC)
        {
            isUnlocked = false;
        }
        else
        {
            locked = context.prefs.locks.GetTrackLockState(track.id);
            if (locked)
            {
                isUnlocked = false;
                int trackPrice = track.cost;
                text = UIUtils.AddWhiteDollarSignAtStart(UIUtils.DigitsWithSeparate(trackPrice));
                // coinsValue holds the raw price, while text holds it with digit separators and a
                // leading dollar sign.
                coinsValue = trackPrice;
            }
        }
    }

    /// <summary>
    /// Cup 1 is gold, 2 silver and 3 bronze.
    /// </summary>
    public void SetCupsInfo(string cup1Data, string cup2Data, string cup3Data)
    {
        goldLimit = cup1Data;
        silverLimit = cup2Data;
        bronzeLimit = cup3Data;
    }

    public void SetBestResult(string result)
    {
        bestResult = result;
    }

    public void SetCupIndex(int index)
    {
        cupIndex = index;
    }

    public void LoadResources()
    {
        var track = this.track;
    }

    public Sprite GetIcon()
    {
        // Loaded on first request from ui/tracks/ plus the track's icon name, then cached.
        // UnloadResources clears the cache, so the next call reloads.
        if (m_spriteAsset == null && track != null)
        {
            m_spriteAsset = ResourcesWrapper.Load<Sprite>($"ui/tracks/{track.icon}", "temp");
        }

        return m_spriteAsset;
    }

    public void UnloadResources()
    {
        // Uses Unity's object truth test, so a destroyed sprite counts as absent.
        if (m_spriteAsset)
        {
            ResourcesWrapper.UnloadAsset(m_spriteAsset);
            m_spriteAsset = null;
        }
        
    }

    public void OnClick()
    {
        context.SetTrackInfo(this);
    }

    public void OnDoubleClick()
    {
        // The last track id is recorded before any lock check, so it changes even when the track
        // cannot be started.
        context.prefs.globals.lastTrackId = track.id;

        if (isLockedByLevel)
        {
            GUICommonGodVoice.ShowText(LocalizationKeys.locked_level_message_track.LocalizedFormat(track.requiredLevel));
        }
        else if (isLockedByDLC)
        {
            UIMessageBox.ShowDLCDialog(LocalizationKeys.no_dlc_track.Localized(), track.dlcCode);
        }
        else if (locked)
        {
            // Without enough coins, a hint is shown and no dialog opens.
            if (context.prefs.money.coins < track.cost)
            {
                UIMessageBox.ShowHint(LocalizationKeys.not_enough_money.Localized(), "", null, context.owner);
            }
            else
            {
                var buttonsList = new List<DialogButtonData>();
                buttonsList.Add(new DialogButtonData()
                {
                    action = () =>
                    {
                        // Buy action: the lock flag is cleared before the transaction is
                        // attempted. A successful transaction logs analytics outside the editor
                        // and refreshes the row. The track is then selected and the feed story
                        // posted.
                        locked = false;
                        var coins = ECurrencyType.Coins;
                        if (DI.DependencyInjector.Resolve<TransactionManager>().TryToPerformUnlockTransaction(
                            TransactionManager.UnlockType.Track, track.id, track.cost, coins))
                        {
                            if (!Application.isEditor)
                            {
                                AnalyticsService.LogUnlockTrack(track.name);
                            }

                            if (trackSubItemController != null)
                            {
                                trackSubItemController.UpdateItem();
                            }
                        }

                        context.SetSelectedItemId(track.id);

                        ActivityFeedService.ProcessStory(ActivityFeedService.StoryType.BuyTrack, LocalizationService.Localize(track.name));
                    },
                    text = LocalizationKeys.ShopBuy.Localized()
                });

                buttonsList.Add(new DialogButtonData()
                {
                    action = () => { },
                    text = LocalizationKeys.Cancel.Localized()
                });

                // The Cancel action, last in the list, is passed separately alongside the full
                // button array.
                UIMessageBox.ShowDialog(LocalizationKeys.message_buy_track.LocalizedFormat(LocalizationService.Localize(track.name), UIUtils.DigitsWithSeparate(track.cost)), buttonsList.Last()?.action, buttonsList.ToArray());
            }
        }
        else
        {
            // Unlocked tracks load the race directly.
            context.DoLoadRace(track.id);
        }
    }

}
