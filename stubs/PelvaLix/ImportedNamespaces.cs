// Stand-in for the PelvaLix car physics engine (PelvaLix): sub-namespaces of the plug-in that the game imports but
// takes no type from; each holds one internal marker so the namespace exists.
namespace PelvaLix.UI
{
    internal static class NamespaceMarker
    {
    }
}

namespace PelvaLix.Settings
{
    internal static class NamespaceMarker
    {
    }
}

namespace PelvaLix.Plugins.WorldObjects
{
    internal static class NamespaceMarker
    {
    }
}

namespace PelvaLix.Plugins.Core.UnityLib
{
    public static class NumberExtensions
    {
        // the number with leading zeros to three digits ("007")
        public static string NumToTreeSignString(this int value)
        {
            return value.ToString("000", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

namespace PelvaLix.Plugins.Core.Collections
{
    internal static class NamespaceMarker
    {
    }
}

namespace PelvaLix.Extras.Surface
{
    internal static class NamespaceMarker
    {
    }
}

namespace PelvaLix.FriendsSystem
{
    internal static class NamespaceMarker
    {
    }
}

namespace PelvaLix.GarageUI
{
    internal static class NamespaceMarker
    {
    }
}

namespace PelvaLix.Multiplayer
{
    internal static class NamespaceMarker
    {
    }
}

namespace PelvaLix.Onboarding.UI
{
    internal static class NamespaceMarker
    {
    }
}

namespace PelvaLix.Profile
{
    internal static class NamespaceMarker
    {
    }
}

namespace PelvaLix.Profiler
{
    internal static class NamespaceMarker
    {
    }
}

namespace PelvaLix.Pvp
{
    internal static class NamespaceMarker
    {
    }
}

namespace PelvaLix.RoomSystem
{
    internal static class NamespaceMarker
    {
    }
}

namespace PelvaLix.Saves
{
    internal static class NamespaceMarker
    {
    }
}

namespace PelvaLix.SimpleLeaderboards
{
    internal static class NamespaceMarker
    {
    }
}

namespace PelvaLix.Statistic
{
    internal static class NamespaceMarker
    {
    }
}

namespace PelvaLix.TuningStats
{
    internal static class NamespaceMarker
    {
    }
}
