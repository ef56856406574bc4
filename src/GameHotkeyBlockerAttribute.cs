/*
 * Declares a class-only, single-use attribute holding one readonly flag, true by default.
 */
using System;

[AttributeUsage(AttributeTargets.Class,AllowMultiple = false)]
public class GameHotkeyBlockerAttribute : Attribute
{
	public readonly bool isBlocker;

	public GameHotkeyBlockerAttribute(bool isBlocker = true)
	{
		this.isBlocker = isBlocker;
	}
}
