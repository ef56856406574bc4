/*
 * Runs a vote to toggle night mode for the room, together with a light preset to apply.
 * VoteStarted parses the announced id and preset name, and logs an error and returns null if
 * either is unusable. It then turns the parsed number into the night-mode value to propose. When
 * the vote passes, the master client writes that value and the preset into a clone of the current
 * room options and sends them.
 */
using System.Collections.Generic;
using Rewired.Custom;
using Sfs2X.Entities.Data;

namespace SyncMultiplayer
{
	public class ServerVoteNight : IServerVote
	{
		public VoteType voteType => VoteType.Night;

		private NetworkGame m_game;

		private string m_lightPresetName = string.Empty;

		/// <summary>
		/// m_nightModeInt holds the parsed id, m_isNightMode holds the value proposed to the room,
		/// and m_nightKeyString caches a fallback display text.
		/// </summary>
		private int m_nightModeInt;
		private bool m_isNightMode;
		private string m_nightKeyString;

		public static void StartVote(NetworkGame game, Dictionary<string, string> parameters)
		{
			var request = new SFSObject();
			request.PutUtfString("vt", "NIGHT");
			request.PutUtfString("vc", parameters["voteType"]);
			request.PutUtfString("id", parameters["id"]);
			request.PutUtfString("h", parameters["h"]);
			request.PutUtfString("cm", parameters["additional"]);
			game.SendServerCommand("sv", request);
		}

		public static ServerVoteNight VoteStarted(NetworkGame game, ISFSObject parameters)
		{
			var sVoteToggleNightMode = new ServerVoteNight() {m_game = game};
			if (!parameters.ContainsKey("id"))
			{
				GameLog.Print(AlertLevel.Error, "Vote", "ServerVoteNight: target is not specified");
				return null;
			}

			var rawInput = parameters.GetUtfString("id");
			if (!int.TryParse(parameters.GetUtfString("id"), out sVoteToggleNightMode.m_nightModeInt))
			{
				GameLog.Print(AlertLevel.Error, "Vote", $"ServerVoteNight: target parse failed {rawInput}");
				return null;
			}
			var presetName = parameters.GetUtfString("cm");
			if (string.IsNullOrEmpty(presetName))
			{
				GameLog.Print(AlertLevel.Error, "Vote", $"ServerVoteMap: target parse failed {presetName}");
				return null;
			}
			sVoteToggleNightMode.m_lightPresetName = presetName;

			// Any non-zero id means night on. If that value already matches the last room options,
			// it is flipped, so the vote always proposes the opposite of the room's recorded
			// state. For example, id "1" gives true, and if RoomNightMode is already true it
			// becomes false.
			sVoteToggleNightMode.m_isNightMode = sVoteToggleNightMode.m_nightModeInt != 0;

			if (game.lastRoomOptions.RoomNightMode == sVoteToggleNightMode.m_isNightMode)
				sVoteToggleNightMode.m_isNightMode = !sVoteToggleNightMode.m_isNightMode;
			return sVoteToggleNightMode;
		}

		public void OnVoteFinished(VoteResult result)
		{
			if (result != VoteResult.YesPopular)
				GUICommonGodVoice.ShowText(LocalizationKeys.voteresult_night_no.Localized());

			if (result != VoteResult.YesPopular || !m_game.LocalPlayer.IsMasterClient)
				return;

			var newOptions = m_game.CurrentRoomOptions.Clone();
			newOptions.RoomNightMode = m_isNightMode;
			newOptions.RoomLightPreset = m_lightPresetName;
			m_game.SendChangedRoomOptions(newOptions);
		}

		public string GetTitle()
		{
			return LocalizationKeys.game_wnd_votenight.Localized();
		}

		public string GetTarget()
		{
			// Shows the preset's visible name when one is set. Otherwise it falls back to the
			// title's key value, which is cached after first use.
			if (!string.IsNullOrEmpty(m_lightPresetName))
			    return ScriptableSingleton<TrackLightVariantsBase>.instance.GetVisibleNameForLightPreset(m_lightPresetName);

			if (string.IsNullOrEmpty(m_nightKeyString))
			{
				m_nightKeyString = LocalizationKeys.game_wnd_votenight.KeyValue;
			}

			return m_nightKeyString;
		}

		public string GetAdditionalTarget()
		{
			return string.Empty;
		}
	}
}
