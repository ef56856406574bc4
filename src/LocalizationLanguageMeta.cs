using UnityEngine;

// A language the game has texts for.
public class LocalizationLanguageMeta
{
	public SystemLanguage languageType;
	public string title;
}
