// Stand-in for the PlayFab analytics service (an outside service, not rebuilt): the title events are
// written to the game log (group "Analytics") under the player's id, as they would be posted.
using System.Collections.Generic;
using System.Text;

namespace PartyGames
{
	public class PlayFabAnalyticsService : ICommonGameAnalytics
	{
		private string m_userId = string.Empty;

		public int eventsSent { get; private set; }

		public void Init(string userId)
		{
			m_userId = userId ?? string.Empty;
			GameLog.Print(AlertLevel.Notify, "Analytics", $"PlayFab analytics for player {m_userId}");
		}

		public void LogEvent(string eventName, Dictionary<string, object> parameters)
		{
			var text = new StringBuilder();
			text.Append(m_userId).Append(' ').Append(eventName);
			if (parameters != null)
			{
				foreach (KeyValuePair<string, object> parameter in parameters)
					text.Append(' ').Append(parameter.Key).Append('=').Append(parameter.Value);
			}
			eventsSent++;
			GameLog.Print(AlertLevel.Notify, "Analytics", text.ToString());
		}
	}
}
