using System;

namespace GameOverlay
{
	// Filters user texts (nicknames, room names) through the platform and caches the results.
	public interface IFilterTextManager
	{
		// true and the filtered text when it is known at once
		bool TryGetFilteredCachedText(TextFilterType textFilterType, UserPlatform.Id platformId, string nonFiltered, out string filteredText);

		// the filtered text if known (else a placeholder); the callback gets the final text
		string GetFilteredCachedText(TextFilterType textFilterType, UserPlatform.Id platformId, string nonFiltered, Action<string> filteredCallback);
	}
}
