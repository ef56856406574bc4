using GameOverlay;

namespace SyncMultiplayer
{
    /// <summary>
    /// A vote against a player (kick, ban): the player can't vote on himself.
    /// </summary>
    public interface IServerVotePlayer : IServerVote
    {
        PlayerId targetId { get; }
    }
}
