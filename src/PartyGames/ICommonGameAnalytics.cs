using System.Collections.Generic;

namespace PartyGames
{
	// An analytics backend that AnalyticsService reports the game's events to.
	public interface ICommonGameAnalytics
	{
		void Init(string userId);

		void LogEvent(string eventName, Dictionary<string, object> parameters);
	}
}
