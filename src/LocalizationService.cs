using System;
using System.Collections.Generic;
using UnityEngine;

// The game's texts in the current language. Each language is a text file Resources/Localization/<Language>,
// a "key=text" line a key; a key without a text is shown as itself.
public static class LocalizationService
{
	private const string FOLDER = "Localization/";
	private const string LANGUAGE_PREFS_KEY = "language";

	private static readonly Dictionary<SystemLanguage, Dictionary<string, string>> m_texts = new Dictionary<SystemLanguage, Dictionary<string, string>>();
	private static List<LocalizationLanguageMeta> m_languages;
	private static LocalizationLanguageMeta m_current;

	public static event Action onLanguageChanged;

	// the web config may ask for the language list; this build has it in its resources
	public static bool languageMetaRequested => false;
	public static bool languageMetaResolved => true;

	public static IList<LocalizationLanguageMeta> allLanguagesMeta
	{
		get
		{
			if (m_languages == null)
			{
				m_languages = new List<LocalizationLanguageMeta>();
				foreach (TextAsset asset in Resources.LoadAll<TextAsset>(FOLDER))
				{
					if (Enum.TryParse(asset.name, out SystemLanguage language))
					{
						m_languages.Add(new LocalizationLanguageMeta { languageType = language, title = asset.name });
					}
				}
			}
			return m_languages;
		}
	}

	public static LocalizationLanguageMeta languageMeta
	{
		get
		{
			if (m_current == null)
			{
				string saved = PlayerPrefs.GetString(LANGUAGE_PREFS_KEY, SystemLanguage.English.ToString());
				m_current = Find(Enum.TryParse(saved, out SystemLanguage language) ? language : SystemLanguage.English)
					?? Find(SystemLanguage.English)
					?? new LocalizationLanguageMeta { languageType = SystemLanguage.English, title = "English" };
			}
			return m_current;
		}
	}

	private static LocalizationLanguageMeta Find(SystemLanguage language)
	{
		foreach (LocalizationLanguageMeta meta in allLanguagesMeta)
		{
			if (meta.languageType == language)
			{
				return meta;
			}
		}
		return null;
	}

	private static Dictionary<string, string> Texts(SystemLanguage language)
	{
		if (!m_texts.TryGetValue(language, out Dictionary<string, string> texts))
		{
			texts = new Dictionary<string, string>();
			TextAsset asset = Resources.Load<TextAsset>(FOLDER + language);
			if (asset != null)
			{
				foreach (string line in asset.text.Split('\n'))
				{
					int separator = line.IndexOf('=');
					if (separator > 0)
					{
						texts[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).TrimEnd('\r').Replace("\\n", "\n");
					}
				}
			}
			m_texts[language] = texts;
		}
		return texts;
	}

	public static string Localize(string key)
	{
		return GetLanguageTranslate(languageMeta.languageType, key);
	}

	public static string LocalizeFormat(string key, params object[] args)
	{
		return GetLanguageTranslate(languageMeta.languageType, key, args);
	}

	public static string GetLanguageTranslate(SystemLanguage language, string key, params object[] args)
	{
		if (string.IsNullOrEmpty(key))
		{
			return string.Empty;
		}
		string text = Texts(language).TryGetValue(key, out string found) ? found : key;
		return args == null || args.Length == 0 ? text : string.Format(text, args);
	}

	public static bool IsKeyExist(string key)
	{
		return key != null && Texts(languageMeta.languageType).ContainsKey(key);
	}

	public static List<string> GetAllKeysWithPrefix(string prefix)
	{
		var keys = new List<string>();
		foreach (string key in Texts(languageMeta.languageType).Keys)
		{
			if (key.StartsWith(prefix, StringComparison.Ordinal))
			{
				keys.Add(key);
			}
		}
		keys.Sort(StringComparer.Ordinal);
		return keys;
	}

	// chooses the language (kept for the next start); the callback learns whether it has texts
	public static void SetLanguage(SystemLanguage language, Action<bool> onDone, bool force = false)
	{
		LocalizationLanguageMeta meta = Find(language);
		if (meta == null)
		{
			onDone?.Invoke(false);
			return;
		}
		if (force || meta != m_current)
		{
			m_current = meta;
			PlayerPrefs.SetString(LANGUAGE_PREFS_KEY, language.ToString());
			PlayerPrefs.Save();
			onLanguageChanged?.Invoke();
		}
		onDone?.Invoke(true);
	}

	// drops the loaded texts, to be read again (a restart of the game)
	public static void ClearData()
	{
		m_texts.Clear();
		m_languages = null;
		m_current = null;
	}
}
