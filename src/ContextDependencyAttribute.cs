using System;

// A field of a context that its ContextOwner fills with another context of the field's type.
[AttributeUsage(AttributeTargets.Field)]
public class ContextDependencyAttribute : Attribute
{
}
