using System;

namespace DI
{
    // A field that DependencyInjector fills with the service of its type.
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DependencyAttribute : Attribute
    {
    }
}
