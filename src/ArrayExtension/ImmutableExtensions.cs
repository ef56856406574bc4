using System;
using System.Collections.Generic;

namespace ArrayExtension
{
	// Array helpers that leave the array they are called on untouched and return a new one, plus a few
	// queries on arrays and lists.
	public static class ImmutableExtensions
	{
		private static readonly Random m_random = new Random();

		// a copy with the item at the end
		public static T[] Add<T>(this T[] array, T item)
		{
			int length = array != null ? array.Length : 0;
			var result = new T[length + 1];
			if (length > 0)
				Array.Copy(array, result, length);
			result[length] = item;
			return result;
		}

		// the two arrays one after the other
		public static T[] Add<T>(this T[] array, T[] items)
		{
			int length = array != null ? array.Length : 0;
			int added = items != null ? items.Length : 0;
			var result = new T[length + added];
			if (length > 0)
				Array.Copy(array, result, length);
			if (added > 0)
				Array.Copy(items, 0, result, length, added);
			return result;
		}

		public static bool Contains<T>(this T[] array, T item)
		{
			return array != null && Array.IndexOf(array, item) >= 0;
		}

		public static T[] Copy<T>(this T[] array)
		{
			return array != null ? (T[])array.Clone() : new T[0];
		}

		// the first item that matches, or the default
		public static T Find<T>(this T[] array, Predicate<T> match)
		{
			if (array == null)
				return default(T);
			return Array.Find(array, match);
		}

		public static bool IsNonEmpty<T>(this T[] array)
		{
			return array != null && array.Length > 0;
		}

		// same length and equal items in the same order (two nulls are equal)
		public static bool SequenceEqual<T>(T[] lhs, T[] rhs)
		{
			if (ReferenceEquals(lhs, rhs))
				return true;
			if (lhs == null || rhs == null || lhs.Length != rhs.Length)
				return false;
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			for (int i = 0; i < lhs.Length; i++)
			{
				if (!comparer.Equals(lhs[i], rhs[i]))
					return false;
			}
			return true;
		}

		// puts the items in a random order, in place
		public static void Shuffle<T>(this IList<T> list)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = m_random.Next(i + 1);
				T item = list[i];
				list[i] = list[j];
				list[j] = item;
			}
		}
	}
}
