/*
 * Implements ISmartfoxEventsHandler with an empty body for every callback, so an instance can be
 * handed to code that needs a handler while all client, lobby, room, user and server events are
 * ignored.
 */
using Sfs2X.Entities;
using CarsTrial.Client;
using System.Collections.Generic;
using Sfs2X.Entities.Data;

namespace SyncMultiplayer
{
    public class SmartfoxEventsNOOPHandler : ISmartfoxEventsHandler
    {
        /// <summary>
        /// Internal errors are swallowed as well; nothing is logged or rethrown.
        /// </summary>
        public void OnInternalError(string message)
        {

        }

        public void OnStateChanged(ClientState previousState, ClientState newState)
        {
        }

        public void OnLoginError(short code, string message)
        {
        }

        public void OnSocketError(short code, string message)
        {
        }

        public void OnJoinedLobby(SmartfoxClient client)
        {
        }

        public void OnRoomAdded(Room room)
        {
        }

        public void OnRoomRemoved(Room room)
        {
        }

        public void OnRoomJoined(Room room)
        {
        }

        public void OnRoomVariablesUpdate(Room room, HashSet<string> changedProps)
        {
        }

        public void OnRoomJoinError(short code, string message)
        {
        }

        public void OnRoomCreateError(short code, string message)
        {
        }

        public void OnUserVariablesUpdate(SFSUser sender, HashSet<string> changedProps)
        {
        }

        public void OnPlayerJoinedRoom(User user)
        {
        }

        public void OnPlayerLeftRoom(User user)
        {
        }

        /// <summary>
        /// Room messages and server commands arrive as ISFSObject payloads and are discarded
        /// unread.
        /// </summary>
        public void OnRoomMessage(SFSUser sender, ISFSObject data)
        {
        }

        public void OnServerCommand(string cmd, ISFSObject parameters)
        {
        }
    }
}
