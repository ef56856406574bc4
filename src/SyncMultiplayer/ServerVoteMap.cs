/*
 * Runs a vote to change the room's track together with its light preset. StartVote sends the
 * request as the "sv" server command. VoteStarted parses the announced track id and preset name,
 * and logs an error and returns null if either is missing or malformed. When the vote passes,
 * OnVoteFinished lets the master client apply both values to a clone of the current room options.
 * GetTarget and GetAdditionalTarget supply the track name and the visible preset name for display.
 */
using System.Collections.Generic;
using DB;
using DB.Meta;
using Rewired.Custom;
using Sfs2X.Entities.Data;

namespace SyncMultiplayer
{
	public class ServerVoteMap : IServerVote
	{
		public VoteType voteType => VoteType.Map;

		private NetworkGame m_game;

		private int m_trackID;

		private string m_lightPresetName = string.Empty;

		private string m_trackName;

		public static void StartVote(NetworkGame game, Dictionary<string, string> parameters)
		{
			var request = new SFSObject();
			request.PutUtfString("vt", "GENERAL");
			request.PutUtfString("vc", parameters["voteType"]);
			request.PutUtfString("id", parameters["id"]);
			request.PutUtfString("h", parameters["h"]);
			request.PutUtfString("cm", parameters["additional"]);
			game.SendServerCommand("sv", request);
		}

		public static ServerVoteMap VoteStarted(NetworkGame game, ISFSObject parameters)
		{
			var sVoteChangeMap = new ServerVoteMap() {m_game = game};
			if (!parameters.ContainsKey("id"))
			{
				GameLog.Print(AlertLevel.Error, "Vote", "ServerVoteMap: target is not specified");
				return null;
			}

			var rawInput = parameters.GetUtfString("id");
			// A failed parse leaves m_trackID at 0, but the object is discarded anyway. For
			// example, "12" parses to 12, while "abc" or an empty string returns null.
			if (!int.TryParse(parameters.GetUtfString("id"), out sVoteChangeMap.m_trackID))
			{
				GameLog.Print(AlertLevel.Error, "Vote", $"ServerVoteMap: target parse failed {rawInput}");
				return null;
			}

			var presetName = parameters.GetUtfString("cm");
			if (string.IsNullOrEmpty(presetName))
			{
				GameLog.Print(AlertLevel.Error, "Vote", $"ServerVoteMap: target parse failed {presetName}");
				return null;
			}

			sVoteChangeMap.m_lightPresetName = presetName;

			return sVoteChangeMap;
		}

		public void OnVoteFinished(VoteResult result)
		{
			if (result != VoteResult.YesPopular)
				GUICommonGodVoice.ShowText(LocalizationKeys.voteresult_map_no.Localized());

			if (result != VoteResult.YesPopular || !m_game.LocalPlayer.IsMasterClient)
				return;

			var newOptions = m_game.CurrentRoomOptions.Clone();
			newOptions.TrackID = m_trackID;
			newOptions.RoomLightPreset = m_lightPresetName;
			m_game.SendChangedRoomOptions(newOptions);
		}

		public string GetTitle()
		{
			return LocalizationKeys.game_wnd_votemap.Localized();
		}

		public string GetTarget()
		{
			// The track name is looked up once and then cached. An id of 0 gives an empty string.
			// An id with no matching Track leaves the cache unset, so null is returned and the
			// lookup repeats on the next call.
			if (!string.IsNullOrEmpty(m_trackName))
				return m_trackName;
			if (m_trackID == 0)
				return string.Empty;

			var serverVoteAppropriateTrack = DI.DependencyInjector.Resolve<BaseModel>().GetById<Track>(m_trackID);

			if (serverVoteAppropriateTrack != null)
				m_trackName = serverVoteAppropriateTrack.name;

			return m_trackName;
		}

		public string GetAdditionalTarget()
		{
			return ScriptableSingleton<TrackLightVariantsBase>.instance.GetVisibleNameForLightPreset(m_lightPresetName);
		}
	}
}
