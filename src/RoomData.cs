/*
 * Wraps one lobby entry for the multiplayer room browser. It keeps the lobby info, exposes the
 * room options through read-only properties and derives display text from them. Link, called by
 * the constructor, stores the track names and runs UpdateDynamicProps, which computes the lock
 * state, caption, player-count text and flag count. Update is a lighter per-frame check that
 * refreshes only the count. FilterRoomCaption asks the options to filter the caption and, on
 * callback, rebuilds it and raises onFilterRoomCaption. Static helpers turn adhesion-limit flags
 * into label text, a grip factor and a tyre protector type, and parse a label back.
 */
using System;
using System.Linq;
using GameInput;
using UnityEngine;
using DB;
using BestHTTP.SecureProtocol.Org.BouncyCastle.Math;
using CodeStage.AntiCheat.ObscuredTypes;

using GameOverlay;
using GLib;
using JetBrains.Annotations;
using SyncMultiplayer;

public class RoomData
{
    [Serializable]
    public class AdhIconPair
    {
        public RoomData.AdhLimitFlags limit;
        public Sprite sprite;
    }

    /// <summary>
    /// One bit per limit, and ALL is 15, the four limit bits together. The converters below map
    /// only NONE, ALL and single bits, so a combination such as ADH_90 | ADH_100 (3) falls to their
    /// default cases.
    /// </summary>
    [Flags]
    public enum AdhLimitFlags
    {
        NONE                    = 0,
        ADH_90                  = 1 << 0,
        ADH_100                 = 1 << 1,
        ADH_110                 = 1 << 2,
        ADH_120                 = 1 << 3,
        ALL                     = (1 << 4) - 1
    }

    /// <summary>
    /// Room options stored in one byte, one bit per option; flagsCount counts how many are set.
    /// </summary>
    [Flags]
    public enum RoomSettingFlags : byte
    {
        NONE                    = 0,
        DRIFT_ALLOWED           = 1 << 0,
        TIME_ALLOWED            = 1 << 1,
        VOTE_ALLOWED            = 1 << 2,
        CLIPPING_DUEL_ALLOWED   = 1 << 3,
        COLLISIONS_ACTIVE       = 1 << 4,
        CHAMPIONSHIP_MODE       = 1 << 5,
        ALL                     = (1 << 4) - 1
    }

    public bool isLocked = false;
    public string roomCaption;
    public string roomName;
    public string countText;

    /// <summary>
    /// Number of set bits in flags, computed by UpdateDynamicProps, or 0 when there are no room
    /// options.
    /// </summary>
    public int flagsCount;
    public int userCount;
    public string trackName;

    public float timeLeft = 0;

    public SmartfoxLobby.RoomLobbyInfo roomLobbyInfo;
    
    public string notFilteredCaption
    {
        get
        {
            return roomOptions.NotFilteredCaption;
        }
    }

    public RoomSettingFlags flags
    {
        get
        {
            return roomOptions.RoomSettings;
        }
    }

    public bool nightMode
    {
        get
        {
            return roomOptions.RoomNightMode;
        }
    }

    public int adhLimit
    {
        get
        {
            return roomOptions.RoomAdhLimit;
        }
    }

    public ObscuredString roomId
    {
        get
        {
            return (ObscuredString)roomLobbyInfo.roomId;
        }
    }

    /// <summary>
    /// roomLobbyInfo must be assigned before Link, because roomOptions reads through it and Link's
    /// UpdateDynamicProps reads roomOptions.
    /// </summary>
    public RoomData(SmartfoxLobby.RoomLobbyInfo roomLobbyInfo, string trackName)
    {
        this.roomLobbyInfo = roomLobbyInfo;
        Link(roomOptions, trackName);
    }

    public SmartfoxRoomOptions roomOptions
    {
        get
        {
            return roomLobbyInfo.options;
        }
    }

    public ObscuredString name
    {
        get
        {
            return roomOptions.Name;
        }
    }
    
    
    /// <summary>
    /// Raised with the rebuilt roomCaption after the room options finish filtering; Link clears
    /// every subscriber.
    /// </summary>
    public event Action<string> onFilterRoomCaption;
    
    public void FilterRoomCaption()
    {
        if (roomOptions != null)
        {
            // The filtered text passed back is not used: the callback rebuilds the caption from
            // roomOptions.Caption and raises the event with that.
            roomOptions.FilterCaption((string filteredText) =>
            {
                InitRoomCaption();
                onFilterRoomCaption.Call(roomCaption);
            });
        }
    }

    public bool isModedRoom
    {
        get
        {
            return !string.IsNullOrEmpty(roomOptions.ModName);
        }
    }    

    /// <summary>
    /// Rebuilds roomCaption only when it differs from the raw caption in roomOptions.
    /// </summary>
    private void InitRoomCaption()
    {
        if (roomOptions != null && roomCaption != roomOptions.Caption)
        {
            roomCaption = roomOptions.Caption;

            if (isModedRoom)
            {
                // The mod name goes after a space, in parentheses, wrapped by ChatTools.WrapColor
                // with colour FF0000.
                string modName = ChatTools.WrapColor("(" + roomOptions.ModName + ")", "FF0000");
                roomCaption += " " + modName;
            }

            // Converts the NGUI colour markup, including the mod-name tag, into rich text.
            roomCaption = UIUtils.ConvertNGUIColorToRich(roomCaption);
        }
    }

