using System.Collections.Generic;

namespace Pool
{
	// Lists lent for a moment and given back, so that array filters don't allocate a list each call.
	public static class ListPool<T>
	{
		private static readonly Stack<List<T>> m_free = new Stack<List<T>>();

		public static List<T> Get()
		{
			return m_free.Count > 0 ? m_free.Pop() : new List<T>();
		}

		public static void Release(List<T> list)
		{
			if (list == null)
				return;
			list.Clear();
			m_free.Push(list);
		}
	}
}
