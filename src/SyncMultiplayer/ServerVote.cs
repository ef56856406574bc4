/*
 * Ban and kick votes, built the same way. The static StartVote packs the caller's dictionary into
 * an SFSObject under short keys and sends the start command. The static VoteStarted builds an
 * instance from the server's start message by parsing the target id under "c". OnVoteFinished
 * shows the localized outcome and sends the target to the garage if the target is the local player
 * in a race mode. GetTarget looks up the target's uid and caches it after the first successful
 * lookup.
 */
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using GameOverlay;
using System.Collections.Generic;
using UnityEngine;

namespace SyncMultiplayer
{
    public class ServerVoteBan : IServerVotePlayer
    {
        private NetworkGame m_game;

        private PlayerId m_banId;
        private string m_bannedPlayerUID;
        public VoteType voteType { get { return VoteType.Ban; } }
        public PlayerId targetId { get { return m_banId; } }

        /// <summary>
        /// The dictionary must hold "voteType", "voteReason", "id", "name" and "h", since each is
        /// read with the indexer and a missing key throws. "vt" carries a fixed label for the vote
        /// kind.
        /// </summary>
        public static void StartVote(NetworkGame game, Dictionary<string, string> parameters)
        {
            var obj = new SFSObject();

            obj.PutUtfString("vt", "BAN");
            obj.PutUtfString("vc", parameters["voteType"]);
            obj.PutUtfString("vr", parameters["voteReason"]);
            obj.PutUtfString("c", parameters["id"]);
            obj.PutUtfString("n", parameters["name"]);
            obj.PutUtfString("h", parameters["h"]);

            game.SendServerCommand(NetGameServerVoteSystem.START_VOTE_CMD, obj);
        }

        /// <summary>
        /// Returns null if the target is missing or can't be parsed, and NetGameServerVoteSystem
        /// then stores that null as the current vote.
        /// </summary>
        public static ServerVoteBan VoteStarted(NetworkGame game, ISFSObject parameters)
        {
            var vote = new ServerVoteBan();

            vote.m_game = game;

            if (!parameters.ContainsKey("c"))
            {
                GameLog.Print(AlertLevel.Error, "Vote", "ServerVoteBan: target is not specified");
                return null;
            }

            var idStr = parameters.GetUtfString("c");
            if (!PlayerId.TryParse(idStr, out vote.m_banId))
            {
                GameLog.Print(AlertLevel.Error, "Vote", "ServerVoteBan: target parse failed " + idStr);
                return null;
            }

            return vote;
        }

        public void OnVoteFinished(VoteResult result)
        {
            // The nickname is empty if the target has already left the game.
            var player = m_game.FindPlayer(m_banId);
            string playerNick = player != null ? player.FilteredNickNameWithPlatformIcon : string.Empty;
            if (result == VoteResult.yes)
            {
                if (m_game.LocalPlayer.PlayerId != m_banId)
                {
                    GUICommonGodVoice.ShowText(LocalizationKeys.voteresult_ban_yes.LocalizedFormat(playerNick));
                }
            }
            else
            {
                GUICommonGodVoice.ShowText(LocalizationKeys.voteresult_ban_no.LocalizedFormat(playerNick));
            }

            // Only the targeted player sees the self message, and it leaves for the garage only
            // when the main state is a race mode state.
            if (result == VoteResult.yes && m_game.LocalPlayer.PlayerId == m_banId)
            {
                GUICommonGodVoice.ShowText(LocalizationKeys.voteresult_ban_self.Localized());

                if (States.mainCurrent as BaseRaceModeState)
                    GarageGUIState.ExitToGarage();
            }
        }

        public string GetTitle()
        {
            return LocalizationKeys.game_wnd_voteban.Localized();
        }

