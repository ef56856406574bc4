using System;

[AttributeUsage(AttributeTargets.Class,AllowMultiple = false)]
public class RaycastBlockerAttribute : Attribute
{
	public readonly bool isBlocker;

	/// <summary>
	/// Omitting the argument marks the class as a raycast blocker.
	/// </summary>
	public RaycastBlockerAttribute(bool isBlocker = true)
	{
		this.isBlocker = isBlocker;
	}
}
