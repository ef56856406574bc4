// Stand-in for Facepunch.Steamworks (Steamworks.SteamClient): Init signs in a local user whose name and id come from the environment (STEAM_USER_NAME, STEAM_USER_ID); it raises no callbacks.
using System;
using UnityEngine;

namespace Steamworks
{
    public static class SteamClient
    {
        public const string DefaultUserName = "Player";
        public const ulong DefaultUserId = 76561197960265729ul;

        public static bool IsValid { get; private set; }
        public static AppId AppId { get; private set; }
        public static string Name { get; private set; } = string.Empty;
        public static SteamId SteamId { get; private set; }

        // the game is always "launched through Steam" here
        public static bool RestartAppIfNecessary(uint appid)
        {
            return false;
        }

        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            if (IsValid)
                throw new InvalidOperationException("Calling SteamClient.Init but is already initialized");

            string name = Environment.GetEnvironmentVariable("STEAM_USER_NAME");
            Name = string.IsNullOrWhiteSpace(name) ? DefaultUserName : name.Trim();

            ulong id = DefaultUserId;
            string idText = Environment.GetEnvironmentVariable("STEAM_USER_ID");
            if (!string.IsNullOrWhiteSpace(idText))
            {
                if (!ulong.TryParse(idText.Trim(), out id) || id == 0)
                {
                    Debug.LogWarning($"[Steamworks] STEAM_USER_ID '{idText}' is not a 64-bit id, using {DefaultUserId}");
                    id = DefaultUserId;
                }
            }

            SteamId = id;
            AppId = appid;
            IsValid = true;
            Debug.Log($"[Steamworks] Init app {appid}: signed in as '{Name}' ({id})");
        }

        public static void Shutdown()
        {
            if (!IsValid)
                return;

            IsValid = false;
            SteamId = default;
            Name = string.Empty;
            AppId = default;
            SteamUser.ResetTickets();
            Debug.Log("[Steamworks] Shutdown");
        }

        // no callback is ever queued: the stand-in has none to dispatch
        public static void RunCallbacks()
        {
        }
    }
}
