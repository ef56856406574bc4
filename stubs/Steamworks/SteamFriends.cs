// Stand-in for Facepunch.Steamworks (Steamworks.SteamFriends): the friends list is empty, avatars are absent (callers fall back to their default), overlay requests are logged. Its events never fire.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Steamworks.Data;
using UnityEngine;

namespace Steamworks
{
    public static class SteamFriends
    {
        public static event Action<Friend> OnPersonaStateChange;
        public static event Action<Friend, string> OnGameRichPresenceJoinRequested;
        public static event Action<bool> OnGameOverlayActivated;

        public static IEnumerable<Friend> GetFriends()
        {
            yield break;
        }

        // false: nothing to wait for, whatever Steam knows about the user is already available
        public static bool RequestUserInformation(SteamId steamid, bool nameonly = true)
        {
            return false;
        }

        public static Task<Image?> GetSmallAvatarAsync(SteamId steamid)
        {
            return Task.FromResult<Image?>(null);
        }

        public static Task<Image?> GetMediumAvatarAsync(SteamId steamid)
        {
            return Task.FromResult<Image?>(null);
        }

        public static Task<Image?> GetLargeAvatarAsync(SteamId steamid)
        {
            return Task.FromResult<Image?>(null);
        }

        public static void OpenOverlay(string type)
        {
            Debug.Log($"[Steamworks] OpenOverlay('{type}'): overlay disabled");
        }

        public static void OpenUserOverlay(SteamId id, string type)
        {
            Debug.Log($"[Steamworks] OpenUserOverlay({id}, '{type}'): overlay disabled");
        }

        public static void OpenStoreOverlay(AppId id)
        {
            Debug.Log($"[Steamworks] OpenStoreOverlay({id}): overlay disabled");
        }

        public static void SetPlayedWith(SteamId steamid)
        {
            Debug.Log($"[Steamworks] SetPlayedWith({steamid})");
        }
    }
}
