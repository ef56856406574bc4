/*
 * Runs a vote to switch the room's light preset: StartVote packs the caller's values into an
 * SFSObject and sends it as the "sv" server command, VoteStarted builds the vote object from the
 * announced parameters, and OnVoteFinished applies the winning preset. Only the master client
 * writes the change, by sending a modified clone of the current room options.
 */
using System.Collections.Generic;
using Rewired.Custom;
using Sfs2X.Entities.Data;

namespace SyncMultiplayer
{
	public class ServerVoteLightPreset : IServerVote
	{
		public VoteType voteType => VoteType.Light;

		private NetworkGame m_game;

		private string m_lightPresetName = string.Empty;

		public static void StartVote(NetworkGame game, Dictionary<string, string> parameters)
		{
			var request = new SFSObject();
			request.PutUtfString("vt", "LIGHT");
			request.PutUtfString("vc", parameters["voteType"]);
			request.PutUtfString("h", parameters["h"]);
			request.PutUtfString("cm", parameters["name"]);
			game.SendServerCommand("sv", request);
		}

		public static ServerVoteLightPreset VoteStarted(NetworkGame game, ISFSObject parameters)
		{
			var sVoteLightPreset = new ServerVoteLightPreset() {m_game = game};
			var presetName = parameters.GetUtfString("cm");
			// A null or empty preset name returns null, so no vote object exists for a vote with
			// nothing to apply.
			if (string.IsNullOrEmpty(presetName))
			{
				return null;
			}

			sVoteLightPreset.m_lightPresetName = presetName;

			return sVoteLightPreset;
		}

		public void OnVoteFinished(VoteResult result)
		{
			if (result != VoteResult.YesPopular)
				GUICommonGodVoice.ShowText(LocalizationKeys.voteresult_night_no.Localized());

			// Every client shows the rejection text, but only the master client sends new options
			// on a YesPopular result, so the change is sent once.
			if (result != VoteResult.YesPopular || !m_game.LocalPlayer.IsMasterClient)
				return;

			var newOptions = m_game.CurrentRoomOptions.Clone();
			newOptions.RoomLightPreset = m_lightPresetName;
			m_game.SendChangedRoomOptions(newOptions);
		}

		public string GetTitle()
		{
			return LocalizationKeys.game_wnd_votelight.Localized();
		}

		public string GetTarget()
		{
			if (!string.IsNullOrEmpty(m_lightPresetName))
				return ScriptableSingleton<TrackLightVariantsBase>.instance.GetVisibleNameForLightPreset(m_lightPresetName);


			m_lightPresetName = LocalizationKeys.game_wnd_votelight.KeyValue;

			return m_lightPresetName;
		}

		public string GetAdditionalTarget()
		{
			return string.Empty;
		}
	}
}
