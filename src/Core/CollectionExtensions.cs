using System;
using System.Collections.Generic;

namespace Core
{
	// Queries on lists without the allocations of LINQ.
	public static class CollectionExtensions
	{
		// true if an item matches
		public static bool HasAny<T>(this IList<T> list, Predicate<T> match)
		{
			if (list == null)
				return false;
			for (int i = 0, count = list.Count; i < count; i++)
			{
				if (match(list[i]))
					return true;
			}
			return false;
		}
	}
}
