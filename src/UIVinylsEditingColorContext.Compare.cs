using System.Collections.Generic;

// The other part of the vinyl colour screen: comparing the layer's colours with the copy it started from.
public partial class UIVinylsEditingColorContext
{
	private static bool SequenceEqual<T>(IList<T> a, IList<T> b)
	{
		if (a == null || b == null)
		{
			return a == b;
		}
		if (a.Count != b.Count)
		{
			return false;
		}
		EqualityComparer<T> comparer = EqualityComparer<T>.Default;
		for (int i = 0; i < a.Count; i++)
		{
			if (!comparer.Equals(a[i], b[i]))
			{
				return false;
			}
		}
		return true;
	}
}
