using System;
using System.Collections.Generic;
using Pool;

namespace Utility
{
	// Array helpers that treat a null array as empty and return new arrays.
	public static class ArrayUtils
	{
		public static int GetLength<T>(this T[] array)
		{
			return array != null ? array.Length : 0;
		}

		// a copy with the new length: cut, or padded with defaults
		public static T[] Resize<T>(this T[] array, int length)
		{
			var result = new T[Math.Max(0, length)];
			if (array != null)
				Array.Copy(array, result, Math.Min(array.Length, result.Length));
			return result;
		}

		// the items that match
		public static T[] Filter<T>(this T[] array, Predicate<T> match)
		{
			if (array == null)
				return new T[0];
			List<T> list = ListPool<T>.Get();
			foreach (T item in array)
			{
				if (match(item))
					list.Add(item);
			}
			T[] result = list.ToArray();
			ListPool<T>.Release(list);
			return result;
		}

		// the items that match, converted
		public static TOut[] Convert<TIn, TOut>(this TIn[] array, Predicate<TIn> match, Func<TIn, TOut> converter)
		{
			if (array == null)
				return new TOut[0];
			List<TOut> list = ListPool<TOut>.Get();
			foreach (TIn item in array)
			{
				if (match(item))
					list.Add(converter(item));
			}
			TOut[] result = list.ToArray();
			ListPool<TOut>.Release(list);
			return result;
		}
	}
}
