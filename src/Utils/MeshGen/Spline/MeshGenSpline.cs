using System.Collections.Generic;
using UnityEngine;

namespace Utils.MeshGen.Spline
{
	// A mesh extruded along a line of points (local to the object): the shape (a cross-section of vertices,
	// x across and y up) is repeated at each point, turned along the line.
	public class MeshGenSpline : MonoBehaviour
	{
		public Vector3[] points = new Vector3[0];
		public VertexData2D[] shape =
		{
			new VertexData2D { vertex = new Vector3(-0.05f, 0f, 0f), normal = Vector3.left, uCoord = 0f },
			new VertexData2D { vertex = new Vector3(0f, 0.1f, 0f), normal = Vector3.up, uCoord = 0.5f },
			new VertexData2D { vertex = new Vector3(0.05f, 0f, 0f), normal = Vector3.right, uCoord = 1f },
		};

		public Mesh mesh { get; private set; }

		public void Extrude()
		{
			if (points == null || points.Length < 2 || shape == null || shape.Length < 2)
			{
				return;
			}
			int columns = shape.Length;
			var vertices = new List<Vector3>(points.Length * columns);
			var normals = new List<Vector3>(points.Length * columns);
			var uv = new List<Vector2>(points.Length * columns);
			float along = 0f;
			for (int i = 0; i < points.Length; i++)
			{
				Vector3 previous = points[Mathf.Max(0, i - 1)];
				Vector3 next = points[Mathf.Min(points.Length - 1, i + 1)];
				Vector3 forward = (next - previous).sqrMagnitude > 0.000001f ? (next - previous).normalized : Vector3.forward;
				Quaternion turn = Quaternion.LookRotation(forward, Vector3.up);
				if (i > 0)
				{
					along += Vector3.Distance(points[i - 1], points[i]);
				}
				foreach (VertexData2D v in shape)
				{
					vertices.Add(points[i] + turn * v.vertex);
					normals.Add(turn * v.normal);
					uv.Add(new Vector2(v.uCoord, along));
				}
			}
			var triangles = new List<int>();
			for (int i = 0; i < points.Length - 1; i++)
			{
				for (int j = 0; j < columns - 1; j++)
				{
					int a = i * columns + j;
					int b = a + 1;
					int c = a + columns;
					int d = c + 1;
					triangles.AddRange(new[] { a, c, b, b, c, d });
				}
			}
			mesh = new Mesh { vertices = vertices.ToArray(), normals = normals.ToArray(), uv = uv.ToArray(), triangles = triangles.ToArray() };
			MeshFilter filter = GetComponent<MeshFilter>() ?? gameObject.AddComponent<MeshFilter>();
			filter.sharedMesh = mesh;
		}

		// the point of the line nearest to a point of the world
		public Vector3 GetClosestPoint(Vector3 worldPoint)
		{
			if (points == null || points.Length == 0)
			{
				return transform.position;
			}
			Vector3 local = transform.InverseTransformPoint(worldPoint);
			Vector3 best = points[0];
			float bestDistance = float.MaxValue;
			for (int i = 0; i < points.Length - 1; i++)
			{
				Vector3 a = points[i];
				Vector3 ab = points[i + 1] - a;
				float t = ab.sqrMagnitude < 0.000001f ? 0f : Mathf.Clamp01(Vector3.Dot(local - a, ab) / ab.sqrMagnitude);
				Vector3 candidate = a + ab * t;
				float distance = (candidate - local).sqrMagnitude;
				if (distance < bestDistance)
				{
					bestDistance = distance;
					best = candidate;
				}
			}
			if (points.Length == 1)
			{
				best = points[0];
			}
			return transform.TransformPoint(best);
		}
	}
}
