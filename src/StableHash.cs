// A string's hash that is the same in every run of the program, as string.GetHashCode is on Unity's Mono
// runtime (on .NET it changes from run to run): for the names of files that must be found again.
public static class StableHash
{
	public static int GetStableHashCode(this string text)
	{
		int hash = 5381;
		foreach (char c in text)
		{
			hash = (hash * 33) ^ c;
		}
		return hash;
	}
}
