using UnityEngine;

namespace TrackLayout.Builders
{
	// The arrays of a mesh being built.
	public struct MeshData
	{
		public Vector3[] vertices;
		public int[] triangles;
		public Vector3[] normals;
		public Vector2[] uv;
	}
}
