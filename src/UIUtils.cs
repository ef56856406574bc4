using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using DB;
using DB.Meta;
using DI;
using GameOverlay;
using UnityEngine;
using UnityEngine.EventSystems;

// Text and UI helpers of the screens: numbers with digit groups, times, colours from hex, rich-text tag
// filtering and NGUI-to-TextMesh-Pro tag conversion, cup norms and best results of tracks, child cleanup.
public static class UIUtils
{
	public enum ECup
	{
		First = RaceResultNorm.GOLD,
		Second = RaceResultNorm.SILVER,
		Third = RaceResultNorm.BRONZE
	}

	// digit groups split by spaces, "." for decimals
	public static readonly NumberFormatInfo numbersFormatter = new NumberFormatInfo
	{
		NumberGroupSeparator = " ",
		NumberDecimalSeparator = ".",
		NumberGroupSizes = new[] { 3 }
	};

	private static readonly string[] m_numbers = new string[256];

	// NGUI tags: [rrggbb], [rrggbbaa], [-], [b] [/b], [i] [/i], [u] [/u], [s] [/s], [sub] [/sub], [sup] [/sup], [url=..] [/url], [c] [/c]
	private static readonly Regex m_nguiColor = new Regex(@"\[([0-9a-fA-F]{6}(?:[0-9a-fA-F]{2})?)\]");
	private static readonly Regex m_nguiTag = new Regex(@"\[(?:-|/?(?:b|i|u|s|c|sub|sup|url(?:=[^\]]*)?)|[0-9a-fA-F]{6}(?:[0-9a-fA-F]{2})?)\]");
	// the rich-text tags but the colours and links the game's own texts carry (names, chat lines)
	private static readonly Regex m_richTag = new Regex(@"<\/?(?!(?:color|link)\b)[a-zA-Z#][^<>]*>");

	#region Numbers and times

	public static string DigitsWithSeparate(this int value)
	{
		return value.ToString("N0", numbersFormatter);
	}

	public static string DigitsWithSeparate(this long value)
	{
		return value.ToString("N0", numbersFormatter);
	}

	// rounded to a whole number
	public static string DigitsWithSeparate(this float value)
	{
		return Mathf.RoundToInt(value).ToString("N0", numbersFormatter);
	}

	// a small number's text without allocating it again
	public static string NumToString(uint value)
	{
		if (value >= m_numbers.Length)
			return value.ToString(CultureInfo.InvariantCulture);
		return m_numbers[value] ?? (m_numbers[value] = value.ToString(CultureInfo.InvariantCulture));
	}

	// "m:ss.fff"
	public static string TimeToMSMString(float seconds)
	{
		if (seconds < 0f)
			seconds = 0f;
		TimeSpan t = TimeSpan.FromSeconds(seconds);
		return $"{(int)t.TotalMinutes}:{t.Seconds:00}.{t.Milliseconds:000}";
	}

	// a time not yet known shows as dashes
	public static string TimeToMSMString(float? seconds)
	{
		return seconds.HasValue ? TimeToMSMString(seconds.Value) : "-:--.---";
	}

	// "h:mm:ss"
	public static string TimeToHMSString(long seconds)
	{
		if (seconds < 0)
			seconds = 0;
		TimeSpan t = TimeSpan.FromSeconds(seconds);
		return $"{(int)t.TotalHours}:{t.Minutes:00}:{t.Seconds:00}";
	}

	// "h:mm:ss.fff", the hours only when there are any
	public static string TimeToHMSMString(float seconds)
	{
		if (seconds < 0f)
			seconds = 0f;
		TimeSpan t = TimeSpan.FromSeconds(seconds);
		if (t.TotalHours >= 1)
			return $"{(int)t.TotalHours}:{t.Minutes:00}:{t.Seconds:00}.{t.Milliseconds:000}";
		return $"{t.Minutes:00}:{t.Seconds:00}.{t.Milliseconds:000}";
	}

	public static string TimeToHMSMString(float? seconds)
	{
		return seconds.HasValue ? TimeToHMSMString(seconds.Value) : "--:--.---";
	}

	// "hh:mm"
	public static string TimeToHH_MMString(int hours, int minutes)
	{
		return $"{hours:00}:{minutes:00}";
	}

	public static string GetDayString(int days)
	{
		return new LocalizationKeys.Key(days == 1 ? "day" : "days").Localized();
	}

	#endregion

	#region Colours and tags

	// 0xRRGGBBAA
	public static Color HexToColor(uint rgba)
	{
		return new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
	}

	// "rrggbb" or "rrggbbaa", with or without "#"; white if unreadable
	public static Color HexToColor(string hex)
	{
		if (string.IsNullOrEmpty(hex))
			return Color.white;
		hex = hex.TrimStart('#');
		uint value;
		if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
			return Color.white;
		if (hex.Length == 6)
			value = (value << 8) | 0xFF;
		return HexToColor(value);
	}

	// "$" in white before the text
	public static string AddWhiteDollarSignAtStart(string text)
	{
		return "<color=#FFFFFF>$</color>" + text;
	}

