using System;
using System.Collections.Generic;

// Folds and maps of collections (LocksModel counts its unlocked content, GameLog lists its crash files).
public static class EnumerableExtensions
{
	// the accumulator carried through the items: accumulate(item, accumulator) for each item in order
	public static TAccumulate Reduce<T, TAccumulate>(this IEnumerable<T> items, TAccumulate seed, Func<T, TAccumulate, TAccumulate> accumulate)
	{
		TAccumulate result = seed;
		if (items == null)
			return result;
		foreach (T item in items)
			result = accumulate(item, result);
		return result;
	}

	// a new list of every item converted
	public static List<TOut> Map<T, TOut>(this IEnumerable<T> items, Func<T, TOut> converter)
	{
		var result = new List<TOut>();
		if (items == null)
			return result;
		foreach (T item in items)
			result.Add(converter(item));
		return result;
	}
}
