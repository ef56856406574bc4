/*
 * Binds one row of the room browser to a RoomData. SetItem copies the room's values into bindable
 * properties and computes feature flags, platform icons and whether a friend is in the room. The
 * row keeps RefreshRoomCaption subscribed to the current room's caption event and unsubscribes
 * from the previous room each time it is reused. Clicks go to the owning context. UpdateFrom
 * activates the row, fills it and clears its selection.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP.SecureProtocol.Org.BouncyCastle.Utilities;
using Binding;
using Binding.Base;
using DB.Meta;
using GameOverlay;
using SyncMultiplayer;

public class RoomUILine : BaseBindingBehaviourTarget
{
    public Property<bool> selected = new BoolProperty(false);

    public Property<bool> isLocked = new BoolProperty();
    public Property<bool> isEmpty = new BoolProperty();
    public Property<string> roomCaption = new StringProperty();
    public Property<string> roomName = new StringProperty();
    public Property<string> countText = new StringProperty();
    public Property<string> trackName = new StringProperty();
    public Property<int> flagsCount = new IntProperty();
    public Property<int> userCount = new IntProperty();

    public Property<bool> nightModeAllowed = new BoolProperty();
    public Property<int> adhesionLimitIndex = new IntProperty();
    public Property<bool> adhesionUnlimited = new BoolProperty();

    public Property<bool> driftAllowed = new BoolProperty();
    public Property<bool> timeAttackAllowed = new BoolProperty();
    public Property<bool> clippingDuelAllowed = new BoolProperty();
    public Property<bool> voteAllowed = new BoolProperty();
    public Property<bool> collisionsActive = new BoolProperty();

    public BoolProperty showCrossPlatform = new BoolProperty();
    public BoolProperty showSteam = new BoolProperty();
    public BoolProperty showPS4 = new BoolProperty();
    public BoolProperty showXbox = new BoolProperty();
    public BoolProperty showSwitch = new BoolProperty();
    public IntProperty showGenericConsole = new IntProperty(0);

    public BoolProperty friendInRoom = new BoolProperty();

    /// <summary>
    /// Cross-play mask of the last room shown; the icons are rebuilt only when a room's mask
    /// differs from it.
    /// </summary>
    private int m_currentMask = 0;

    public RectTransform rectTransform;

    private RoomData m_roomData;

    /// <summary>
    /// Player-list hash XOR friend count from the last full friend scan in IsFriendInRoom.
    /// </summary>
    private int m_lastFreendUpdateHash = 0;

    public RoomData roomData
    {
        get
        {
            return m_roomData;
        }
    }

    public UINetworkRoomsContext context;

    public void OnClick()
    {
        context.OnClickRoomLine(this);
    }

    /// <summary>
    /// A blocked room creator gets the localized default server name instead of their caption.
    /// Called directly from SetItem and by the room's filter event.
    /// </summary>
    private void RefreshRoomCaption(string caption)
    {
        if (SyncMultiplayer.NetworkController.IsRoomCreatorBlocked(m_roomData.roomOptions.RoomCreatorId))
        {
            roomCaption.value = LocalizationKeys.network_game_servername_default.Localized();
        }
        else
        {
            roomCaption.value = caption;
        }
    }

    public void SetItem(RoomData roomData)
    {
        // Detach from the previous room first, so its later filter callbacks cannot overwrite this
        // row's caption.
        if (m_roomData != null)
            m_roomData.onFilterRoomCaption -= RefreshRoomCaption;

        m_roomData = roomData;

        // A null room only marks the row empty; the other properties keep their previous values.
        isEmpty.value = roomData == null;

        if(isEmpty.value)
        {
            return;
        }

        RefreshRoomCaption(roomData.roomCaption);

        // Removing before adding keeps a single subscription when the same room is set again.
        // FilterRoomCaption may then call back and refresh the caption.
        roomData.onFilterRoomCaption -= RefreshRoomCaption;
        roomData.onFilterRoomCaption += RefreshRoomCaption;
        roomData.FilterRoomCaption();

        isLocked.value = roomData.isLocked;
        roomName.value = roomData.roomName;
        trackName.value = roomData.trackName;
        countText.value = roomData.countText;
        flagsCount.value = roomData.flagsCount;
        userCount.value = roomData.userCount;

        showCrossPlatform.value = SyncMultiplayer.NetworkController.InstanceGame.IsCrossPlatformGloballyEnabled();
        if (showCrossPlatform.value)
        {
            AddPlatformIcons(roomData.roomOptions);
        }

        nightModeAllowed.value = roomData.nightMode;
        // adhLimit is an int and is cast to the flag enum before indexing.
        adhesionLimitIndex.value = GetAdhLimitIndex((RoomData.AdhLimitFlags)roomData.adhLimit);
        adhesionUnlimited.value = adhesionLimitIndex.value != 0;

        // Each flag is masked and cast to byte; a nonzero result means the option is on.
        driftAllowed.value = (byte)(roomData.flags & RoomData.RoomSettingFlags.DRIFT_ALLOWED) > 0;
        timeAttackAllowed.value = (byte)(roomData.flags & RoomData.RoomSettingFlags.TIME_ALLOWED) > 0;
        clippingDuelAllowed.value = (byte)(roomData.flags & RoomData.RoomSettingFlags.CLIPPING_DUEL_ALLOWED) > 0;
        voteAllowed.value = (byte)(roomData.flags & RoomData.RoomSettingFlags.VOTE_ALLOWED) > 0;
        collisionsActive.value = (byte)(roomData.flags & RoomData.RoomSettingFlags.COLLISIONS_ACTIVE) > 0;

        friendInRoom.value = IsFriendInRoom(roomData);
    }

    /// <summary>
    /// Sprite index for a limit: 0 for NONE or ALL, then 1 to 4 for ADH_90 through ADH_120.
    /// Anything else logs an error and returns 0.
    /// </summary>
    private static int GetAdhLimitIndex(RoomData.AdhLimitFlags limit)
    {
        switch (limit)
        {
            case RoomData.AdhLimitFlags.NONE:
            case RoomData.AdhLimitFlags.ALL:
                return 0;
            case RoomData.AdhLimitFlags.ADH_90:
                return 1;
            case RoomData.AdhLimitFlags.ADH_100:
                return 2;
            case RoomData.AdhLimitFlags.ADH_110:
                return 3;
            case RoomData.AdhLimitFlags.ADH_120:
                return 4;
        }

        Debug.LogError($"Unsupported AdhLimitFlag flag, unable to get sprite index for: '{limit}'");
        return 0;
    }

    private void AddPlatformIcons(SmartfoxRoomOptions roomInfo)
    {
        var oldmask = m_currentMask;
        m_currentMask = roomInfo.CurrentCrossPlayMask;

        // When the mask matches the last room shown, the existing icon properties are kept.
        if (m_currentMask != oldmask)
        {
            ResetLayout();
            // Only platforms enabled both for the room and for the local game are shown; Steam and
            // MyGames share the Steam icon.
            var platforms = UserPlatform.GetPlatformsFromMask(roomInfo.CurrentCrossPlayMask & NetworkController.InstanceGame.GetCurrentCrossPlayMask());
            showGenericConsole.value = 0;
            showSteam.value = false;
            showPS4.value = false;
            showXbox.value = false;
            showSwitch.value = false;

            foreach (var x in platforms)
            {
                switch (x)
                {
                    case UserPlatform.Id.Steam:
                    case UserPlatform.Id.MyGames:
                        showSteam.value = true;
                        break;
                    case UserPlatform.Id.PS4:
                        showPS4.value = true;
                        break;
                    case UserPlatform.Id.Xbox:
                        showXbox.value = true;
                        break;
                    case UserPlatform.Id.Switch:
                        showSwitch.value = true;
                        break;
                }
            }
        }
    }
    
    private void ResetLayout()
    {
        showSteam.value = false;
        showPS4.value = false;
        showXbox.value = false;
        showSwitch.value = false;
    }

    private bool IsFriendInRoom(RoomData item)
    {
        string playersList = item.roomOptions.RoomPlayersList;

        if (string.IsNullOrEmpty(playersList))
            return false;

        List<IPlayer> friends = Overlay.instance.friends;

        // Change key: the same player-list text and friend count reuse the previous result instead
        // of rescanning.
        int hash = playersList.GetHashCode() ^ friends.Count;

        if(m_lastFreendUpdateHash == hash)
        {
            return friendInRoom.value;
        }

        m_lastFreendUpdateHash = hash;

        foreach (var friend in friends)
        {
            // Matching is a substring test of the friend id's text against the player-list text.
            if (playersList.Contains(friend.id.ToString()))
                return true;
        }

        return false;
    }

    public void SetFocus(bool flag)
    {
        selected.value = flag;
    }

    public void UpdateFrom(RoomData roomData)
    {
        gameObject.SetActive(true);
        SetItem(roomData);
        SetFocus(false);
    }
}
