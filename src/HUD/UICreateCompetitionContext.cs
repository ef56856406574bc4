/*
 * Builds the room-creation form: switchers for mode, player count and track point. Extra rows for
 * tandem leader, XDS safe mode and XDS record are inserted or removed as mode and player count
 * change. Start first sorts the configuration's network nodes into per-mode track-point lists by
 * name prefix. It then offers the modes that the current Smartfox room's settings allow, or a
 * default set when there is no room. Changing the mode reloads the track points and player counts
 * and rebuilds the extra rows. Confirming hides the form, checks connection quality and builds
 * SubroomSettings from the rows currently present, then passes them to the race context to spawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Binding;
using Binding.Base;
using Binding.Elements;
using SyncMultiplayer;
using Sfs2X.Entities;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace HUD
{
    [RaycastBlocker]
    public class UICreateCompetitionContext : BaseBindingBehaviourTarget
    {
        /// <summary>
        /// This node-name prefix is compared against lower-cased names. It decides whether
        /// ClippingDuel is offered and which track points clipping nodes feed.
        /// </summary>
        private const string CLIPPING_CFG = "clipping";
        
        private ColorProperty m_colorIcon = new ColorProperty();
        private SpriteProperty m_configSprite = new SpriteProperty();
        private StringProperty m_description = new StringProperty();
        private ListProperty m_settings = new ListProperty();
        /// <summary>
        /// Track ids on which Tandem mode is not offered; each is compared with the current room's
        /// TrackID.
        /// </summary>
        private readonly int[] m_tracksTandemExceptions = {41};

        private SwitcherListElementData<SubroomMode> m_subroomModeSwitcher;
        private SwitcherListElementData<int> m_playersSwitcher;
        private SwitcherListElementData<bool> m_XDSCollideSwitcher;
        private SwitcherListElementData<bool> m_XDSRecordSwitcher;
        private SwitcherListElementData<SubroomFlags> m_tandemSwitcher;
        private SwitcherListElementData<string> m_configSwitcher;
        private UIRaceNetworkFreerideModeContext m_raceContext;

        /// <summary>
        /// This array is indexed by (int)SubroomMode, and each entry holds the configuration node
        /// names that can be chosen for that mode.
        /// </summary>
        private string[][] m_trackPoints;

        /// <summary>
        /// Init bindings and calculate data
        /// </summary>
        void Start()
        {
            // This must run before FillModeList, which reads m_trackPoints to decide whether the
            // XDS modes are offered.
            InitiateTrackPoints();

            m_subroomModeSwitcher = new SwitcherListElementData<SubroomMode>(x => LocalizationKeys.network_room_mode_.AddLocalized(x.ToString().ToLower()));
            m_playersSwitcher = new SwitcherListElementData<int>(x => $"{LocalizationKeys.network_race_player.Localized()} {x}");
            // In the collide switcher, true shows the safe-mode-on label; SpawnRoom sets
            // XDSCollide only when the value is false.
            m_XDSCollideSwitcher = new SwitcherListElementData<bool>(x => (x ? LocalizationKeys.xds_room_safemode_on : LocalizationKeys.xds_room_safemode_off).Localized());
            m_XDSRecordSwitcher = new SwitcherListElementData<bool>(x => (x ? LocalizationKeys.xds_room_record_on : LocalizationKeys.xds_room_record_off).Localized());
            m_configSwitcher = new SwitcherListElementData<string>();
            m_tandemSwitcher = new SwitcherListElementData<SubroomFlags>(x => LocalizationKeys.xds_room_.AddLocalized(x.ToString().ToLower()));

            // The value lists are fixed: safe mode off is listed first, record on is listed first,
            // and the leader options are random, creator and client.
            m_XDSCollideSwitcher.Init(new[] {false, true});
            m_XDSRecordSwitcher.Init(new[] {true, false});
            m_tandemSwitcher.Init(new[] {SubroomFlags.LeaderRandom, SubroomFlags.LeaderCreator, SubroomFlags.LeaderClient});

            // Only these three rows are permanent. The tandem and XDS rows are added and removed
            // by UpdateXDSOptions.
            m_settings.Add(m_subroomModeSwitcher);
            m_settings.Add(m_playersSwitcher);
            m_settings.Add(m_configSwitcher);

            // The handlers are attached before the mode list is filled, so a change raised while
            // filling reaches them.
            m_subroomModeSwitcher.onChanged += OnChangedMode;
            m_playersSwitcher.onChanged += OnChangedPlayersCount;

            FillModeList();
            m_settings.Selection(0, true);
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            if (m_raceContext == null)
            {
                m_raceContext = owner.Get<UIRaceNetworkFreerideModeContext>();
            }

            UIRaceHintsContext.ShowHints(owner, new[]
            {
                new ActionHintData { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = GameInput.ActionType.NavCancelBtnB,
                    action = NavCancelBtnB }, new ActionHintData { hint = LocalizationKeys.network_game_btn_create.Localized(),
                    type = GameInput.ActionType.NavSelectBtnA, action = NavSelectBtnA }
            });

            m_raceContext.SetBlockPlayerController(true);
        }

        protected override void OnDeactivate()
        {
            owner.Hide<UIRaceHintsContext>();
            m_raceContext.SetBlockPlayerController(false);
            base.OnDeactivate();
        }

        protected override bool OnEscape()
        {
            return true;
        }

        private void FillModeList()
        {
            // The mode list is built only once, and later calls return at once.
            if (!m_subroomModeSwitcher.isEmpty)
            {
                return;
            }

            Room currentRoom = NetworkController.InstanceGame.CurrentRoom;
            m_subroomModeSwitcher.Clear();
            var currentRoomOptions = currentRoom != null ? new SmartfoxRoomOptions(currentRoom) : null;
            // Without a current room, the default allows xds, challenge, time attack and
            // brotherhood.
            var isRoomSup = currentRoomOptions?.RoomSettings ?? (RoomSettings.xds | RoomSettings.challenge 
                            | RoomSettings.timeAttack | RoomSettings.brotherhood);
            if ((isRoomSup & RoomSettings.xds) > 0)
            {
                // TandemXDS is the only entry that stays empty when it has no matching nodes, so
                // this check is true only when xds-prefixed nodes exist. In that case TandemXDS
                // and XDS are offered, and Tandem too unless the track is excepted.
                if (m_trackPoints[(int)SubroomMode.TandemXDS].Length > 0)
                {
                    m_subroomModeSwitcher.Add(SubroomMode.TandemXDS);
                    m_subroomModeSwitcher.Add(SubroomMode.XDS);
                    
                    if (!CheckIsNeedSkipTandem(currentRoomOptions))
                    {
                        m_subroomModeSwitcher.Add(SubroomMode.Tandem);
                    }  
                }
                
                if (IsClippingConfigExists())
                {
                    m_subroomModeSwitcher.Add(SubroomMode.ClippingDuel);  
                }
            }
            
            // ShowTrack depends only on the ChampionshipMode console flag, not on the room
            // settings.
            if (GameConsole.Bool["ChampionshipMode"])
            {
                m_subroomModeSwitcher.Add(SubroomMode.ShowTrack);
            }

            if ((isRoomSup & RoomSettings.challenge) > 0)
            {
                m_subroomModeSwitcher.Add(SubroomMode.Challenge);
            }

            if ((isRoomSup & RoomSettings.timeAttack) > 0)
            {
                m_subroomModeSwitcher.Add(SubroomMode.TimeAttack);
            }
            
            m_subroomModeSwitcher.Validate();
        }

        private bool CheckIsNeedSkipTandem(SmartfoxRoomOptions currentSettings)
        {
            // Outside a room, Tandem is never skipped.
            if (currentSettings == null)
                return false;

            // For example, a room on track 41 does not offer Tandem.
            return Array.Exists(m_tracksTandemExceptions, trackId => trackId == currentSettings.TrackID);
        }

        private bool IsClippingConfigExists()
        {
            // The result is false when the configuration manager or its node list is missing.
            // Otherwise it is true when any node starts with "clipping" ignoring case, for example
            // "Clipping_A".
            var config = ConfigurationManager.instance;
            if (config == null)
            {
                return false;
            }

            var nodes = config.GetAllNetworkNodes();
            if (nodes == null)
            {
                return false;
            }

            return nodes.Exists(p => p.ToLower().StartsWith(CLIPPING_CFG));
        }
        
        /// <summary>
        /// Add track list of current mode
        /// </summary>
        private void FillPointsData(SubroomMode mode)
        {
            // The track-point choices are replaced with the list precomputed for this mode in
            // InitiateTrackPoints.
            m_configSwitcher.Init(m_trackPoints[(int) mode]);
        }


        private void RebuildingPlayersSize(SubroomMode mode)
        {
            // ShowTrack allows only 1 player. Other modes allow 1 player only if self-challenge is
            // allowed, always allow 2, and allow 3 and 4 unless limited to two. A mode with
            // neither restriction yields 1, 2, 3, 4.
            var players = new System.Collections.Generic.List<int>(4);

            if (mode == SubroomMode.ShowTrack)
            {
                players.Add(1);
            }
            else
            {
                if (mode.AllowedSelfChallenge())
                {
                    players.Add(1);
                }

                players.Add(2);

                if (!mode.DisableMoreTwoChallenge())
                {
                    players.Add(3);
                    players.Add(4);
                }
            }

            m_playersSwitcher.Init(players);

            // The largest allowed count is preselected, for example 4 from {1, 2, 3, 4}.
            m_playersSwitcher.index = players.Count - 1;
        }

        /// <summary>
        /// On change Mode Event
        /// </summary>
        private void OnChangedMode()
        {
            // The player counts are rebuilt before UpdateXDSOptions, because the optional rows
            // depend on the selected count.
            FillPointsData(m_subroomModeSwitcher.item);
            RebuildingPlayersSize(m_subroomModeSwitcher.item);
            m_description.value = LocalizationKeys.room_desc_.AddLocalized(m_subroomModeSwitcher.item.ToString().ToLower());

            // The icon changes only when an atlas is assigned; otherwise the previous sprite
            // stays.
            if (m_raceContext.subroomModeIcons)
            {
                m_configSprite.value = m_raceContext.subroomModeIcons.GetSprite(m_subroomModeSwitcher.item.ToString());
            }

            m_colorIcon.value = UIRaceNetworkModeContext.subroomColor[m_subroomModeSwitcher.item];

            UpdateXDSOptions(m_subroomModeSwitcher.item);
        }

        /// <summary>
        /// On change Player count Event
        /// </summary>
        private void OnChangedPlayersCount()
        {
            // Only the tandem modes have rows that depend on the player count.
            if (m_subroomModeSwitcher.item == SubroomMode.TandemXDS || m_subroomModeSwitcher.item == SubroomMode.Tandem)
            {
                UpdateXDSOptions(m_subroomModeSwitcher.item);
            }
        }

        /// <summary>
        /// On change mode event
        /// </summary>
        /// <param name="mode">SubroomMode type</param>
        private void UpdateXDSOptions(SubroomMode mode)
        {
            // All three optional rows are removed and then re-added, so rows from the previous
            // mode or count never remain.
            m_settings.Remove(m_XDSCollideSwitcher);
            m_settings.Remove(m_XDSRecordSwitcher);
            m_settings.Remove(m_tandemSwitcher);

            // The leader choice appears for Tandem and TandemXDS only when more than one player is
            // selected.
            if ((mode == SubroomMode.TandemXDS || mode == SubroomMode.Tandem) && m_playersSwitcher.item > 1)
            {
                m_settings.Add(m_tandemSwitcher);
            }

            // In TandemXDS, two or more players get the safe-mode row and a single player gets the
            // record row. With 1 player only record is shown; with 3 players, leader and safe mode
            // are shown.
            if (mode == SubroomMode.TandemXDS)
            {
                if (m_playersSwitcher.item > 1)
                {
                    m_settings.Add(m_XDSCollideSwitcher);
                }
                else if (m_playersSwitcher.item == 1)
                {
                    m_settings.Add(m_XDSRecordSwitcher);
                }
            }
        }

        //Nav events

        public void NavCancelBtnB()
        {
            Hide();
        }
        
        public void NavSelectBtnA()
        {
            // The form is hidden first, so it closes whether or not the room can be created.
            Hide();
            
            if (UIRaceNetworkModeContext.VeryBadConnectionCheck(m_subroomModeSwitcher.item))
            {
                GUICommonGodVoice.ShowText(LocalizationKeys.xds_cant_create_badconnection.Localized(), 3f);
                return;
            }

            SpawnRoom();
        }

        private void SpawnRoom()
        {
            var settings = new SubroomSettings
            {
                subroomMode = m_subroomModeSwitcher.item,
                pointName = m_configSwitcher.item,
                playersCount = m_playersSwitcher.item,
                xdsFlags = SubroomFlags.None
            };

            // Only rows present in the list contribute, so a hidden row's leftover value is
            // ignored. Safe mode off sets XDSCollide. For example, TandemXDS with 2 players, safe
            // mode off and leader creator gives XDSCollide | LeaderCreator.
            if (m_settings.IndexOf(m_XDSCollideSwitcher) >= 0 && !m_XDSCollideSwitcher.item)
            {
                settings.xdsFlags |= SubroomFlags.XDSCollide;
            }

            // Record is present only for single-player TandemXDS, and XDSRecord is set when record
            // is on.
            if (m_settings.IndexOf(m_XDSRecordSwitcher) >= 0 && m_XDSRecordSwitcher.item)
            {
                settings.xdsFlags |= SubroomFlags.XDSRecord;
            }

            if (m_settings.IndexOf(m_tandemSwitcher) >= 0)
            {
                // The chosen leader value is itself a SubroomFlags member and is OR-ed in
                // directly.
                settings.xdsFlags |= m_tandemSwitcher.item;
            }

            m_raceContext.SpawnRoom(settings);
        }

        [GameHotkey(GameInput.ActionType.NavDown)]
        public void NavDown()
        {
            m_settings.Selection(m_settings.GetSelectedIndex() + 1, true);
        }

        [GameHotkey(GameInput.ActionType.NavUp)]
        public void NavUp()
        {
            m_settings.Selection(m_settings.GetSelectedIndex() - 1, true);
        }

        private void InitiateTrackPoints()
        {
            // typeCount is the largest enum value taken as a byte, plus one, so any mode's int
            // value can index the arrays. Values 0 to 7 give 8 slots.
            SubroomMode[] modes = Enum.GetValues(typeof(SubroomMode)) as SubroomMode[];
            int typeCount = 0;

            foreach (var mode in modes)
            {
                if ((byte) mode > typeCount)
                {
                    typeCount = (byte) mode;
                }
            }

            typeCount++;

            m_trackPoints = new string[typeCount][];

            var undefinedPoints = new System.Collections.Generic.List<string>();
            var tmpTrackPoints = new System.Collections.Generic.List<string>[typeCount];

            for (int i = 0; i < typeCount; ++i)
            {
                tmpTrackPoints[i] = new List<string>();
            }

            var config = ConfigurationManager.instance;

            // Without a configuration manager, every per-mode list stays empty and only the
            // fallback is used.
            if (config)
            {
                foreach (var node in config.GetAllNetworkNodes())
                {
                    // Every node can be chosen for ShowTrack, whatever its prefix.
                    tmpTrackPoints[(int)SubroomMode.ShowTrack].Add(node);

                    var lowerNode = node.ToLower();
                    // The prefixes are checked in order, and the first match wins. Xds nodes feed
                    // both TandemXDS and XDS, clipping nodes feed ClippingDuel and Tandem, and
                    // nodes with no known prefix are collected as undefined.
                    if (lowerNode.StartsWith("drift"))
                    {
                        tmpTrackPoints[(int)SubroomMode.Challenge].Add(node);
                    }
                    else if (lowerNode.StartsWith("time"))
                    {
                        tmpTrackPoints[(int)SubroomMode.TimeAttack].Add(node);
                    }
                    else if (lowerNode.StartsWith("xds"))
                    {
                        tmpTrackPoints[(int)SubroomMode.TandemXDS].Add(node);
                        tmpTrackPoints[(int)SubroomMode.XDS].Add(node);
                    }
                    else if (lowerNode.StartsWith("tandem"))
                    {
                        tmpTrackPoints[(int)SubroomMode.Tandem].Add(node);
                    }
                    else if (lowerNode.StartsWith(CLIPPING_CFG))
                    {
                        tmpTrackPoints[(int)SubroomMode.ClippingDuel].Add(node);
                        tmpTrackPoints[(int)SubroomMode.Tandem].Add(node);
                    }
                    else
                    {
                        undefinedPoints.Add(node);
                    }
                }
            }

            // With no undefined nodes, a placeholder entry becomes the fallback. Otherwise the
            // undefined nodes are also offered for Challenge and TimeAttack.
            if (undefinedPoints.Count == 0)
            {
                undefinedPoints.Add("Error: have no data!");
            }
            else
            {
                for (int i = 0; i < typeCount; ++i)
                {
                    if (i == (int)SubroomMode.Challenge || i == (int)SubroomMode.TimeAttack)
                    {
                        tmpTrackPoints[i].AddRange(undefinedPoints);
                    }
                }
            }

            for (int i = 0; i < typeCount; ++i)
            {
                // Any mode left empty gets the fallback array, except TandemXDS. An empty
                // TandemXDS array is how FillModeList detects that no xds nodes exist.
                m_trackPoints[i] = tmpTrackPoints[i].Count == 0 && i != (int) SubroomMode.TandemXDS
                    ? undefinedPoints.ToArray()
                    : tmpTrackPoints[i].ToArray();
            }
        }
    }
}
