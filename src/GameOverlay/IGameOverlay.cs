using System;
using System.Collections;
using static GameOverlay.Overlay;

namespace GameOverlay
{
    /// <summary>
    /// Platform services the game reaches through the static Overlay class, which holds a single
    /// implementation for the whole process.
    /// </summary>
    public interface IGameOverlay
    {
        UserPlatform.Id GetPlatform();

        bool IsReadyToStart();

        IEnumerator PrepareFirstPlayer();

        bool IsUserGeneratedContentRestricted { get; }

        bool IsBlockedUser(PlayerId id);

        /// <summary>
        /// Use to get text filtered by platform transfers, not be confused with FilterTextRequest.
        /// It's just a request.
        /// </summary>
        IEnumerator TryFilterText(string text, Action<string> callback);

        /// <summary>
        /// if Overlay need subscribes (on login, logout or close application, etc)
        /// </summary>
        bool Init();

        string GetUnicPlayerHashString();

        IFilterTextManager CreateFilterTextManager();

        /// <summary>
        /// Storage system can use local or platform cloud storage
        /// </summary>
        IStorageSystem CreateStorageSystem();

		/// <summary>
		/// Overlay.playerId reads its id, so it must be available before any caller asks for the
		/// local player's id.
		/// </summary>
		IPlayer player { get; }
    }
}
