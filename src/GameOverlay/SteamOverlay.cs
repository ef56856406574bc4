/*
 * Connects the game to the Steam client and answers the game's platform queries through Steam:
 * identity, friends, user names, avatars, DLC ownership, screenshots, invites and auth tickets.
 * Init must succeed first. It caches the local SteamId, starts the auth ticket request, builds the
 * friend list and subscribes to persona, join-request and overlay events. Those events only fire
 * while Update keeps pumping SteamClient.RunCallbacks. User names flow into the m_nickNames cache
 * through SetUserName, fed by friend lookups and persona-change callbacks. DLC names come from the
 * m_dlcNames cache that UpdateDLCInfo rebuilds. Invites write a marker-prefixed room string that
 * ParseAutoJoinRoom later reads back from the command line or a join request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PelvaLix.Localization;
using GameInput;
using ModernMenu.UI;
using Rewired;
using Steamworks;
using Steamworks.Data;
using UnityEngine;
using Action = System.Action;

namespace GameOverlay
{
	public class SteamOverlay : IGameOverlay
	{
		public IPlayer player
		{
			get { return m_player; }
		}

		public SteamId SteamId
		{
			get { return m_cachedSteamId; }
		}

		public IUGCManager UGC
		{
			get { return m_ugcManager; }
		}

		public bool isShut { get; private set; }

		/// <summary>
		/// APP_ID is passed to the Steam restart check, to SteamClient.Init and to the store
		/// overlay. The DLC constants below are reached only through DlcCodeToAppId, apart from the
		/// direct season pass check.
		/// </summary>
		public const uint APP_ID = 635260;
		private const uint DLC_STEAM_ID_GOLD = 752450;
		private const uint DLC_STEAM_ID_TRIO = 752440;
		private const uint DLC_STEAM_ID_TIME_ATTACK = 858690;
		private const uint DLC_STEAM_ID_POWER = 769710;
		private const uint DLC_STEAM_ID_FREE_CONTENT = 776950;
		private const uint DLC_STEAM_ID_POLICE = 842050;
		private const uint DLC_STEAM_ID_ORIGINS = 906130;
		private const uint DLC_STEAM_ID_NEW_STYLE = 937630;
		private const uint DLC_STEAM_ID_NEW_STYLE2 = 967320;
		private const uint DLC_STEAM_ID_DRIFT_WAR = 998560;
		private const uint DLC_STEAM_ID_HALLOWEEN = 965040;
		private const uint DLC_STEAM_ID_CANYON_TRIP = 1112420;
		private const uint DLC_STEAM_ID_RUSSIAN_DRIFT_STYLE = 1112460;
		private const uint DLC_STEAM_ID_JAPAN_FEST = 1112470;
		private const uint DLC_STEAM_ID_AMERICAN_WAYS = 1159010;
		private const uint DLC_STEAM_ID_HALLOWEEN_VINYLS = 1178950;
		private const uint DLC_STEAM_ID_NEW_YEAR_STICKERS2020 = 1214350;
		private const uint DLC_STEAM_ID_STREET_CLASS_STICKERS_VINYLS = 1308680;
		private const uint DLC_STEAM_ID_PRO_DRIFT_STICKERS_VINYLS = 1308670;
		private const uint DLC_STEAM_ID_NIGHT_MODE = 1449350;
		private const uint DLC_STEAM_ID_SEASON_PASS = 1535220;
		private const uint DLC_STEAM_ID_STREET_TUNERS = 1786050;
		private const uint DLC_STEAM_ID_HIT_THE_WALL = 1901670;
		private const uint DLC_STEAM_ID_SAYAKA = 2096530;
        private const uint DLC_STEAM_ID_SWAPS = 2154970;

        /// <summary>
        /// Returned as-is by GetDLCName, because DlcCodeToAppId has no app id for this code, so
        /// there is nothing to look up.
        /// </summary>
        private const string SOUTH_AMERICA_DLC_NAME = "PelvaLix Drift Racing Online - South American Style";
        /// <summary>
        /// Marker placed before the room string in friend invites and searched for in launch
        /// parameters. Everything after it is treated as the room to join.
        /// </summary>
        private const string AUTO_JOIN_KEY = "-autoroom=";

        /// <summary>
        /// Set once in Init and stays zero until then. Update and IsReadyToStart-style checks rely
        /// on zero meaning Steam is not up.
        /// </summary>
        private SteamId m_cachedSteamId;

        /// <summary>
        /// Holds the first non-empty ticket received. Once it is set, ResolveAuthTicket returns
        /// immediately and reuses the stored hex string.
        /// </summary>
        private AuthTicket m_authTicket;
        private string m_authTicketStr;

        private readonly SteamPlayer m_player = new SteamPlayer();
        private readonly SteamUGCManager m_ugcManager = new SteamUGCManager();

        /// <summary>
        /// Cache of display names per player. SetUserName only raises the name-update event when
        /// the stored value actually changes.
        /// </summary>
        private readonly Dictionary<PlayerId, string> m_nickNames = new Dictionary<PlayerId, string>();
        /// <summary>
        /// Cleared and refilled by every UpdateDLCInfo call, so GetDLCName returns empty until that
        /// has run at least once.
        /// </summary>
        private readonly Dictionary<ulong, string> m_dlcNames = new Dictionary<ulong, string>();
		/// <summary>
		/// Unlike m_dlcNames, this set survives across UpdateDLCInfo calls. It is the baseline used
		/// to detect installs and uninstalls between calls.
		/// </summary>
		private readonly HashSet<ulong> m_knownDLCs = new HashSet<ulong>();

        public bool IsValidAge
        {
            get { return true; }
        }

        public ulong localUniqId
        {
            get { return (ulong)m_player.steamId; }
        }

        public List<IPlayer> friends { get; } = new List<IPlayer>();
        public bool NeedUpdatePatch => true;
        public bool IsFriendShowUGCAllowed => false;
        public bool DoneProcessingInvitation => true;
        public bool IsUserGeneratedContentRestricted => false;
        public bool IsUserShareContentRestricted => false;
        public bool IsCrossPlayRestricted => false;
        public bool IsCommunicationRestricted => false;
        public bool IsFriendVoiceCommunicationAllowed => true;
        public bool modLoaderFound { get; private set; }
        public System.Action<PlayerId, PlayerState> friendPresenceChangedAction { get; set; }
        
        /// <summary>
        /// Returns false, without touching the other state, when Steam asks for a restart or any
        /// step throws. DetectMods runs only after a fully successful setup.
        /// </summary>
        public bool Init()
        {
            try
            {
                // True means the process was not started through the Steam client, which will
                // relaunch it, so this instance should stop.
                if (SteamClient.RestartAppIfNecessary(APP_ID))
                {
                    GameLog.Print(AlertLevel.Error, "System", "Overlay not exist, restarting...");
                    return false;
                }

                SteamClient.Init(APP_ID, false);

                // Cached before ResolveAuthTicket and InitializeAvatars, because the avatar load
                // reads SteamId for the local player.
                m_cachedSteamId = SteamClient.SteamId;
                ResolveAuthTicket();

                ulong steamUserId = m_cachedSteamId;
                player.id = new PlayerId(UserPlatform.Id.Steam, steamUserId);
                InitializeAvatars();

                SteamFriends.OnPersonaStateChange += OnPersonaStateChange;
                SteamFriends.OnGameRichPresenceJoinRequested += OnGameRichPresenceJoinRequested;
                SteamFriends.OnGameOverlayActivated += OnGameOverlayActivated;

                // The command-line room is read once, at engine start, so a launch such as
                // "game.exe -autoroom=R1|eu" saves the invitation "R1|eu".
                GameEvents.OnGameEngineStart.Subscribe(GameEventFlag.OneCall, e =>
                {
                    string flag = ParseAutoJoinRoom(Environment.CommandLine);

                    if (!string.IsNullOrEmpty(flag))
                    {
                        SyncMultiplayer.NetworkController.SaveInvitation(flag, false);
                    }
                });

				CheckLegacyScreenshots();
				UpdateDLCInfo();
				m_ugcManager.Init(this);
            }
            catch (Exception e)
            {
                Debug.LogError($"Steam initialization failed: {e.Message}");
                return false;
            }

			DetectMods();
            return true;
        }

		public void Shutdown()
		{
			SteamClient.Shutdown();
			isShut = true;
		}

        /// <summary>
        /// Skipped while SteamId is still zero, so callbacks are pumped only after Init succeeded.
        /// Every event handler subscribed in Init depends on this being called regularly.
        /// </summary>
        public void Update()
        {
            if (SteamId != 0)
            {
                SteamClient.RunCallbacks();
                UGC.Update();
            }
		}

		public bool IsReadyToStart()
		{
			return m_player.steamId != 0;
		}

		public bool IsReadyToSync()
		{
			return true;
		}

		public bool IsSystemOverlayShowed()
        {
            return !Application.isEditor && SteamUtils.IsOverlayEnabled;
        }

        public UserPlatform.Id GetPlatform()
        {
            return UserPlatform.Id.Steam;
        }

        /// <summary>
        /// Hashes the string form of the player id and formats it as uppercase hexadecimal.
        /// </summary>
        public string GetUnicPlayerHashString()
        {
            return player.id.ToString().GetStableHashCode().ToString("X");
        }

        public string GetInitiateAttachErrorText()
        {
            return "Fatal error: can't init Steam. Try Restart...";
        }

        /// <summary>
        /// Coroutine that yields one frame at a time until the local player's Steam id is non-zero.
        /// It never ends if that id stays zero.
        /// </summary>
        public IEnumerator PrepareFirstPlayer()
        {
            while (m_player.steamId == 0)
                yield return null;
        }

        public bool IsContentInstalled(ulong contentId)
        {
            return m_ugcManager.IsPackageInstalled(contentId);
        }

        /// <summary>
        /// Diffs the currently installed DLC against m_knownDLCs and logs the changes. On the first
        /// call every installed DLC is reported as installed, because the set starts empty. Entries
        /// that are unavailable or have app id zero are ignored entirely, so they are neither named
        /// nor diffed.
        /// </summary>
        public void UpdateDLCInfo()
		{
			m_dlcNames.Clear();

			string addedList = string.Empty;
			string removedList = string.Empty;

			foreach (DlcInformation info in SteamApps.DlcInformation())
			{
				if (!info.Available || info.AppId == 0)
					continue;

				m_dlcNames[info.AppId] = info.Name;

				if (SteamApps.IsDlcInstalled(info.AppId))
				{
					if (!m_knownDLCs.Contains(info.AppId))
					{
						m_knownDLCs.Add(info.AppId);
						addedList += info.Name + ", ";
					}

					continue;
				}

				if (m_knownDLCs.Contains(info.AppId))
				{
					m_knownDLCs.Remove(info.AppId);
					removedList += info.Name + ", ";
				}
			}

			if (!string.IsNullOrEmpty(addedList))
			{
				// Strips the shared title prefix and the trailing separator. For example,
				// "<prefix>A, <prefix>B, " becomes "A, B".
				addedList = addedList.Replace("PelvaLix Drift Racing Online - ", "").TrimEnd(new[] { ',', ' ' });
				GameLog.Print(AlertLevel.Notify, "System", $"DLC installed: {addedList}");
			}

			if (!string.IsNullOrEmpty(removedList))
			{
				removedList = removedList.Replace("PelvaLix Drift Racing Online - ", "").TrimEnd(new[] { ',', ' ' });
				GameLog.Print(AlertLevel.Notify, "System", $"DLC uninstalled: {removedList}");
			}
		}
		
		/// <summary>
		/// Returns the Available flag of the first listed DLC whose app id matches. It returns
		/// false when the code maps to nothing listed.
		/// </summary>
		private bool IsDLCAvailable(DLCCode code)
		{
			uint appId = DlcCodeToAppId(code);

			foreach (DlcInformation info in SteamApps.DlcInformation())
			{
				if (info.AppId == appId)
					return info.Available;
			}

			return false;
		}

        /// <summary>
        /// A season pass owner counts as owning any other available DLC, but free content and the
        /// default code are excluded from that shortcut. Two codes always report installed.
        /// Everything else falls through to a direct Steam check on the mapped app id, which is 0
        /// for unmapped codes.
        /// </summary>
        public bool IsDLCInstalled(DLCCode code)
        {
			if (code != DLCCode.FreeContent && code != default(DLCCode) && 
				IsSeasonPassInstalled() && IsDLCAvailable(code))
			{
				return true;
			}

			switch (code)
            {
                case DLCCode.RuntimeDLC:
                case DLCCode.SouthAmericaStyle:
                    return true;
			}

            return SteamApps.IsDlcInstalled(DlcCodeToAppId(code));
        }

		private static bool IsSeasonPassInstalled()
		{
			return SteamApps.IsDlcInstalled(DLC_STEAM_ID_SEASON_PASS);
		}

		/// <summary>
		/// Unmapped codes (app id 0) and the free content DLC open nothing.
		/// </summary>
		public void ShowBuyDLCPage(DLCCode code)
        {
            uint appId = DlcCodeToAppId(code);

            if (appId == 0 || appId == DLC_STEAM_ID_FREE_CONTENT)
                return;

            SteamFriends.OpenStoreOverlay(appId);
        }

        /// <summary>
        /// Any exception yields an empty string rather than propagating. A known name is wrapped as
        /// DLC "name", and an unknown or unloaded one becomes empty.
        /// </summary>
        public string GetDLCName(DLCCode code)
        {
            if (code == DLCCode.SouthAmericaStyle)
                return SOUTH_AMERICA_DLC_NAME;

            try
            {
                uint appId = DlcCodeToAppId(code);

                if (appId == 0)
                    return string.Empty;

                string dlcName = TryGetDlcName(appId);
                return string.IsNullOrEmpty(dlcName) ? string.Empty : ("DLC \"" + dlcName + "\"");
            }
            catch
            {
                return string.Empty;
            }
        }

        private string TryGetDlcName(uint appID)
        {
            string name;

            if (!m_dlcNames.TryGetValue(appID, out name))
                name = string.Empty;

            return name;
        }

        /// <summary>
        /// Removes the shared title prefix from the wrapped name, so DLC "&lt;prefix&gt;Trio"
        /// becomes DLC "Trio". An empty name stays empty.
        /// </summary>
        public string GetDLCShortName(DLCCode code)
        {
            return GetDLCName(code).Replace("PelvaLix Drift Racing Online - ", "");
        }

        /// <summary>
        /// Already-cached ids are skipped. Steam ids are resolved from the friend list first.
        /// Otherwise a name-only request is made: false means the data is already local, so the
        /// name is read at once. True means the name arrives later through OnPersonaStateChange,
        /// which calls SetUserName.
        /// </summary>
        public void RequestUserName(PlayerId id)
        {
            if (m_nickNames.ContainsKey(id))
                return;

            if (id.platform == UserPlatform.Id.MyGames)
            {
                string name = UIChatContext.TryGetChatNickName(id);
                name = string.IsNullOrEmpty(name) ? "MyGames User" : name;
                SetUserName(id, name);
            }

            if (IsSupported(id))
            {
                foreach (Friend friend in SteamFriends.GetFriends())
                {
                    if (friend.Id == id.uid)
                    {
                        SetUserName(id, friend.Name);
                        return;
                    }
                }

                if (!SteamFriends.RequestUserInformation(id.uid, true))
                {
                    Friend user = new Friend(id.uid);
                    SetUserName(id, user.Name);
                }
            }
        }

        public void SetUserName(PlayerId id, string name)
        {
            string nickName;

            if (m_nickNames.TryGetValue(id, out nickName) && nickName == name)
                return;

            m_nickNames[id] = name;
            Overlay.OnUserNameUpdate.Invoke(new Overlay.UserInfo(id, name));
        }

        public string GetUserName(PlayerId id)
        {
            if (!m_nickNames.TryGetValue(id, out string userName))
                return "";

            return userName;
        }

        public bool IsSupported(PlayerId id)
        {
            return id.platform == UserPlatform.Id.Steam;
        }

        public void OnPhotoMode(bool isEnter)
        {
        }

		/// <summary>
		/// Coroutine: it captures, waits one frame, then flips the image vertically and packs it as
		/// tightly packed 8-bit RGB before handing it to Steam. The finally block destroys the
		/// texture even when the write throws.
		/// </summary>
		public IEnumerator ShareScreenshot(Func<Texture2D> screenCapture)
        {
			Texture2D texture = screenCapture();

			yield return null;

			if (texture != null)
			{
				try
				{
					texture = FlipTexture(texture);

					Color[] pixels = texture.GetPixels();
					// Three bytes per pixel with alpha dropped. For example, a 4x2 texture gives 8
					// pixels and 24 bytes.
					byte[] rgb = new byte[pixels.Length * 3];
					int i = 0;

					// The index i walks the byte array in steps of three while j walks the pixel
					// array. Channels are scaled and truncated, so 1.0 becomes 255 and 0.5 becomes
					// 127.
					for (int j = 0; i < rgb.Length; i += 3, j++)
					{
						rgb[i] = (byte)(pixels[j].r * 255);
						rgb[i + 1] = (byte)(pixels[j].g * 255);
						rgb[i + 2] = (byte)(pixels[j].b * 255);
					}

					SteamScreenshots.WriteScreenshot(rgb, texture.width, texture.height);
					Debug.Log("Screenshot saved");
				}
				finally
				{
					UnityEngine.Object.Destroy(texture);
				}
			}
		}

        public void SetPlayedWith(PlayerId id)
        {
            if (IsSupported(id))
                SteamFriends.SetPlayedWith(id.uid);
        }

        public void ShowLastPlayed()
        {
            SteamFriends.OpenOverlay("players");
        }

        public void ShowProfile(PlayerId id)
        {
            if (IsSupported(id))
                SteamFriends.OpenUserOverlay(id.uid, "steamid");
        }

        /// <summary>
        /// Requires a current room, otherwise it shows the failure message. Only ids found in the
        /// Steam friend list receive the invite.
        /// </summary>
        public void InviteFriend(PlayerId id)
        {
            if (!IsSupported(id))
                return;

            SyncMultiplayer.NetworkGame game = SyncMultiplayer.NetworkController.InstanceGame;

            if (game.CurrentRoom == null)
            {
                GUICommonGodVoice.ShowText(LocalizationKeys.god_voice_failed_invite.Localized());
                return;
            }

            // A Friend with id 0 marks "not found" after the search loop.
            Friend friend = new Friend(0);

            foreach (Friend player in SteamFriends.GetFriends())
            {
                if (player.Id == id.uid)
                {
                    friend = player;
                    break;
                }
            }

            if (friend.Id != 0)
            {
                // The connect string is the marker, the room name, "|" and the server. For room
                // "R1" on server "eu" this gives "-autoroom=R1|eu", which ParseAutoJoinRoom turns
                // back into "R1|eu".
                friend.InviteToGame(AUTO_JOIN_KEY + game.CurrentRoom.Name + "|" + WebConfigManager.GetCurrentServer());
                GUICommonGodVoice.ShowText(LocalizationKeys.god_voice_invite_sent.Localized());
            }
        }

        public bool IsFriend(PlayerId id)
        {
            return friends.Find(p => p.id == id) != null;
        }

        public bool IsBlockedUser(PlayerId id)
        {
            return false;
        }

        /// <summary>
        /// Coroutine that finishes only when ResolveAuthTicket calls its callback, which it does on
        /// every path, including failure.
        /// </summary>
        public IEnumerator GetAuthSessionTicket()
        {
            bool complete = false;

            ResolveAuthTicket(() => complete = true);

            yield return new WaitUntil(() => complete);
        }

        /// <summary>
        /// Empty both before any ticket arrives and while a new request is pending, because
        /// ResolveAuthTicket clears the string before awaiting.
        /// </summary>
        public bool IsSessionTicketValid()
        {
            return !string.IsNullOrEmpty(m_authTicketStr);
        }

        /// <summary>
        /// Non-Steam ids get the default avatar immediately. For Steam ids, a true result from
        /// RequestUserInformation means the data is still being fetched. The code then waits for
        /// the avatar-update event for this uid, unsubscribes and loads the avatar. Otherwise the
        /// avatar is loaded straight away.
        /// </summary>
        public void RequestUserAvatarAndName(PlayerId id, Action<PlayerId, string, Texture2D> result, AvatarSize avatarSize = AvatarSize.Small)
        {
            void ActionCallback(Texture2D texture)
            {
                result(id, GetUserName(id), texture);
            }

            if (IsSupported(id))
            {
                if (SteamFriends.RequestUserInformation(id.uid, false))
                {
                    uint avatarCallback = 0;

					// The subscription id is stored in a captured local, so the handler can remove
					// itself on the first matching event.
					avatarCallback = Overlay.OnUserAvatarUpdate.Subscribe(GameEventFlag.Global, e =>
                    {
                        if (e.userId.uid == id.uid)
                        {
                            Overlay.OnUserAvatarUpdate.Unsubscribe(avatarCallback);

                            var avatar = new SteamAvatar(id.uid, avatarSize);
                            avatar.Load(ActionCallback);
                        }
					});
				}
				else
				{
                    var avatar = new SteamAvatar(id.uid, avatarSize);
                    avatar.Load(texture =>
                    {
                        result(id, GetUserName(id), texture);
                    });
                }
            }
            else
            {
                result.Call(id, GetUserName(id), GameManager.instance.defaultAvatar);
            }
		}

		/// <summary>
		/// Adds the auth ticket and Steam user id to prms and returns the command name "login".
		/// Dictionary.Add throws if either key is already present, so prms must not already hold
		/// them.
		/// </summary>
		public string GetLoginCmd(Dictionary<string, string> prms)
		{
			prms.Add("authSessionTicket", m_authTicketStr);
			bool isDebug = false;
			prms.Add("steamUserId", isDebug ? string.Format("@steam_debug17_{0}", Overlay.playerId.uid) : Overlay.playerId.uid.ToString());
			return "login";
		}

		public void OnLoginError(Error error)
		{
		}

		public void TryEnterToMPZone(bool isAuthorized, Action approvedAction, Action<string> disabledAction)
        {
            TimeController.StartNow(CheckEnterToMP(approvedAction, disabledAction));
        }

        /// <summary>
        /// Coroutine with three gates in order: the internet check, then authorization, then a wait
        /// while authorization is still in progress. Only when all pass does it call
        /// approvedAction. A failure at any gate reports its message through disabledAction and
        /// stops.
        /// </summary>
        private IEnumerator CheckEnterToMP(Action approvedAction, Action<string> disabledAction)
        {
            bool inetCheckDone = false;
            bool inetAccessable = false;

            ConnectionUtils.IsInternetAccessAvailable((success) =>
            {
                inetAccessable = success;
                inetCheckDone = true;
            }, 5f, 15f);

            yield return new WaitUntil(() => inetCheckDone);

            if (!inetAccessable)
            {
                disabledAction.SafeCall(LocalizationKeys.no_internet_connection.Localized());
                yield break;
            }

            if (!GameSync.isAuthorized)
                yield return GameSync.Authorize(20);

            while (GameSync.isAuthorizationInProgress)
                yield return null;

            if (!GameSync.isAuthorized)
            {
                disabledAction.SafeCall(GetStateMessage(false));
                yield break;
            }

            approvedAction.SafeCall();
        }

        /// <summary>
        /// Because ConnectedToInternet always returns true, an authorized state always yields an
        /// empty message.
        /// </summary>
        public string GetStateMessage(bool isAuthorized)
        {
            if (!isAuthorized)
                return LocalizationKeys.sync_not_connect.Localized() + " " + LocalizationKeys.multiplayer_unavailable.Localized();

            return ConnectedToInternet() ? string.Empty : LocalizationKeys.no_internet_connection.Localized();
        }

        public bool ConnectedToInternet()
        {
			return true;
		}

		public void ShowUGCRestrictionDialog()
		{
		}

        public string GetRegion()
        {
            return Overlay.Region.Europe.ToString();
        }

        public void CheckOnlinePlayAbility()
        {
        }

        public bool IsNativePlatformController(Controller controller)
        {
            return true;
        }

        public void CheckSystemCrossPlatformAbility(Action<bool> isRestrictedCrossMpCallback)
        {
            isRestrictedCrossMpCallback.SafeCall(false);
        }

		public void ShowDLCList()
		{
			SteamFriends.OpenStoreOverlay(APP_ID);
		}

		public IStorageSystem CreateStorageSystem()
		{
			return new PCStorageSystem();
		}

		public IStatsWorker CreateStatsWorker()
		{
			return new SteamStatsWorker();
		}
		
		public IFilterTextManager CreateFilterTextManager()
		{
			return new EmptyFilterTextManager();
		}
		
		public IEnumerator TryFilterText(string nonFiltered, Action<string> callback)
		{
			callback.Call(nonFiltered);

			yield break;
		}

        /// <summary>
        /// Codes without a constant here, including the two always-installed ones, map to 0, which
        /// callers treat as "no app id".
        /// </summary>
        public static uint DlcCodeToAppId(DLCCode dlc)
        {
            if (dlc == DLCCode.Gold) return DLC_STEAM_ID_GOLD;
            if (dlc == DLCCode.Trio) return DLC_STEAM_ID_TRIO;
            if (dlc == DLCCode.TimeAttack) return DLC_STEAM_ID_TIME_ATTACK;
            if (dlc == DLCCode.Power) return DLC_STEAM_ID_POWER;
            if (dlc == DLCCode.FreeContent) return DLC_STEAM_ID_FREE_CONTENT;
            if (dlc == DLCCode.Police) return DLC_STEAM_ID_POLICE;
            if (dlc == DLCCode.Origins) return DLC_STEAM_ID_ORIGINS;
            if (dlc == DLCCode.NewStyle) return DLC_STEAM_ID_NEW_STYLE;
            if (dlc == DLCCode.NewStyle2) return DLC_STEAM_ID_NEW_STYLE2;
            if (dlc == DLCCode.DriftWar) return DLC_STEAM_ID_DRIFT_WAR;
            if (dlc == DLCCode.Halloween) return DLC_STEAM_ID_HALLOWEEN;
            if (dlc == DLCCode.CanyonTrip) return DLC_STEAM_ID_CANYON_TRIP;
            if (dlc == DLCCode.RussianDriftStyle) return DLC_STEAM_ID_RUSSIAN_DRIFT_STYLE;
            if (dlc == DLCCode.JapanFest) return DLC_STEAM_ID_JAPAN_FEST;
            if (dlc == DLCCode.AmericanWays) return DLC_STEAM_ID_AMERICAN_WAYS;
            if (dlc == DLCCode.HalloweenVinyls) return DLC_STEAM_ID_HALLOWEEN_VINYLS;
            if (dlc == DLCCode.NewYearStickers2020) return DLC_STEAM_ID_NEW_YEAR_STICKERS2020;
            if (dlc == DLCCode.StreetClassStickersVinyls) return DLC_STEAM_ID_STREET_CLASS_STICKERS_VINYLS;
            if (dlc == DLCCode.ProDriftStickersVinyls) return DLC_STEAM_ID_PRO_DRIFT_STICKERS_VINYLS;
            if (dlc == DLCCode.StreetTuners) return DLC_STEAM_ID_STREET_TUNERS;
            if (dlc == DLCCode.HitTheWall) return DLC_STEAM_ID_HIT_THE_WALL;
            if (dlc == DLCCode.SayakaS15) return DLC_STEAM_ID_SAYAKA;
            if (dlc == DLCCode.NightMode) return DLC_STEAM_ID_NIGHT_MODE;
            if (dlc == DLCCode.SeasonPass) return DLC_STEAM_ID_SEASON_PASS;
            if (dlc == DLCCode.Swaps) return DLC_STEAM_ID_SWAPS;

            return 0;
        }

        /// <summary>
        /// Runs asynchronously and calls onDone on every exit path, including a null or empty
        /// ticket. Only a ticket with data is cached, so a failed attempt lets the next call try
        /// again.
        /// </summary>
        private async void ResolveAuthTicket(Action onDone = null)
        {
            if (m_authTicket != null)
            {
                onDone.SafeCall();
                return;
            }

            m_authTicketStr = string.Empty;

            AuthTicket ticket = await SteamUser.GetAuthSessionTicketAsync(20);

            if (ticket == null)
            {
                onDone.SafeCall();
                return;
            }

            byte[] byteTicket = ticket.Data;

            if (byteTicket == null || byteTicket.Length == 0)
            {
                onDone.SafeCall();
                return;
            }

            m_authTicket = ticket;
            // Stored as lowercase hex, which is the form GetLoginCmd sends.
            m_authTicketStr = ByteArrayToHexString(byteTicket);
            onDone.SafeCall();
        }

        /// <summary>
        /// Loads the local large avatar and publishes it. Enabling invoke-on-subscribe mode lets
        /// handlers that subscribe later still receive this avatar. It then seeds the friends list
        /// from the current Steam friend list, with small avatars filled in whenever they finish
        /// loading.
        /// </summary>
        private void InitializeAvatars()
        {
            var avatarLarge = new SteamAvatar(SteamId, AvatarSize.Large);
            avatarLarge.Load(texture =>
            {
                player.avatar = texture;
                var info = new Overlay.AvatarInfo(player.id, texture);
                Overlay.OnPlayerAvatarDecoded.ActivateInvokeOnSubscribeMode(info);
                Overlay.OnPlayerAvatarDecoded.Invoke(info);
            });

            foreach (Friend steamFriend in SteamFriends.GetFriends())
            {
                var newFriend = new SteamFriend(steamFriend.Id);
                newFriend.nickName = steamFriend.Name;
                newFriend.state = ConvertPersonaState(steamFriend.State);

                var avatarSmall = new SteamAvatar(steamFriend.Id, AvatarSize.Small);

                avatarSmall.Load(texture =>
                {
                    newFriend.avatar = texture;
                });

                friends.Add(newFriend);
            }
        }

		/// <summary>
		/// Resolves the persona to the local player, a known friend, or neither. An unknown persona
		/// only gets its name recorded, and is added as a friend if the relationship is Friend. A
		/// known player gets name and state updated and the presence callback raised, and is
		/// dropped from friends if no longer a friend. For the local player that Remove finds
		/// nothing and does nothing.
		/// </summary>
		private void OnPersonaStateChange(Friend persona)
		{
			IPlayer player = null;

			if (persona.Id == SteamId)
			{
				player = m_player;
			}
			else
			{
				foreach (var friend in friends)
				{
					if (friend.id.uid == persona.Id)
					{
						player = friend;
						break;
					}
				}
			}

            var userId = new PlayerId(UserPlatform.Id.Steam, persona.Id);

            if (player == null)
			{
                SetUserName(userId, persona.Name);

                if (persona.Relationship == Relationship.Friend)
				{
					var friend = new SteamFriend(persona.Id);
					friend.nickName = persona.Name;
					friend.state = ConvertPersonaState(persona.State);

					var avatarSmall = new SteamAvatar(friend.steamId, AvatarSize.Small);

					avatarSmall.Load(texture =>
					{
						friend.avatar = texture;
					});

					friends.Add(friend);
				}

				return;
			}

            player.nickName = persona.Name;
            SetUserName(userId, persona.Name);

			player.state = ConvertPersonaState(persona.State);

            friendPresenceChangedAction.SafeCall(player.id, player.state); 

			if (persona.Relationship != Relationship.Friend)
			{
				friends.Remove(player);
			}
		}

        /// <summary>
        /// The connect string from a join request is parsed the same way as the command line, so
        /// "-autoroom=R1|eu" saves "R1|eu".
        /// </summary>
        private void OnGameRichPresenceJoinRequested(Friend friend, string connect)
        {
            SyncMultiplayer.NetworkController.SaveInvitation(ParseAutoJoinRoom(connect), false);
        }

		/// <summary>
		/// The overlay state event fires immediately, but the input flag changes only after a 0.1
		/// second delay.
		/// </summary>
		private void OnGameOverlayActivated(bool active)
		{
			TimeController.StartNow(DelayedOverlayStatusChange(active));
            GameEvents.OverlayStateChanged(active);
		}

		private IEnumerator DelayedOverlayStatusChange(bool isActive)
		{
			yield return new WaitForSeconds(0.1f);

			InputManager.steamOverlayActive = isActive;
		}

		/// <summary>
		/// Offline and Busy both map to Offline. Every other Steam state maps to Online.
		/// </summary>
		public static PlayerState ConvertPersonaState(FriendState state)
        {
            if (state == FriendState.Offline || state == FriendState.Busy)
            {
				return PlayerState.Offline;
			}

            return PlayerState.Online;
        }

        /// <summary>
        /// Returns everything after the first occurrence of the marker, up to the end of the
        /// string. An empty input or a missing marker gives an empty string.
        /// </summary>
        private static string ParseAutoJoinRoom(string launchParams)
        {
            if (string.IsNullOrEmpty(launchParams))
                return string.Empty;

            int flagIndex = launchParams.IndexOf(AUTO_JOIN_KEY, StringComparison.Ordinal);

            if (flagIndex < 0)
                return string.Empty;

            return launchParams.Substring(flagIndex + AUTO_JOIN_KEY.Length);
        }

        /// <summary>
        /// Moves each .jpg in the persistent data folder into the Steam screenshot library and then
        /// deletes the local file. The extension comparison is case-sensitive.
        /// </summary>
        private void CheckLegacyScreenshots()
        {
            var directory = new System.IO.DirectoryInfo(Application.persistentDataPath);

            foreach (var file in directory.GetFiles())
            {
                if (file.Extension == ".jpg")
                {
                    SteamScreenshots.AddScreenshot(file.FullName, null, 0, 0);
                    file.Delete();
                }
            }
        }

        /// <summary>
        /// Two lowercase hex digits per byte, so {0x0A, 0xFF} becomes "0aff".
        /// </summary>
        public static string ByteArrayToHexString(byte[] bArray)
        {
            var builder = new StringBuilder(bArray.Length * 2);

            foreach (var b in bArray)
            {
                builder.AppendFormat("{0:x2}", b);
            }

            return builder.ToString();
        }

		/// <summary>
		/// Uses reflection to read a public "Info" property if the component type has one. It
		/// returns that value's string form, or empty when the property or its value is missing.
		/// </summary>
		private static object GetModInfo(Component c)
        {
			System.Reflection.PropertyInfo prop = c.GetType().GetProperty("Info");
            if (prop != null)
            {
				var info = prop.GetValue(c, null);

				if (info != null)
				{
					return info.ToString();
				}
			}

            return string.Empty;
		}

		/// <summary>
		/// Records whether a mod loader folder exists in the working directory. It then lists every
		/// component on the named manager object, except its Transform, into the start-screen
		/// report.
		/// </summary>
		private void DetectMods()
		{
			try
			{
				modLoaderFound = Directory.Exists("BepInEx");
			}
			catch (Exception e)
			{
				Debug.LogError($"Unable to locate BepInEx loader directory, exception: {e}");
				modLoaderFound = false;
			}

			Debug.Log($"Mod loader found: {modLoaderFound}");

			var modsManager = GameObject.Find("BepInEx_Manager");

			if (modsManager == null)
			{
				Debug.Log($"No mods found");
				return;
			}

			var components = modsManager.GetComponents<Component>();
			
			// One is subtracted because every GameObject carries a Transform, which the loop below
			// skips.
			Debug.Log($" > Founded mods: {components.Length - 1}");
			string modsLog = $"Mods({components.Length - 1}):\n";

			foreach (var item in components)
			{
				if (item.GetType() == typeof(Transform))
					continue;
				
				Debug.Log($" >> Mod: {GetModInfo(item)} {item.GetType()}");
				modsLog += $"  {GetModInfo(item)}\n";
			}
			
			UIStartScreen.modsReport = modsLog;
		}

		/// <summary>
		/// Returns a new RGBA32 texture without mipmaps. Each pixel (x, y) goes to (x, height - 1 -
		/// y), so with height 4, row 0 goes to row 3 and row 3 to row 0. The original texture is
		/// left unchanged.
		/// </summary>
		public static Texture2D FlipTexture(Texture2D original)
		{
			if(original == null)
			{
				return null;
			}

			Texture2D flipped = new Texture2D(original.width, original.height, TextureFormat.RGBA32, false);

			int width = original.width;
			int height = original.height;
			
			for(int x = 0; x < width; x++)
			{
				for(int y = 0; y < height; y++)
				{    
					flipped.SetPixel(x, height - y - 1, original.GetPixel(x,y));
				}
			}

			// Uploads the pixel changes set with SetPixel.
			flipped.Apply();
			return flipped;
		}
	}
}
