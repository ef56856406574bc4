/*
 * Describes a friend whose id reads friendId; setting id only logs a warning, so friendId is the
 * property to assign.
 */
using UnityEngine;

namespace GameOverlay
{
    public class PS4Friend : IPlayer
    {
        public PlayerId friendId { get; set; }

        public PlayerId id {
            get { return friendId; }
            set { Debug.LogWarning("PS4Friend > id: set not allowed!"); }
        }

        public Texture2D avatar { get; set; }

        public string nickName { get; set; }
        public PlayerState state { get; set; }
    }
}
