// Stand-in for Facepunch.Steamworks (Steamworks.SteamUser, AuthTicket): session tickets are random bytes (plus the user and app ids), issued while signed in; Cancel revokes them.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using UnityEngine;

namespace Steamworks
{
    public class AuthTicket : IDisposable
    {
        public byte[] Data;
        public uint Handle;

        public void Cancel()
        {
            if (Handle != 0)
                SteamUser.CancelAuthTicket(Handle);

            Handle = 0;
            Data = null;
        }

        public void Dispose()
        {
            Cancel();
        }
    }

    public static class SteamUser
    {
        const int RandomPartLength = 64;

        static readonly object s_lock = new object();
        static readonly HashSet<uint> s_activeTickets = new HashSet<uint>();
        static uint s_nextHandle = 1;

        public static Task<AuthTicket> GetAuthSessionTicketAsync(double timeoutSeconds = 10.0)
        {
            if (!SteamClient.IsValid)
                return Task.FromResult<AuthTicket>(null);

            byte[] data = new byte[RandomPartLength + 12];
            RandomNumberGenerator.Fill(data.AsSpan(0, RandomPartLength));
            BitConverter.GetBytes(SteamClient.SteamId.Value).CopyTo(data, RandomPartLength);
            BitConverter.GetBytes(SteamClient.AppId.Value).CopyTo(data, RandomPartLength + 8);

            uint handle;
            lock (s_lock)
            {
                handle = s_nextHandle++;
                s_activeTickets.Add(handle);
            }

            return Task.FromResult(new AuthTicket { Data = data, Handle = handle });
        }

        internal static void CancelAuthTicket(uint handle)
        {
            lock (s_lock)
                s_activeTickets.Remove(handle);
        }

        internal static void ResetTickets()
        {
            lock (s_lock)
                s_activeTickets.Clear();
        }
    }
}
