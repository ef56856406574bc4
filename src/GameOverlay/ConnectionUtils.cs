using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameOverlay
{
	// Whether the game's online services can be reached: a ping of the web backend, answered through the
	// callback; an answer is reused for a while.
	public static class ConnectionUtils
	{
		private static bool m_lastResult;
		private static float m_lastCheckTime = float.MinValue;
		private static float m_cacheSeconds;

		public static void IsInternetAccessAvailable(Action<bool> callback, float timeoutSeconds, float cacheSeconds)
		{
			if (Time.realtimeSinceStartup - m_lastCheckTime < m_cacheSeconds)
			{
				callback.SafeCall(m_lastResult);
				return;
			}
			TimeController.StartNow(Check(callback, timeoutSeconds, cacheSeconds));
		}

		private static IEnumerator Check(Action<bool> callback, float timeoutSeconds, float cacheSeconds)
		{
			bool done = false;
			bool success = false;
			GameSync.apiClient.CallPost<Dictionary<string, string>>(WebBackend.METHOD_PING, (answer, error) =>
			{
				success = !error.isError;
				done = true;
			}, null, null);

			float timeOut = Time.realtimeSinceStartup + timeoutSeconds;
			while (!done && Time.realtimeSinceStartup < timeOut)
				yield return null;

			m_lastResult = done && success;
			m_lastCheckTime = Time.realtimeSinceStartup;
			m_cacheSeconds = cacheSeconds;
			callback.SafeCall(m_lastResult);
		}
	}
}
