/*
 * Declares a repeatable method attribute that binds a method to a GameInput action with input
 * flags. It also caches the reflection lookup of these attributes for each method.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class GameHotkeyAttribute : Attribute
{
	public readonly GameInput.ActionType actionType;
	public readonly bool skipInputFX;
	public readonly bool repeat;
	public readonly bool useFocus;

	public GameHotkeyAttribute(GameInput.ActionType actionType, bool skipInputFX = false, bool repeat = false, bool showOnce = true, bool useFocus = true)
	{
		this.actionType = actionType;
		this.skipInputFX = skipInputFX;
		// Clearing showOnce forces repeat on, so repeat is true when either repeat is set or
		// showOnce is false.
		this.repeat = repeat || !showOnce;
		this.useFocus = useFocus;
	}

	private static Dictionary<MethodInfo, GameHotkeyAttribute[]> m_cacheMethodAttributes = new Dictionary<MethodInfo, GameHotkeyAttribute[]>();

	public static GameHotkeyAttribute[] GetAttributes(MethodInfo m)
	{
		GameHotkeyAttribute[] attributes;

		// The result, including an empty array, is cached per MethodInfo, so reflection runs only
		// once for each method.
		if (!m_cacheMethodAttributes.TryGetValue(m, out attributes))
		{
			attributes = Attribute.GetCustomAttributes(m,typeof(GameHotkeyAttribute)) as GameHotkeyAttribute[];
			m_cacheMethodAttributes[m] = attributes;
		}

		return attributes;
	}
}