    /// <summary>
    /// Recomputes every derived display field from roomOptions. With no options it blanks the
    /// caption and count text and unlocks the room.
    /// </summary>
    public void UpdateDynamicProps()
    {
        if (roomOptions != null)
        {
            bool voteMapLocked = roomOptions.VoteMapLocked;
            // Locked when the room name starts with '@' or the map vote is locked. A null or empty
            // name counts as unlocked unless the vote is locked.
            isLocked = ((string.IsNullOrEmpty(roomOptions.Name) == false) && (roomOptions.Name.ToString()[0] == '@')) || voteMapLocked;

            InitRoomCaption();

            // Clamped to capacity: PlayerCount 12 with MaxPlayers 10 gives userCount 10 and the
            // count text '10/10'.
            int newuserCount = Mathf.Min(roomOptions.PlayerCount, roomOptions.MaxPlayers);
            bool userCountIsUpdated = userCount != newuserCount;
            userCount = newuserCount;

            // The text is rebuilt only when the clamped count changed since the last call.
            if (userCountIsUpdated)
            {
                countText = userCount.ToString() + '/' + roomOptions.MaxPlayers.ToString();
            }
        }
        else
        {
            countText = string.Empty;
            roomCaption = string.Empty;
            isLocked = false;
        }

        // Population count of the setting bits: DRIFT_ALLOWED | VOTE_ALLOWED (binary 101) gives 2.
        flagsCount = roomOptions != null ? BigInteger.BitCnt((int)flags) : 0;
    }

    /// <summary>
    /// Per-frame check that returns true only when the player count changed, so callers can refresh
    /// the line. Unlike UpdateDynamicProps, it does not clamp the count to MaxPlayers.
    /// </summary>
    public bool Update()
    {
        timeLeft -= Time.deltaTime;

        if (roomOptions != null)
        {
            if (userCount != roomOptions.PlayerCount)
            {
                userCount = roomOptions.PlayerCount;
                countText = roomOptions.PlayerCount.ToString() + '/' + roomOptions.MaxPlayers.ToString();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// roomName keeps the raw track key and trackName holds its localized text. Clearing
    /// onFilterRoomCaption first detaches listeners left from an earlier link before the props are
    /// recomputed.
    /// </summary>
    public void Link(SmartfoxRoomOptions roomInfo, string trackName)
    {
        onFilterRoomCaption = null;

        roomName = trackName;
        
        this.trackName = LocalizationService.Localize(trackName);

        UpdateDynamicProps();
    }

    /// <summary>
    /// NONE and ALL both mean no limit and share the localized 'all' label. Any other value, such
    /// as a combination of bits, is logged as an error and gets the same label.
    /// </summary>
    public static string AdhLimitToString(AdhLimitFlags limit)
    {
        switch(limit)
        {
            case RoomData.AdhLimitFlags.NONE:
            case RoomData.AdhLimitFlags.ALL:
                {
                    return LocalizationKeys.network_game_params_adh_all.Localized();
                }
            case RoomData.AdhLimitFlags.ADH_90:
                {
                    return "90";
                }
            case RoomData.AdhLimitFlags.ADH_100:
                {
                    return "100";
                }
            case RoomData.AdhLimitFlags.ADH_110:
                {
                    return "110";
                }
            case RoomData.AdhLimitFlags.ADH_120:
                {
                    return "120";
                }
            default:
                {
                    Debug.LogError($"Unsupported AdhLimitFlag: '{limit}'");

                    return LocalizationKeys.network_game_params_adh_all.Localized();
                }
        }
    }

    /// <summary>
    /// Inverse of AdhLimitToString for the numeric labels. Any other string, including null or the
    /// localized 'all' label, gives ALL.
    /// </summary>
    public static AdhLimitFlags StringToAdhLimit(string limit)
    {
        switch(limit)
        {
            case "90":
                {
                    return AdhLimitFlags.ADH_90;
                }
            case "100":
                {
                    return AdhLimitFlags.ADH_100;
                }
            case "110":
                {
                    return AdhLimitFlags.ADH_110;
                }
            case "120":
                {
                    return AdhLimitFlags.ADH_120;
                }
            default:
                {
                    return AdhLimitFlags.ALL;
                }
        }
    }

    /// <summary>
    /// Grip factor for a limit, for example ADH_90 gives 0.9f. NONE, ALL and combinations give
    /// 1.2f, the same as ADH_120.
    /// </summary>
    public static float AdhLimitAsFloat(AdhLimitFlags limit)
    {
        switch (limit)
        {
            case AdhLimitFlags.ADH_90:
                {
                    return 0.9f;
                }
            case AdhLimitFlags.ADH_100:
                {
                    return 1.0f;
                }
            case AdhLimitFlags.ADH_110:
                {
                    return 1.1f;
                }
            case AdhLimitFlags.ADH_120:
                {
                    return 1.2f;
                }
            default:
                {
                    return 1.2f;
                }
        }
    }

    /// <summary>
    /// NONE, ALL and combinations fall back to LowGrip, the same type as ADH_100.
    /// </summary>
    public static CarVisualManager.TyreProtectorGripType AdhLimitToProtectorType(AdhLimitFlags limit)
    {
        switch (limit)
        {
            case AdhLimitFlags.ADH_90:
                {
                    return CarVisualManager.TyreProtectorGripType.Worn;
                }
            case AdhLimitFlags.ADH_100:
                {
                    return CarVisualManager.TyreProtectorGripType.LowGrip;
                }
            case AdhLimitFlags.ADH_110:
                {
                    return CarVisualManager.TyreProtectorGripType.NormalGrip;
                }
            case AdhLimitFlags.ADH_120:
                {
                    return CarVisualManager.TyreProtectorGripType.HighestGrip;
                }
            default:
                {
                    return CarVisualManager.TyreProtectorGripType.LowGrip;
                }
        }
    }
}
