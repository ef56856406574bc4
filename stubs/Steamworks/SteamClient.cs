// Stand-in for Facepunch.Steamworks (Steamworks.SteamClient): Init signs in a local user whose name and id come from the environment (STEAM_USER_NAME, STEAM_USER_ID); callbacks are queued until RunCallbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public static class SteamClient
    {
        public const string DefaultUserName = "Player";
        public const ulong DefaultUserId = 76561197960265729ul;

        static readonly object s_lock = new object();
        static readonly Queue<Action> s_pending = new Queue<Action>();
        static bool s_asyncCallbacks;

        public static bool IsValid { get; private set; }
        public static bool IsLoggedOn => IsValid;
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
            s_asyncCallbacks = asyncCallbacks;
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
            lock (s_lock)
                s_pending.Clear();
            SteamUser.ResetTickets();
            Debug.Log("[Steamworks] Shutdown");
        }

        // dispatches callbacks queued since the last call (only when Init was asked for manual callbacks)
        public static void RunCallbacks()
        {
            if (!IsValid)
                return;

            while (true)
            {
                Action callback;
                lock (s_lock)
                {
                    if (s_pending.Count == 0)
                        return;
                    callback = s_pending.Dequeue();
                }
                callback();
            }
        }

        // a callback from "Steam": queued for RunCallbacks, or run at once when callbacks are asynchronous
        internal static void Post(Action callback)
        {
            if (!IsValid || callback == null)
                return;

            if (s_asyncCallbacks)
            {
                callback();
                return;
            }

            lock (s_lock)
                s_pending.Enqueue(callback);
        }
    }
}
