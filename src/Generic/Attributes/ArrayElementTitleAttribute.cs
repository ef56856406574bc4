using System;

namespace Generic.Attributes
{
	// Names the elements of a serialized list in the editor by one of their fields (CustomCameraPresets).
	[AttributeUsage(AttributeTargets.Field)]
	public class ArrayElementTitleAttribute : Attribute
	{
		public readonly string varName;

		public ArrayElementTitleAttribute(string elementTitleVar)
		{
			varName = elementTitleVar;
		}
	}
}
