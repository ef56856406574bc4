// Stand-in for namespaces of the PelvaLix family of libraries (PelvaLixCore, PelvaLixPhysics, PelvaLixDriftSpec,
// MyNet.PelvaLixUnity, CarXDS.Engine) that the game imports; the ones it takes nothing from hold one internal
// marker so the namespace exists.
namespace PelvaLixCore.ExtraProject
{
    using System.Collections.Generic;

    public static class ListExtensions
    {
        static readonly System.Random s_random = new System.Random();

        // puts the items in a random order (Fisher-Yates)
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = s_random.Next(i + 1);
                T item = list[i];
                list[i] = list[j];
                list[j] = item;
            }
        }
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
