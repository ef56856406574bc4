namespace SyncMultiplayer
{
    /// <summary>
    /// A room vote in progress (NetGameServerVoteSystem.currentVote): what it is about and what happens when it ends.
    /// </summary>
    public interface IServerVote
    {
        VoteType voteType { get; }

        void OnVoteFinished(VoteResult result);

        string GetTitle();

        string GetTarget();

        string GetAdditionalTarget();
    }
}
