// Stand-in for the SimpleJSON plug-in (SimpleJSON): attributes that steer the reflective serialiser.
using System;

namespace SimpleJSON
{
    // The member is never written or read, whatever its visibility.
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Event, Inherited = true, AllowMultiple = false)]
    public sealed class JsonIgnoreAttribute : Attribute
    {
    }

    // The member is written and read even when it is not public.
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class JsonSerializeAttribute : Attribute
    {
    }
}
