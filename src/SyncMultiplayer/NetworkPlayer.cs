/*
 * Represents one participant of a network game, local or remote: its Smartfox properties, filtered
 * nickname, minimap color, ping quality, points and the race car that stands for it. Remote cars
 * are built asynchronously by the car factory in NetworkSpawn and handed to AttachCar, which wires
 * the car to this player and places it at the start through Spawn. A UGC car built by
 * ConstructUGCCar can replace or pre-empt that load. Points setters mirror local scores into the
 * game's stats, and OnLeave tears everything down and marks the player dead so late car callbacks
 * discard their results.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Entities;
using SyncMultiplayer.Data;
using DB.Meta;
using System;
using PelvaLix.TuningStats;
using PelvaLix.GarageUI;
using CodeStage.AntiCheat.ObscuredTypes;

namespace SyncMultiplayer
{
    public class NetworkPlayer
    {
        /// <summary>
        /// Stored on PlayerProperties, so setting it writes through to that properties object.
        /// </summary>
        public GameOverlay.PlayerId PlayerId
        {
            get => PlayerProperties.PlayerID;
            set => PlayerProperties.PlayerID = value;
        }

        private const string CONFIG_STYLE_SYNC_NETWORK = "SyncNetwork";
        private const string CONFIG_STYLE_DEFAULT = "default";
        private const string CONFIG_STYLE_DEFAULT_NETWORK = "defaultnetwork";

        public byte SlotID;
        public int NetworkID;

        private SubroomInfo m_attachedRoom;
        /// <summary>
        /// Moving to another room removes this player from the old room's runtimePlayers and adds
        /// it to the new one's; assigning the same room does nothing, and null only detaches.
        /// </summary>
        public SubroomInfo attachedRoom
        {
            get
            {
                return m_attachedRoom;
            }
            set
            {
                if (m_attachedRoom == value)
                    return;

                if (m_attachedRoom != null)
                {
                    m_attachedRoom.runtimePlayers.Remove(this);
                }

                if (value != null)
                {
                    value.runtimePlayers.Add(this);
                }

                m_attachedRoom = value;
                // For the local player the car is refreshed from PlayerCarControl on every room
                // change and linked back to this player.
                if (IsLocal && PlayerCarControl.instance)
                {
                    userCar = PlayerCarControl.instance.car;
                    if (userCar)
                        userCar.networkPlayer = this;
                }
            }
        }

        /// <summary>
        /// Incremented by Restart for the local player; being a byte it wraps from 255 to 0.
        /// </summary>
        public byte spawnGeneration;

        public Color networkColor
        {
            get
            {
                return m_playerColor.color;
            }
        }

        private NetworkPlayerColor m_playerColor;
        public readonly Points points;
        /// <summary>
        /// Hysteresis flag over ping readings. While clear, each reading above maxPing counts
        /// toward raising it, and the flag sets once the count exceeds setToUp; while set, each
        /// reading below maxPing counts toward clearing it past setToDown. Readings equal to
        /// maxPing, or on the side the flag already reflects, leave the counter alone, so counted
        /// readings need not be consecutive.
        /// </summary>
        public class PingQualityFlag
        {
            public PingQualityFlag(int maxPing, int setToUp, int setToDown)
            {
                m_maxPing = maxPing;
                m_setToUp = setToUp;
                m_setToDown = setToDown;
            }

            public void SetPing(int ping)
            {
                if (ping > m_maxPing)
                {
                    if (!flag)
                    {
                        m_setCounter++;
                        // Example for (100, 2, 20): the third counted reading above 100 sets the
                        // flag, and it then takes 21 counted readings below 100 to clear it.
                        if (m_setCounter > m_setToUp)
                        {
                            flag = true;
                            m_setCounter = 0;
                        }
                    }
                }
                else if (ping < m_maxPing)
                {
                    if (flag)
                    {
                        m_setCounter++;
                        if (m_setCounter > m_setToDown)
                        {
                            flag = false;
                            m_setCounter = 0;
                        }
                    }
                }
            }

            public bool flag
            {
                get;
                private set;
            }

            private readonly int m_maxPing;
            private readonly int m_setToUp;
            private readonly int m_setToDown;
            private int m_setCounter = 0;
            private int m_lastPing = 0;
        }
        /// <summary>
        /// Score data for one player. Clear(false) resets only the per-run values (drift points,
        /// race progress and time); Clear(true) also resets raw drift, total and best points.
        /// </summary>
        public class Points
        {
            public Points(NetworkPlayer owner)
            {
                generation = 0;
                m_owner = owner;

                // Runs before the owner's IsLocal is assigned, so these initial zeros are not
                // mirrored into the game stats.
                Clear(true);
            }

            public void Clear(bool allData)
            {
                driftPoints = 0;
                raceProgress = 0;
                raceTime = 0f;
                if (allData)
                {
                    RAWDriftPoints = 0;
                    points = 0;
                    maxPoints = 0;
                }
            }

            private NetworkPlayer m_owner;

            public int generation;

            private ObscuredInt m_points;
            public int points
            {
                get
                {
                    return m_points;
                }
                // For the local player every assignment also overwrites the session total in the
                // game stats.
                set
                {
                    m_points = value;
                    if (m_owner.IsLocal)
                    {
                        m_owner.m_game.stats.pointsAll = value;
                    }
                }
            }

            private ObscuredInt m_maxPoints;
            public int maxPoints
            {
                get
                {
                    return m_maxPoints;
                }
                // The local player's best drift in the stats only ever rises: a lower value, such
                // as the zero written by Clear, leaves it unchanged.
                set
                {
                    m_maxPoints = value;
                    if (m_owner.IsLocal && m_maxPoints > m_owner.m_game.stats.pointsPerDrift)
                        m_owner.m_game.stats.pointsPerDrift = m_maxPoints;
                }
            }

            private ObscuredInt m_driftPoints;
            public int driftPoints
            {
                get
                {
                    return m_driftPoints;
                }
                set
                {
                    m_driftPoints = value;
                }
            }

            public int raceProgress;

            private ObscuredFloat m_raceTime;
            public float raceTime
            {
                get
                {
                    return m_raceTime.Get();
                }
                set
                {
                    m_raceTime.Set(value);
                }
            }

            private ObscuredInt m_RAWDriftPoints;
            public int RAWDriftPoints
            {
                get
                {
                    return m_RAWDriftPoints;
                }
                set
                {
                    m_RAWDriftPoints = value;
                }
            }
        }

        /// <summary>
        /// Hands out minimap colors from a static pool of indices into
        /// MinimapIconSettings.networkColors that all players share. Remote players take a random
        /// free index and give it back on Release; the local player, or a remote one when the pool
        /// is empty, gets gray and holds no index.
        /// </summary>
        public class NetworkPlayerColor
        {
            public Color color
            {
                get
                {
                    return m_selectedColor;
                }
            }

            public NetworkPlayerColor(bool isLocal)
            {
                Initialize();
                if (!isLocal && m_colorPool.Count > 0)
                {
                    int index = UnityEngine.Random.Range(0, m_colorPool.Count - 1);
                    m_color = m_colorPool[index];
                    m_colorPool.RemoveAt(index);
                    m_activeColors.Add((byte)m_color);
                    m_selectedColor = m_settings.networkColors[m_color];
                    return;
                }

                m_color = -1;
                m_selectedColor = Color.gray;
            }

            public void Release()
            {
                // Guarded on -1 so a repeated Release, or one for a gray player, cannot put an
                // index into the pool twice.
                if (m_color != -1)
                {
                    m_activeColors.Remove((byte)m_color);
                    m_colorPool.Add((byte)m_color);
                    m_color = -1;
                    m_selectedColor = Color.gray;
                }
            }

            private void Initialize()
            {
                // The pool is filled only once, on the first construction, with one index per
                // configured color.
                if (m_settings == null)
                {
                    m_settings = ScriptableSingleton<MinimapIconSettings>.instance;
                    for (byte i = 0; i < m_settings.networkColors.Length; i++)
                    {
                        m_colorPool.Add(i);
                    }
                }
            }

            private Color m_selectedColor;
            private int m_color = -1;
            private static List<byte> m_colorPool = new List<byte>();
            private static List<byte> m_activeColors = new List<byte>();
            private static MinimapIconSettings m_settings = null;
        }

        public SmartfoxPlayerProperties PlayerProperties
        {
            get;
            private set;
        }

        public RaceCar userCar
        {
            get;
            set;
        }

        public bool IsLocal
        {
            get;
            private set;
        }

        public PlayerCarFactory carFactory
        {
            get;
            private set;
        }

        public int Ping
        {
            get
            {
                return m_ping;
            }

            // Every reading feeds both quality flags before it is stored.
            set
            {
                m_badQualityPing.SetPing(value);
                m_veryBadQualityPing.SetPing(value);
                m_ping = value;
            }
        }

        public bool BadConnection
        {
            get
            {
                return m_badQualityPing.flag;
            }
        }

        public bool VeryBadConnection
        {
            get
            {
                return m_veryBadQualityPing.flag;
            }
        }

        public string collideGroup = "";
        public bool ugcCarReadyForConstruction;
        public Vector3 lastRecivedNetworkPosition;
        /// <summary>
        /// BadConnection rises after more than 2 counted readings over 100 and clears after more
        /// than 20 under it; VeryBadConnection uses 150 with 10 in both directions.
        /// </summary>
        private PingQualityFlag m_badQualityPing = new PingQualityFlag(100, 2, 20);
        private PingQualityFlag m_veryBadQualityPing = new PingQualityFlag(150, 10, 10);
        /// <summary>
        /// Pending UGC car, kept inactive until NetworkSpawn or the load callback attaches it.
        /// </summary>
        private RaceCar m_ugcCar = null;
        private int m_ping;
        private NetworkGame m_game;

        public NetworkPlayer(NetworkGame game, bool isLocal, SmartfoxPlayerProperties playerProperties)
        {
            m_game = game;
            points = new Points(this);
            carFactory = DI.DependencyInjector.Resolve<PlayerCarFactory>();
            PlayerProperties = playerProperties;
            IsLocal = isLocal;
            m_playerColor = new NetworkPlayerColor(isLocal);

            if (isLocal && PlayerCarControl.instance)
            {
                userCar = PlayerCarControl.instance.car;
            }

            m_originalNickName = playerProperties.Name;

            // Empty names skip filtering and leave the filtered names null. UpdateFilteredName is
            // applied to the text returned now and also passed to the filter manager as its
            // callback.
            if (!string.IsNullOrEmpty(m_originalNickName))
            {
                UpdateFilteredName(GameOverlay.Overlay.filterTextManager.GetFilteredCachedText(
                    GameOverlay.TextFilterType.Nickname, PlayerProperties.PlayerID.platform, PlayerProperties.Name,
                    UpdateFilteredName));
            }
        }

        public Action<NetworkPlayer> OnCarAttached;
        public string OriginaNickName => m_originalNickName;
        public string FilteredNickName => m_filteredName;
        public string FilteredNickNameWithPlatformIcon => m_filteredNameWithPlatformIcon;

        private bool m_dead;
        private string m_originalNickName;
        private string m_filteredName;
        private string m_filteredNameWithPlatformIcon;

        /// <summary>
        /// Converts the filtered name's color codes to rich text, appends the platform icon tag,
        /// and pushes the result to the car's nickname label and to the attached room.
        /// </summary>
        private void UpdateFilteredName(string rawFilteredName)
        {
            m_filteredName = rawFilteredName.ConvertNGUIColorToRich();
            m_filteredNameWithPlatformIcon = m_filteredName + UIUtils.GetPlatfomIconTagIfNeed(PlayerId.platform);

            if (userCar != null)
            {
                userCar.UpdateNickName(m_filteredNameWithPlatformIcon);
            }

            if (attachedRoom != null)
            {
                attachedRoom.UpdatePlayerNickName(this);
            }
        }

        public bool IsMasterClient;

        public void NetworkSpawn()
        {
            // A waiting UGC car takes precedence and is attached at once without any loading.
            if (m_ugcCar != null)
            {
                AttachCar(m_ugcCar);
                m_ugcCar = null;
                return;
            }

            int carId = PlayerProperties.CarId;
            _ = PlayerProperties.ProfileId;
            int skinId = PlayerProperties.SwapId;
            var visualSettings = PlayerProperties.VisualSettings;
            var profile = PlayerProperties.Profile;
            PlayerCar pcm = NetworkController.InstanceGame.baseModel.GetById<PlayerCar>(carId);
            // Unknown, disabled or force-disabled cars fall back to car id 1 with no profile and a
            // copy of the visual settings stripped of parts, so the properties' own settings
            // object is left untouched.
            if (pcm == null || !pcm.enabled || pcm.forcedDisable)
            {
                carId = 1;
                if (visualSettings != null)
                {
                    visualSettings = visualSettings.Copy();
                    visualSettings.parts.Clear();
                    visualSettings.networkparts.Clear();
                }

                profile = null;
            }

            // m_carLoader stays non-null until the callback runs, which is what IsCarLoading
            // reports.
            m_carLoader = TimeController.RunCoroutine(carFactory.CreateNetworkRaceCar(
                                         this, carId,
                                         profile,
                                         skinId,
                                         visualSettings, (RaceCar car) =>
                                         {
                                             m_carLoader = null;
                                             // A UGC car that arrived during the load replaces the
                                             // freshly built car, which is destroyed.
                                             if (m_ugcCar != null)
                                             {
                                                 UnityEngine.Object.Destroy(car.gameObject);
                                                 car = m_ugcCar;
                                             }

                                             AttachCar(car);
                                             m_ugcCar = null;
                                         }
                                     ));
        }

        /// <summary>
        /// Replaces any current car, destroying its object. For a remote player that has already
        /// left, the new car is destroyed too and the result is false; otherwise the car takes this
        /// player's color, nickname label and gearbox settings, is placed at the default start by
        /// Spawn(null), and OnCarAttached fires.
        /// </summary>
        private bool AttachCar(RaceCar car)
        {
            if (userCar != null)
            {
                UnityEngine.Object.Destroy(userCar.gameObject);
                userCar = null;
            }
            userCar = car;

            if (userCar != null)
            {
                if (m_dead && !IsLocal)
                {
                    UnityEngine.Object.Destroy(userCar.gameObject);
                    userCar = null;
                }
                else
                {
                    userCar.networkColor = networkColor;
                    userCar.networkPlayer = this;
                    userCar.SpawnNickNameUIPrefab(FilteredNickNameWithPlatformIcon);
                    Spawn(null);
                    userCar.pelvaLix.gearShifting = PelvaLix.GearShiftType.PaddleSemiAutomatic;
                    userCar.pelvaLix.autoClutch = false;
                    // Non-null here only when the car being attached is the UGC car, since both
                    // callers clear m_ugcCar after this call; its first root child named skeleton
                    // is removed.
                    if (m_ugcCar != null)
                    {
                        foreach (Transform tr in userCar.carModel.skeleton.root)
                        {
                            if (string.Equals(tr.name, "skeleton", System.StringComparison.OrdinalIgnoreCase))
                            {
                                UnityEngine.Object.Destroy(tr.gameObject);
                                break;
                            }
                        }
                    }

                    OnCarAttached.SafeCall(this);
                    return true;
                }
            }

            return false;
        }

        private IEnumerator m_carLoader = null;
        public bool IsCarLoading()
        {
            return m_carLoader != null;
        }

        public void ConstructUGCCar()
        {
            // The ready flag is cleared even when the player is dead; the built car is delivered
            // to GrabUGCCar.
            ugcCarReadyForConstruction = false;
            if (m_dead)
                return;
            int carId = PlayerProperties.CarId;
            _ = PlayerProperties.ProfileId;
            int skinId = PlayerProperties.SwapId;
            var visualSettings = PlayerProperties.VisualSettings;
            var profile = PlayerProperties.Profile;

            TimeController.RunCoroutine(carFactory.CreateNetworkRaceCar(
            this, carId,
            profile,
            skinId,
            visualSettings.Copy(), GrabUGCCar));
        }

        private void GrabUGCCar(RaceCar car)
        {
            // Only the newest UGC car is kept; an older pending one is destroyed.
            if (m_ugcCar != null)
                UnityEngine.Object.Destroy(m_ugcCar.gameObject);
            m_ugcCar = null;
            if (m_dead)
            {
                UnityEngine.Object.Destroy(car.gameObject);
                return;
            }

            // During a normal load the car is parked inactive and the load callback swaps it in.
            if (IsCarLoading())
            {
                m_ugcCar = car;
                m_ugcCar.gameObject.SetActive(false);
                return;
            }

            m_ugcCar = car;
            m_ugcCar.gameObject.SetActive(false);

            // Otherwise the current car is destroyed, after moving the camera to the parked car if
            // it was following the old one, and the next NetworkSpawn attaches the parked car.
            if (userCar != null)
            {
                if (CameraSwitch.instance.GetCar() == userCar)
                {
                    CameraSwitch.instance.SetCar(m_ugcCar, false);
                }
                UnityEngine.Object.Destroy(userCar.gameObject);
                userCar = null;
            }
        }

        /// <summary>
        /// Places the car at the named start and, for the local player in a
        /// SyncNetFreerideRaceModeState, increments spawnGeneration and resets the mode state and
        /// per-run points while keeping the totals.
        /// </summary>
        public NetworkSubraceDescriptor.Descriptor Restart(string startName, int position, bool center, bool oddShift, bool isLeader = true, bool resetStatsEvents = true)
        {
            var netDescriptor = Spawn(startName, position, center, oddShift, isLeader);
            if (IsLocal && PlayerCarControl.instance)
            {
                spawnGeneration++;
                var state = States.mainCurrent as SyncNetFreerideRaceModeState;
                if (state)
                {
                    state.Reset(false, resetStatsEvents);
                    state.ResetPoints();
                    points.Clear(false);
                    state.driftController.allowRepeatDrift = false;
                }
            }

            return netDescriptor;
        }

        /// <summary>
        /// Activates the default network checkpoints config, or the plain default when that one is
        /// not found.
        /// </summary>
        public void FlushMapToDefault()
        {
            var CC = ConfigurationManager.instance;
            if (!CC)
            {
                return;
            }

            var data = CC.GetAndActivateData<CheckpointsData>(CONFIG_STYLE_DEFAULT_NETWORK);
            if (data == null)
            {
                CC.GetAndActivateData<CheckpointsData>(CONFIG_STYLE_DEFAULT);
            }
        }

        /// <summary>
        /// Chooses which checkpoints config to activate. An attached room in a state before point1
        /// keeps a current config of its own point name; with no name given, a room at fill1 or
        /// later supplies its point name. A name equal to the current one, or a room at drift or
        /// later, changes nothing, and with no name at all the defaults are restored.
        /// </summary>
        public void ShowMap(string name = "")
        {
            var CC = ConfigurationManager.instance;
            if (!CC)
            {
                return;
            }

            var curr = CC.lastNetworkPoint != null ? CC.lastNetworkPoint.name : null;

            if (attachedRoom != null)
            {
                if (!string.IsNullOrEmpty(curr)
                    && attachedRoom.state < SubroomState.point1 && attachedRoom.pointName.Equals(curr))
                {
                    return;
                }

                if (string.IsNullOrEmpty(name) && attachedRoom.state >= SubroomState.fill1)
                {
                    name = attachedRoom.pointName;
                }
            }

            if (!string.IsNullOrEmpty(name))
            {
                if (!string.IsNullOrEmpty(curr) && curr.Equals(name))
                { /* no need to update */
                    return;
                }

                if (attachedRoom != null && attachedRoom.state >= SubroomState.drift)
                    return;

                var data = CC.GetAndActivateNetworkData<CheckpointsData>(name);
            }
            else
            {
                FlushMapToDefault();
            }
        }

        /// <summary>
        /// Returns null when there is no car (a remote player without one, or a local player whose
        /// controller has none) or no ConfigurationManager. Falls back to the first CheckpointsData
        /// when the named start is not found, and returns the last network point's descriptor or
        /// the default one.
        /// </summary>
        private NetworkSubraceDescriptor.Descriptor Spawn(string startName, int position = 0, bool center = true, bool oddShift = false, bool isLeader = true)
        {
            if (userCar == null)
            {
                if (IsLocal)
                {
                    userCar = PlayerCarControl.instance.car;
                    if (userCar == null)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }

            var CC = ConfigurationManager.instance;
            if (!CC)
            {
                return null;
            }

            CheckpointsData data;
            data = CC.GetAndActivateNetworkData<CheckpointsData>(startName, isLeader);
            if (data == null)
            {
                data = CC.GetDataByType<CheckpointsData>();
            }

            var nsd = CC.lastNetworkPoint ? CC.lastNetworkPoint.GetComponentInChildren<NetworkSubraceDescriptor>() : null;
            var netDescriptor = nsd == null ? NetworkSubraceDescriptor.GetDefault() : nsd.descriptor;

            var sl = data.GetStartLine();
            if (TrackLayout.Track.instance)
            {
                const float fillDistance = 8f;
                var spline = TrackLayout.Track.instance.centerLine;
                spline.ProjectPoint(sl.transform.position, out float distance, out float _);
                // Cars are placed in pairs, so positions 2 and 3 share row 1. The distance behind
                // the start is the car's front bound plus 8 units per row plus a gap of 1, or 5
                // for even positions with oddShift; e.g. position 3 gives max.z + 8 + 1, and
                // position 2 with oddShift gives max.z + 8 + 5.
                int realPosition = position / 2;

                float oddShiftDist = -1;
                if (oddShift && position % 2 == 0)
                    oddShiftDist = -5;
                var currentDistance = userCar.pelvaLix.bounds.max.z + fillDistance * realPosition - oddShiftDist;

                var proessDistance = distance - currentDistance;

                // Samples the center line that far before the start line; the first out value is
                // used as the spawn position.
                spline.SamplePoint(proessDistance, out Vector3 normal, out Vector3 tangent);
                tangent = tangent.normalized;

                var slPos = sl.transform.position;
                var slDot = Vector3.Dot(normal - slPos, -tangent);
                // If the sampled point is not the expected distance behind the start line along
                // the tangent, within 0.1, the position is instead taken on a straight line back
                // from the start's spline point and projected onto the spline.
                if (Mathf.Abs(currentDistance - slDot) > 0.1f)
                {
                    spline.SamplePoint(distance, out slPos, out Vector3 fTangent);
                    fTangent = fTangent.normalized;
                    normal = slPos - fTangent * currentDistance;
                    spline.ProjectPoint(normal, out normal, out tangent);
                    tangent = tangent.normalized;
                }

                // Off-center placement shifts sideways along the tangent's horizontal
                // perpendicular: odd positions by 1.5 to one side, even ones by 2.25 to the other,
                // for a level unit tangent.
                if (!center)
                {
                    tangent = new Vector3(-tangent.z, tangent.y, tangent.x) * (1.5f);
                    if (position % 2 == 0)
                    {
                        tangent = -tangent * 1.5f;
                    }

                    normal = normal + tangent;
                }

                var _ttr = userCar.getTransform;
                _ttr.rotation = sl.transform.rotation;
                _ttr.position = normal;

            }
            else
            {
                // Without a track layout the car is put behind the start line by its front length
                // plus one unit, facing the line's direction.
                var _ttr = userCar.getTransform;
                _ttr.rotation = sl.transform.rotation;
                _ttr.position = sl.transform.position - _ttr.forward * (userCar.lengthFront + 1);
            }

            userCar.AlignCarPositionAtSpawn(true);

            // Velocities are zeroed so the moved car does not keep its previous motion.
            userCar.getRigidbody.velocity = Vector3.zero;
            userCar.getRigidbody.angularVelocity = Vector3.zero;

            return netDescriptor;
        }

        /// <summary>
        /// Notifies the game systems, detaches from the room, returns the color to the pool and
        /// destroys a remote car. m_dead is set last and makes later NetworkSpawn callbacks,
        /// AttachCar and GrabUGCCar discard cars built for this player.
        /// </summary>
        public void OnLeave()
        {
            if (NetworkController.InstanceGame.systems)
            {
                NetworkController.InstanceGame.systems.DoPlayerLeave(this);
            }

            attachedRoom = null;
            if (m_playerColor != null)
                m_playerColor.Release();

            if (userCar != null && !IsLocal)
            {
                UnityEngine.Object.Destroy(userCar.gameObject);
                userCar = null;
            }

            m_dead = true;
        }
    }
}
