/*
 * Serializable value type that holds a vertex position, its normal and a single u texture
 * coordinate.
 */
using System;
using UnityEngine;

namespace Utils.MeshGen.Spline
{
    [Serializable]
    public struct VertexData2D
    {
        public Vector3 vertex;
        public Vector3 normal;
        public float uCoord;
    }
}
