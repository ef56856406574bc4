using TrackLayout.Style;
using UnityEngine;

namespace TrackLayout.Builders
{
	// Meshes of the track's lines.
	public static class GeometryBuilder
	{
		// a strip of the style's width along the points, shifted sideways by its bias and lifted along up by its
		// normal bias; a slope size adds a sloped edge strip on each side; a closed style joins the ends
		public static void BuildMeshLine(Vector3[] points, MeshLineStyle style, Vector3 up, ref MeshData meshData)
		{
			int count = points != null ? points.Length : 0;
			if (count < 2)
			{
				meshData.vertices = new Vector3[0];
				meshData.triangles = new int[0];
				meshData.normals = new Vector3[0];
				meshData.uv = new Vector2[0];
				return;
			}

			bool slope = style.slopeSize > 0f;
			int columns = slope ? 4 : 2;
			int rows = style.closed ? count + 1 : count;
			var vertices = new Vector3[rows * columns];
			var normals = new Vector3[rows * columns];
			var uv = new Vector2[rows * columns];
			float half = style.width * 0.5f;
			float along = 0f;

			for (int row = 0; row < rows; row++)
			{
				int i = row % count;
				Vector3 previous = points[i > 0 ? i - 1 : (style.closed ? count - 1 : 0)];
				Vector3 next = points[i < count - 1 ? i + 1 : (style.closed ? 0 : count - 1)];
				Vector3 tangent = next - previous;
				if (tangent.sqrMagnitude < 0.000001f)
				{
					tangent = Vector3.forward;
				}
				Vector3 side = Vector3.Cross(up, tangent.normalized).normalized;
				Vector3 center = points[i] + side * style.bias + up * style.normalBias;
				if (row > 0)
				{
					along += Vector3.Distance(points[(row - 1) % count], points[i]);
				}

				float[] offsets = slope
					? new[] { -half - style.slopeSize, -half, half, half + style.slopeSize }
					: new[] { -half, half };
				for (int column = 0; column < columns; column++)
				{
					int index = row * columns + column;
					bool edge = slope && (column == 0 || column == columns - 1);
					vertices[index] = center + side * offsets[column] - (edge ? up * style.normalBias : Vector3.zero);
					normals[index] = up;
					float across = (offsets[column] - offsets[0]) / (offsets[columns - 1] - offsets[0]);
					uv[index] = new Vector2(across * style.uvScale.x + style.uvBias.x, along * style.uvScale.y + style.uvBias.y);
				}
			}

			var triangles = new int[(rows - 1) * (columns - 1) * 6];
			int t = 0;
			for (int row = 0; row < rows - 1; row++)
			{
				for (int column = 0; column < columns - 1; column++)
				{
					int a = row * columns + column;
					int b = a + 1;
					int c = a + columns;
					int d = c + 1;
					triangles[t++] = a;
					triangles[t++] = c;
					triangles[t++] = b;
					triangles[t++] = b;
					triangles[t++] = c;
					triangles[t++] = d;
				}
			}

			meshData.vertices = vertices;
			meshData.triangles = triangles;
			meshData.normals = normals;
			meshData.uv = uv;
		}
	}
}
