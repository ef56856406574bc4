// The game's version: shown in the main menu, compared with the last one run for the patch notes and the
// news dialog, and written into multiplayer rooms (only clients of the same network version meet).
public static class GameVersion
{
	private const int MAJOR = 2;
	private const int MINOR = 16;
	private const int PATCH = 0;

	public static string versionAsString
	{
		get { return $"{MAJOR}.{MINOR}.{PATCH}"; }
	}

	// major * 10000 + minor * 100 + patch
	public static int version
	{
		get { return ToNumber(MAJOR, MINOR, PATCH); }
	}

	// clients of the same major and minor version play together
	public static string networkVersion
	{
		get { return $"{MAJOR}.{MINOR}"; }
	}

	// the number of a "major.minor.patch" text; 0 for an empty or unreadable one
	public static int ParseVersion(string text)
	{
		if (string.IsNullOrEmpty(text))
			return 0;
		string[] parts = text.Trim().Split('.');
		int[] numbers = new int[3];
		for (int i = 0; i < parts.Length && i < numbers.Length; i++)
		{
			if (!int.TryParse(parts[i], out numbers[i]) || numbers[i] < 0)
				return 0;
		}
		return ToNumber(numbers[0], numbers[1], numbers[2]);
	}

	private static int ToNumber(int major, int minor, int patch)
	{
		return major * 10000 + minor * 100 + patch;
	}
}
