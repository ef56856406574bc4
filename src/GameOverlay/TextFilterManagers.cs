/*
 * Answers requests for filtered nicknames and room names, either by passing text through or by
 * caching what the platform filter returns. EmptyFilterTextManager only strips invalid tags and
 * calls back at once. FilterTextManager first tries an answer that needs no wait: in the editor,
 * for empty text, on a cache hit, or for a nickname from the running platform. Otherwise
 * GetFilteredCachedText returns the placeholder pattern at once and starts TryToFilterText, which
 * joins any in-flight request for the same text, throttles new ones, asks
 * Overlay.instance.TryFilterText, then caches the processed result per filter type and delivers it
 * to the callback.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using PartyGames;
using Nurse;

namespace GameOverlay
{
	public class EmptyFilterTextManager : IFilterTextManager
	{
		/// <summary>
		/// Returns the text unchanged and true, without stripping tags.
		/// </summary>
		public bool TryGetFilteredCachedText(TextFilterType textFilterType, UserPlatform.Id platformId, string nonFiltered, out string filteredText)
		{
			filteredText = nonFiltered;
			return true;
		}

		/// <summary>
		/// Strips invalid tags, then gives the result both to the callback and back to the caller.
		/// </summary>
		public string GetFilteredCachedText(TextFilterType textFilterType, UserPlatform.Id platformId, string nonFiltered, Action<string> filteredCallback)
		{
			nonFiltered = UIUtils.FilterInvalidTags(nonFiltered);
			filteredCallback.Call(nonFiltered);
			return nonFiltered;
		}
	}
}

namespace GameOverlay
{
	public class FilterTextManager : IFilterTextManager
	{
		/// <summary>
		/// Unscaled time before which no new platform request may start.
		/// </summary>
		float m_nextTimeToFilterRequest;
		/// <summary>
		/// Platform requests started and not yet finished, capped by m_maxFilterRequests.
		/// </summary>
		int m_currentFilterRequestsCount;
		float m_tempLastTimeToFilterRequest;
		readonly int m_maxFilterRequests = 20;
		/// <summary>
		/// Seconds added to the current time each time a request starts, so with the default 0.01
		/// no two requests start less than 0.01 s apart.
		/// </summary>
		readonly float m_filterRequestTimeDelta = 0.01f;

		/// <summary>
		/// Both caches map tag-stripped input to the processed result, one map per filter type;
		/// entries are never removed.
		/// </summary>
		Dictionary<string, string> m_filteredNicknamesNamesCache = new Dictionary<string, string>();
		Dictionary<string, string> m_filteredRoomsNamesCache = new Dictionary<string, string>();
		/// <summary>
		/// Texts with a platform request in flight. Keys are texts only, so a nickname and a room
		/// name with the same text share one entry.
		/// </summary>
		HashSet<string> m_currentFilterRequest = new HashSet<string>();

		public FilterTextManager(int maxFilterRequests, float filterRequestTimeDelta)
		{
			m_maxFilterRequests = maxFilterRequests;
			m_filterRequestTimeDelta = filterRequestTimeDelta;
		}
		public FilterTextManager(){}

		/// <summary>
		/// Returns true with a final answer, or false with the placeholder pattern when only a
		/// platform request can decide.
		/// </summary>
		public bool TryGetFilteredCachedText(TextFilterType textFilterType, UserPlatform.Id platformId, string nonFiltered, out string filteredText)
		{
			nonFiltered = UIUtils.FilterInvalidTags(nonFiltered);

			// In the editor, and for text left empty after tag stripping, the text is returned as
			// it is.
			if (Application.isEditor || string.IsNullOrEmpty(nonFiltered))
			{
				filteredText = nonFiltered;
				return true;
			}

			// Set before the checks below, so the false return at the end carries the pattern:
			// "****" for room names, empty otherwise.
			filteredText = GetFilteredPattern(textFilterType);

			// An Undefined type is answered with its pattern, the empty string.
			if (textFilterType == TextFilterType.Undefined)
			{
				Debug.Log("FilterText :: textToFilter == null or wrong textFilterType");
				return true;
			}

			if (GetCacheByFilterType(textFilterType).TryGetValue(nonFiltered, out string value))
			{
				filteredText = value;
				return true;
			}
			
			// A nickname from the same platform as the running overlay is accepted unchanged and
			// cached, with no request made.
			if (textFilterType == TextFilterType.Nickname && platformId == Overlay.GetPlatform())
			{
				m_filteredNicknamesNamesCache[nonFiltered] = nonFiltered;
				filteredText = nonFiltered;
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// With no ready answer the callback fires later from the coroutine, while the caller gets
		/// the pattern now.
		/// </summary>
		public string GetFilteredCachedText(TextFilterType textFilterType, UserPlatform.Id platformId, string nonFiltered, Action<string> filteredCallback)
		{
			if (TryGetFilteredCachedText(textFilterType, platformId, nonFiltered, out var filteredText))
			{
				filteredCallback.SafeCall(filteredText);
				return filteredText;
			}
			
			TimeController.StartNow(TryToFilterText(textFilterType, nonFiltered, filteredCallback));
			return filteredText;
		}

		bool IsCanRequestFilterNow()
		{
			// With the defaults: fewer than 20 requests in flight, and the current time has
			// reached m_nextTimeToFilterRequest.
			return m_currentFilterRequestsCount < m_maxFilterRequests && Time.unscaledTime >= m_nextTimeToFilterRequest;
		}

		IEnumerator TryToFilterText(TextFilterType textFilterType, string nonFiltered, Action<string> filteredCallback)
		{
			nonFiltered = UIUtils.FilterInvalidTags(nonFiltered);
			Dictionary<string, string> filterCacheDict = GetCacheByFilterType(textFilterType);

			// Another coroutine is already asking for this text: poll every 0.01 s of real time
			// until it finishes, then read this type's cache; if nothing was cached there, the
			// pattern is delivered.
			if (m_currentFilterRequest.Contains(nonFiltered))
			{
				while (m_currentFilterRequest.Contains(nonFiltered))
					yield return new WaitForSecondsRealtime(0.01f);
				
				if (filterCacheDict.TryGetValue(nonFiltered, out var cachedFilteredText))
				{
					var filtered = ProcessFiltrationResult(textFilterType, nonFiltered, cachedFilteredText, filterCacheDict);
					filteredCallback.SafeCall(filtered);
				}
				else
				{
					filteredCallback.SafeCall(GetFilteredPattern(textFilterType));
				}
				yield break;
			}

			// Registered before any wait, so later callers for the same text join this request
			// instead of starting their own.
			m_currentFilterRequest.Add(nonFiltered);

			if (!IsCanRequestFilterNow())
				yield return new WaitUntil(IsCanRequestFilterNow);

			// The text may have been cached while this coroutine waited for a slot; then no
			// platform request is made.
			if (filterCacheDict.TryGetValue(nonFiltered, out var currentFilteredText))
			{
				var filtered = ProcessFiltrationResult(textFilterType, nonFiltered, currentFilteredText, filterCacheDict);
				filteredCallback.SafeCall(filtered);
				m_currentFilterRequest.Remove(nonFiltered);
				yield break;
			}

			// Time stamp and count are taken before the request is sent, so coroutines resuming in
			// the same frame see the slot already used.
			m_nextTimeToFilterRequest = Time.unscaledTime + m_filterRequestTimeDelta;
			m_currentFilterRequestsCount++;

			string filteredText = string.Empty;
			// filteredText stays empty unless the platform callback sets it.
			yield return Overlay.instance.TryFilterText(nonFiltered, result => filteredText = result);

			// An empty result falls back to the pattern and is not cached, so the same text is
			// requested again next time.
			if (!string.IsNullOrEmpty(filteredText))
			{
				var filtered = ProcessFiltrationResult(textFilterType, nonFiltered, filteredText, filterCacheDict);
				filteredCallback.SafeCall(filtered);
			}
			else
			{
				filteredCallback.SafeCall(GetFilteredPattern(textFilterType));
			}

			// Released only after the callback; by then the cache is filled, so a waiting
			// duplicate finds the result there.
			m_currentFilterRequestsCount--;
			m_currentFilterRequest.Remove(nonFiltered);
		}

		/// <summary>
		/// Turns the platform's result into what is shown and caches it under the input text. A
		/// nickname the platform changed at all is replaced whole by the empty pattern, so "Bad"
		/// returned as "***" is cached and shown as "". A room name becomes "****" whenever the
		/// overlay restricts user generated content.
		/// </summary>
		string ProcessFiltrationResult(TextFilterType textFilterType, string nonFiltered, string filtered, Dictionary<string, string> filterCache)
		{
			string nameBeforeFiltration = filtered;
			if ((!nonFiltered.Equals(filtered) && textFilterType == TextFilterType.Nickname) ||
			    (Overlay.instance.IsUserGeneratedContentRestricted && textFilterType == TextFilterType.Roomname))
			{
				filtered = GetFilteredPattern(textFilterType);
			}

			// Text equal to the user-created room name keeps the platform's own result, which is
			// also written back to USER_CREATED_ROOM_NAME.
			if (nonFiltered.Equals(SyncMultiplayer.NetworkGame.USER_CREATED_ROOM_NAME))
			{
				filtered = nameBeforeFiltration;
				SyncMultiplayer.NetworkGame.USER_CREATED_ROOM_NAME = nameBeforeFiltration;
			}

			filterCache[nonFiltered] = filtered;
			return filtered;
		}

		string GetFilteredPattern(TextFilterType textFilterType)
		{
			if (textFilterType == TextFilterType.Roomname)
			{
				return "****";
			}

			return string.Empty;
		}

		/// <summary>
		/// Undefined and Roomname both use the room name cache.
		/// </summary>
		Dictionary<string, string> GetCacheByFilterType(TextFilterType textFilterType)
		{
			if (textFilterType == TextFilterType.Nickname)
				return m_filteredNicknamesNamesCache;

			return m_filteredRoomsNamesCache;
		}
	}
}
