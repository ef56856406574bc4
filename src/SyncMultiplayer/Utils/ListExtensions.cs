using System.Collections.Generic;

namespace SyncMultiplayer.Utils
{
	public static class ListExtensions
	{
		// removes the item at the index by moving the last item there (the order is not kept)
		public static void RemoveAtSwapBack<T>(this List<T> list, int index)
		{
			int last = list.Count - 1;
			list[index] = list[last];
			list.RemoveAt(last);
		}
	}
}