        /// <summary>
        /// Returns the cached uid if one exists and "" when the id is invalid. Otherwise it looks
        /// the player up, caches the uid if found, and returns null while the player isn't present.
        /// </summary>
        public string GetTarget()
        {
            if (!string.IsNullOrEmpty(m_bannedPlayerUID))
            {
                return m_bannedPlayerUID;
            }

            if (m_banId.IsInvalid)
            {
                return "";
            }

            var player = m_game.FindPlayer(m_banId);
            if (player != null)
            {
                m_bannedPlayerUID = player.PlayerId.uid.ToString();
            }

            return m_bannedPlayerUID;
        }

        public string GetAdditionalTarget()
        {
            return string.Empty;
        }
    }

    public class ServerVoteKick : IServerVotePlayer
    {
        private NetworkGame m_game;
        private PlayerId m_banId;
        private string m_bannedPlayerUID;
        public VoteType voteType { get { return VoteType.Kick; } }
        public PlayerId targetId { get { return m_banId; } }

        /// <summary>
        /// Same packing as the ban vote, with a different label under "vt".
        /// </summary>
        public static void StartVote(NetworkGame game, Dictionary<string, string> parameters)
        {
            var obj = new SFSObject();

            obj.PutUtfString("vt", "KICK");
            obj.PutUtfString("vc", parameters["voteType"]);
            obj.PutUtfString("vr", parameters["voteReason"]);
            obj.PutUtfString("c", parameters["id"]);
            obj.PutUtfString("n", parameters["name"]);
            obj.PutUtfString("h", parameters["h"]);

            game.SendServerCommand(NetGameServerVoteSystem.START_VOTE_CMD, obj);
        }

        /// <summary>
        /// Same rules as the ban vote: a missing or unparseable target under "c" gives null.
        /// </summary>
        public static ServerVoteKick VoteStarted(NetworkGame game, ISFSObject parameters)
        {
            var vote = new ServerVoteKick();

            vote.m_game = game;

            if (!parameters.ContainsKey("c"))
            {
                GameLog.Print(AlertLevel.Error, "Vote", "ServerVoteKick: target is not specified");
                return null;
            }

            var idStr = parameters.GetUtfString("c");
            if (!PlayerId.TryParse(idStr, out vote.m_banId))
            {
                GameLog.Print(AlertLevel.Error, "Vote", "ServerVoteKick: target parse failed " + idStr);
                return null;
            }

            return vote;
        }

        public void OnVoteFinished(VoteResult result)
        {
            var player = m_game.FindPlayer(m_banId);
            string playerNick = player != null ? player.FilteredNickNameWithPlatformIcon : string.Empty;
            if (result == VoteResult.yes)
            {
                if (m_game.LocalPlayer.PlayerId != m_banId)
                {
                    GUICommonGodVoice.ShowText(LocalizationKeys.voteresult_kick_yes.LocalizedFormat(playerNick));
                }
            }
            else
            {
                GUICommonGodVoice.ShowText(LocalizationKeys.voteresult_ban_no.LocalizedFormat(playerNick));
            }

            // Only the kicked player gets the self message and, when in a race mode state, is sent
            // to the garage.
            if (result == VoteResult.yes && m_game.LocalPlayer.PlayerId == m_banId)
            {
                GUICommonGodVoice.ShowText(LocalizationKeys.voteresult_kick_self.Localized());

                if (States.mainCurrent as BaseRaceModeState)
                    GarageGUIState.ExitToGarage();
            }
        }

        public string GetTitle()
        {
            return LocalizationKeys.game_wnd_votekick.Localized();
        }

        /// <summary>
        /// Same lookup and caching as the ban vote's GetTarget.
        /// </summary>
        public string GetTarget()
        {
            if (!string.IsNullOrEmpty(m_bannedPlayerUID))
            {
                return m_bannedPlayerUID;
            }

            if (m_banId.IsInvalid)
            {
                return "";
            }

            var player = m_game.FindPlayer(m_banId);
            if (player != null)
            {
                m_bannedPlayerUID = player.PlayerId.uid.ToString();
            }

            return m_bannedPlayerUID;
        }

        public string GetAdditionalTarget()
        {
            return string.Empty;
        }
    }
}
