using System;
using System.Globalization;
using UnityEngine;

// Calls of delegates that may be unset: Call skips an unset one; SafeCall also keeps an exception in a
// handler from breaking the caller, logging it instead.
public static class GeneralExtensions
{
	public static void Call(this Action action)
	{
		action?.Invoke();
	}

	public static void Call<T>(this Action<T> action, T arg)
	{
		action?.Invoke(arg);
	}

	public static void Call<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
	{
		action?.Invoke(arg1, arg2);
	}

	public static void Call<T1, T2, T3>(this Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
	{
		action?.Invoke(arg1, arg2, arg3);
	}

	public static void SafeCall(this Action action)
	{
		try
		{
			action?.Invoke();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	public static void SafeCall<T>(this Action<T> action, T arg)
	{
		try
		{
			action?.Invoke(arg);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	public static void SafeCall<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
	{
		try
		{
			action?.Invoke(arg1, arg2);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	public static bool TryParseInvariant(string text, out float value)
	{
		return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}
}
