using System;
using System.Collections;
using static GameOverlay.Overlay;

namespace GameOverlay
{
    public interface IGameOverlay
    {
        UserPlatform.Id GetPlatform();

        bool IsReadyToStart();

        IEnumerator PrepareFirstPlayer();

        bool IsUserGeneratedContentRestricted { get; }

        /// <summary>
        /// Use to get text filtered by platform transfers, not be confused with FilterTextRequest.
        /// It's just a request.
        /// </summary>
        IEnumerator TryFilterText(string text, Action<string> callback);

        /// <summary>
        /// PC & Console may use to more effectively filtering text.
        /// Need QueryOptions.
        /// </summary>
        IEnumerator TryFilterText(string text, QueryOptions queryOptions, Action<string> callback);
        
        /// <summary>
        /// This delegate will be called after receiving new user name.
        /// </summary>
        GameEvent<UserInfo> OnUserNameUpdate { get; }

        /// <summary>
        /// This delegate will be called after receiving new avatar image.
        /// Avatars loading takes few frames so player has default avatar until decoding is finished
        /// </summary>
        GameEvent<UserInfo> OnUserAvatarUpdate { get; }

        /// <summary>
        /// if Overlay need subscribes (on login, logout or close application, etc)
        /// </summary>
        bool Init();

        bool IsConnectedToPlatform();
        
        bool IsNetworkRestrictionNeeded();

        string GetUnicPlayerHashString();

        IFilterTextManager CreateFilterTextManager();

        /// <summary>
        /// Storage system can use local or platform cloud storage
        /// </summary>
        IStorageSystem CreateStorageSystem();

        string GetLocalUserName();

        string GetLocalAvatarUrl();

        Region GetRegion();

        void GetRegionLocation(ref float latitude, ref float longitude);

        void LaunchDLCItemPage(DLCCode dlcCode);

        void LogGameEvent(string name, params string[] queryParams);

        Version GetGameEditionVersion();
        /// <summary>
        /// Set notification about server
        /// </summary>
        void SetPresence(string message);

        /// <summary>
        /// Close Overlay plugin
        /// </summary>
        void Close();

        /// <summary>
        /// Get current application path. Only for platform.
        /// </summary>
        string GetApplicationPath();

        /// <summary>
        /// Get local directory path at local machine. Only for platform.
        /// </summary>
        string GetAppSubDirPath(string appId = null);

        string ResolveUgcDirectoryPath();

        /// <summary>
        /// Download application item.
        /// </summary>
        IEnumerator DownloadAppItem(string url, Action<float> progress, Action done);

        int GetLanguage();

		bool IsDesktopPlatform();

		int GetGameID();

		bool IsSocialScreenAvailable();

        /// <summary>
        /// Check possibility to open specific user websites.
        /// </summary>
        bool IsPlatformsWebsitesAllowed();

        /// <summary>
        /// Check possibility to open store and download DLC inside app.
        /// </summary>
        bool IsOverlayStoreAllowed();

        /// <summary>
        /// Returns id for localization sku
        /// </summary>
        string GetLocalizationPlatformSku();

        /// <summary>
        /// Returns id for sorting/database usage sku 
        /// </summary>
        string GetSortingPlatformSku();

        /// <summary>
        /// Returns id for user profile sku
        /// </summary>
        string GetUserProfilePlatformSku();
        
		IPlayer player { get; }
    }
}