	// Removes the rich-text tags a player could type (<size>, <sprite>, ...) but colours and links and, unless
	// they are kept for conversion, the NGUI tags too.
	public static string FilterInvalidTags(string text, bool keepNGUIColorTags = false)
	{
		if (string.IsNullOrEmpty(text))
			return text;
		text = m_richTag.Replace(text, string.Empty);
		if (!keepNGUIColorTags)
			text = m_nguiTag.Replace(text, string.Empty);
		return text;
	}

	// NGUI colours ([rrggbb] .. [-]) as TextMesh Pro colour tags
	public static string ConvertNGUIColorToRich(this string text)
	{
		if (string.IsNullOrEmpty(text) || text.IndexOf('[') < 0)
			return text;
		text = m_nguiColor.Replace(text, m => "<color=#" + m.Groups[1].Value + ">");
		return text.Replace("[-]", "</color>");
	}

	// all NGUI tags as TextMesh Pro tags
	public static string ConvertNGUIToTMPTags(string text)
	{
		if (string.IsNullOrEmpty(text) || text.IndexOf('[') < 0)
			return text;
		text = ConvertNGUIColorToRich(text);
		var result = new StringBuilder(text);
		foreach (string tag in new[] { "b", "i", "u", "s", "sub", "sup" })
		{
			result.Replace("[" + tag + "]", "<" + tag + ">");
			result.Replace("[/" + tag + "]", "</" + tag + ">");
		}
		result.Replace("[c]", string.Empty).Replace("[/c]", string.Empty);
		return Regex.Replace(result.ToString(), @"\[url=([^\]]*)\](.*?)\[/url\]", "<link=\"$1\">$2</link>");
	}

	// the sprite of a player's platform after the name, when players of several platforms meet
	public static string GetPlatfomIconTagIfNeed(UserPlatform.Id platform)
	{
		if (platform == UserPlatform.Id.Unknown || !UserPlatform.IsNeedShowLocalPlatformIcon(platform))
			return string.Empty;
		return " <sprite name=\"" + platform.ToString().ToLowerInvariant() + "\">";
	}

	#endregion

	#region UI objects

	public static void DestroyChildren(this Transform parent)
	{
		if (parent == null)
			return;
		for (int i = parent.childCount - 1; i >= 0; i--)
			UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
	}

	public static bool IsPointerOverGameObject()
	{
		EventSystem eventSystem = EventSystem.current;
		return eventSystem != null && eventSystem.IsPointerOverGameObject();
	}

	// a screen method was called without what it needs
	public static void LogNullReference(string where, string what)
	{
		GameLog.Print(AlertLevel.Error, "System", $"{where}: {what} is null");
	}

	#endregion

	#region Races

	public static string GetRaceModeLocalizedName(RaceMode mode)
	{
		switch (mode)
		{
			case RaceMode.Drift:
				return LocalizationKeys.singlemode_dirft.Localized();
			case RaceMode.TimeAttack:
				return LocalizationKeys.singlemode_timeattack.Localized();
			case RaceMode.Freeride:
				return LocalizationKeys.singlemode_training.Localized();
			case RaceMode.XDS:
				return LocalizationKeys.singlemode_xds.Localized();
		}
		return new LocalizationKeys.Key("singlemode_" + mode.ToString().ToLowerInvariant()).Localized();
	}

	// what the cups of a race are measured in
	public static string CupNormToString(bool isTimeAttack)
	{
		return isTimeAttack ? LocalizationKeys.TimeCaption.Localized() : LocalizationKeys.drift_points.Localized();
	}

	public static string GetCupNormAsString(RaceResultNorm norms, ECup cup)
	{
		if (norms == null)
			return string.Empty;
		float norm = norms.GetNorm((int)cup);
		return norms.isTime ? TimeToMSMString(norm) : norm.DigitsWithSeparate();
	}

	public static int GetCupNormAward(RaceResultNorm norms, ECup cup)
	{
		return norms != null ? norms.GetAward((int)cup) : 0;
	}

	// the cup norms of the track for the selected car and setup, in the mode given or last raced there
	public static RaceResultNorm GetLastNorms(int trackId, RaceMode? mode = null)
	{
		GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
		int carId = prefs.globals.lastCarId;
		RaceMode raceMode = mode ?? prefs.stats.GetLastRaceModeForTrack(trackId);
		return DependencyInjector.Resolve<BaseModel>().GetNorms(carId, prefs.carSettings.GetProfileIdForCar(carId), trackId, raceMode);
	}

	// the best result on the track with the selected car and setup
	public static RaceResult GetRaceResult(int trackId, RaceMode mode)
	{
		GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
		int carId = prefs.globals.lastCarId;
		return prefs.stats.GetRaceResult(trackId, carId, prefs.carSettings.GetProfileIdForCar(carId), mode);
	}

	public static string MakeViewBestDriftPoints(int trackId)
	{
		RaceResult result = GetRaceResult(trackId, RaceMode.Drift);
		float? points = result != null ? result.recordDriftPoints : (float?)null;
		return points.HasValue && points.Value > 0f ? points.Value.DigitsWithSeparate() : "-";
	}

	public static string MakeViewBestTimeAttackPoints(int trackId)
	{
		RaceResult result = GetRaceResult(trackId, RaceMode.TimeAttack);
		float? lap = result != null ? result.GetBestLapTime() : (float?)null;
		return lap.HasValue && lap.Value > 0f ? TimeToMSMString(lap.Value) : "-";
	}

	#endregion
}
