// Stand-in for namespaces of the PelvaLix family of libraries (PelvaLixCore, PelvaLixPhysics, PelvaLixDriftSpec,
// MyNet.PelvaLixUnity, CarXDS.Engine) that the game imports but takes no type from; each holds one internal marker
// so the namespace exists.
namespace PelvaLixCore.ExtraProject
{
    internal static class NamespaceMarker
    {
    }
}

namespace PelvaLixPhysics
{
    internal static class NamespaceMarker
    {
    }
}

namespace PelvaLixDriftSpec
{
    internal static class NamespaceMarker
    {
    }
}

namespace MyNet.PelvaLixUnity.GameData
{
    internal static class NamespaceMarker
    {
    }
}

namespace MyNet.PelvaLixUnity.Gameplay.DriftGame
{
    internal static class NamespaceMarker
    {
    }
}

namespace CarXDS.Engine
{
    internal static class NamespaceMarker
    {
    }
}
