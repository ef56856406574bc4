/*
 * Fronts a single SteamOverlay instance with static calls, so the rest of the game reaches
 * platform services, the shared text filter and the current player id without holding the
 * instance. The static constructor asks that instance for the filter text manager the first time
 * the class is used. Create runs Init and returns the instance, or logs and returns null when Init
 * fails. PreparePlayer readies the first player, then initializes GamePrefs, and raises OnReady
 * only after both. playerId reads the instance's player, so InitAnalyticsService needs that player
 * to exist.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using PartyGames;

namespace GameOverlay
{
    public static class Overlay
    {
        public const string UNKNOWN_USER_NAME = "Unknown";

        public class UserInfo : GameEvents.EventInfo
        {
            public PlayerId userId;
            public string name;

            public UserInfo(PlayerId userId, string name)
            {
                this.userId = userId;
                this.name = name;
            }
        }

        public class AvatarInfo : GameEvents.EventInfo
        {
            public PlayerId userId;
            public readonly UnityEngine.Texture2D avatar;

            public AvatarInfo(PlayerId userId, UnityEngine.Texture2D avatar)
            {
                this.userId = userId;
                this.avatar = avatar;
            }
        }

        /// <summary>
        /// PlayFab server locations: https://docs.microsoft.com/en-us/gaming/playfab/features/data/stats/locations#partner_attributes
        /// </summary>
        public enum Region
        {
            Europe = 0,
            America = 1,
            Japan = 2,
            Asia = 3
        }

        public static System.Action OnReady;

        public static IFilterTextManager filterTextManager { get; private set; }

		public static GameEvent<AvatarInfo> OnPlayerAvatarDecoded = new GameEvent<AvatarInfo>();

        /// <summary>
        /// This delegate will be called after receiving new user name.
        /// </summary>
        public static GameEvent<UserInfo> OnUserNameUpdate = new GameEvent<UserInfo>();

		/// <summary>
        /// This delegate will be called after receiving new avatar image.
        /// Avatars loading takes few frames so player has default avatar until decoding is finished
        /// </summary>
        public static GameEvent<UserInfo> OnUserAvatarUpdate = new GameEvent<UserInfo>();

		/// <summary>
		/// Created when the class is first used; every forwarding member below goes to this one
		/// object, and nothing in this class reassigns it.
		/// </summary>
		private static SteamOverlay m_instance = new SteamOverlay();

		public static SteamOverlay instance { get { return m_instance; } }
        
		static Overlay()
		{
			filterTextManager = m_instance.CreateFilterTextManager();
		}
		
        public static IStorageSystem CreateStorageSystem()
        {
            return m_instance.CreateStorageSystem();
        }
		
        public static UserPlatform.Id GetPlatform() { return m_instance.GetPlatform(); }

        public static string GetPlayerHashString()
        {
            return instance.GetUnicPlayerHashString();
        }

        public static bool IsReady()
        {
            return m_instance != null && m_instance.IsReadyToStart();
        }

        /// <summary>
        /// Returns the instance as IGameOverlay only when Init reports success, so callers must
        /// handle null.
        /// </summary>
        public static IGameOverlay Create()
        {
            if (m_instance.Init())
            {
                return m_instance;
            }
            else
            {
                UnityEngine.Debug.LogError(string.Format("[Overlay] Error init Overlay: {0}", m_instance));
                return null;
            }
        }

        public static IEnumerator PreparePlayer()
        {
			yield return m_instance.PrepareFirstPlayer();

			// GamePrefs is resolved and initialized only after PrepareFirstPlayer finishes, and
			// OnReady fires last, so its subscribers see both steps done.
			var prefs = DI.DependencyInjector.Resolve<GamePrefs>();
			yield return prefs.InitCoroutine();

			OnReady.SafeCall();
        }

		public static void NotifyMPFeature(bool notify)
		{}

        // NOTE : Only use after init server connection.
        public static void InitAnalyticsService()
        {
            var analyticsServices = new List<ICommonGameAnalytics>
            {
                new PlayFabAnalyticsService()
            };

            // Only the player's uid, without its platform, becomes the analytics user id.
            AnalyticsService.Init(playerId.uid.ToString(), analyticsServices);
        }

        /// <summary>
        /// Keeps the current name unless the request is non-empty and either no name is held yet or
        /// the request is not the Unknown placeholder. For example, current "Ann" with request
        /// "Unknown" stays "Ann", current "" with "Unknown" becomes "Unknown", and a null or empty
        /// request always returns the current name.
        /// </summary>
        public static string UpdateNameIfNeed(string currentName, string requestedName)
        {
            if (string.IsNullOrEmpty(requestedName) == false)
            {
                if (string.IsNullOrEmpty(currentName) || (requestedName.Equals(UNKNOWN_USER_NAME) == false))
                {
                    return requestedName;
                }
            }

            return currentName;
        }

        /// <summary>
        /// Called when player try get access to special feature, dynamic lighting, for example.
        /// Show Overlay store page with this platform feature if it's possible.
        /// </summary>
        public static void ShowNoNightModeDLCDialog(ContextOwner owner)
        {
            UIMessageBox.ShowDLCDialog(LocalizationKeys.no_dlc_night_mode.Localized(), DLCCode.NightMode);
        }

		public static PlayerId playerId
		{
			get { return instance.player.id; }
		}
    }
}
