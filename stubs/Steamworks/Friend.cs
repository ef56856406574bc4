// Stand-in for Facepunch.Steamworks (Steamworks.Friend): a user as seen through the friends API. The only known user is the local one; everyone else is "[unknown]", offline and not a friend.
using UnityEngine;

namespace Steamworks
{
    public enum FriendState
    {
        Offline = 0,
        Online = 1,
        Busy = 2,
        Away = 3,
        Snooze = 4,
        LookingToTrade = 5,
        LookingToPlay = 6,
        Invisible = 7,
        Max = 8
    }

    public enum Relationship
    {
        None = 0,
        Blocked = 1,
        RequestRecipient = 2,
        Friend = 3,
        RequestInitiator = 4,
        Ignored = 5,
        IgnoredFriend = 6,
        Suggested_DEPRECATED = 7,
        Max = 8
    }

    public struct Friend
    {
        public SteamId Id;

        public Friend(SteamId steamid)
        {
            Id = steamid;
        }

        public bool IsMe => SteamClient.IsValid && Id.Value == SteamClient.SteamId.Value;

        public bool IsFriend => Relationship == Relationship.Friend;

        public string Name => IsMe ? SteamClient.Name : "[unknown]";

        public FriendState State => IsMe ? FriendState.Online : FriendState.Offline;

        public Relationship Relationship => Relationship.None;

        // Steam only sends invitations to friends; the friends list is empty here
        public bool InviteToGame(string connectString)
        {
            if (!SteamClient.IsValid || !IsFriend)
            {
                Debug.Log($"[Steamworks] InviteToGame({Id}, '{connectString}'): not a friend, not sent");
                return false;
            }

            Debug.Log($"[Steamworks] InviteToGame({Id}, '{connectString}')");
            return true;
        }

        public override string ToString()
        {
            return $"{Name} ({Id})";
        }
    }
}
