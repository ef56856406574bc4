/*
 * Declares a class-only, single-use attribute holding one readonly flag, true by default.
 */
using System;

[AttributeUsage(AttributeTargets.Class,AllowMultiple = false)]
public class AudioFXBlockerAttribute : Attribute
{
	public readonly bool isBlocker;

	public AudioFXBlockerAttribute(bool isBlocker = true)
	{
		this.isBlocker = isBlocker;
	}
}
