/*
 * Records, for each popup type string, the local date and time it was last shown, and saves after
 * each update.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace PrefsModels
{
	public class PopupLastShownModel : BasePrefsModel
	{
		[JsonSerialize]
		private Dictionary<string, DateTime> m_data = new Dictionary<string, DateTime>();

		public DateTime GetPopupLastShownDate(string popupType)
		{
			DateTime value;
			if (m_data.TryGetValue(popupType, out value))
			{
				return value;
			}
			// A type that was never shown yields DateTime.MinValue, which lies before any real
			// timestamp.
			return DateTime.MinValue;
		}

		public DateTime UpdatePopupLastShownDate(string popupType)
		{
			// Local time from DateTime.Now; the same value is stored and returned.
			DateTime now = DateTime.Now;
			m_data[popupType] = now;
			Save();
			return now;
		}
	}
}
