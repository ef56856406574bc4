/*
 * Pairs a path with a numeric id and holds data only.
 */
using UnityEngine;

namespace GameOverlay
{
    public class UGCDescriptor
    {
        public string path;
        public ulong id;
    }
}
