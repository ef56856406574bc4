using TrackLayout.Style;
using UnityEngine;

namespace TrackLayout.Builders
{
	// Puts the marker of a clipping zone (a flag or a clipping point) at the zone's edge that faces the road.
	// Setup gives the road's left border point and the zone's distance from it, the zone's distance from the
	// right border and that border's point, and the direction across the road (to the left).
	public static class FlagPlacer
	{
		public enum PlaceMode
		{
			// the zone lies at the left border: the marker goes at its edge inside the road
			OnBase,
			// the zone lies at the right border
			InvertOnTwo
		}

		public static PlaceMode mode = PlaceMode.OnBase;

		private static TrackStyle m_style;
		private static Transform m_parent;
		private static Vector3 m_direction;
		private static Vector3 m_leftPoint;
		private static Vector3 m_rightPoint;
		private static float m_leftWidth;
		private static float m_rightWidth;

		public static void Setup(TrackStyle style, Transform parent, Vector3 direction, Vector3 leftPoint, float leftWidth, float rightWidth, Vector3 rightPoint)
		{
			m_style = style;
			m_parent = parent;
			m_direction = direction.sqrMagnitude > 0.000001f ? direction.normalized : Vector3.left;
			m_leftPoint = leftPoint;
			m_rightPoint = rightPoint;
			m_leftWidth = leftWidth;
			m_rightWidth = rightWidth;
		}

		public static Transform PlaceFlagSingle()
		{
			return Place(m_style != null ? m_style.ClipzoneFlag : null, "clipZoneFlag", 1f);
		}

		public static Transform PlaceClipPoint(float scale)
		{
			return Place(m_style != null ? m_style.ClipPoint : null, "clipPoint", scale);
		}

		// the edge of the zone facing the road: a zone at the left border faces the road with its right edge (the
		// right border moved left by its distance from it), a zone at the right border with its left edge
		private static Vector3 GetPosition()
		{
			return mode == PlaceMode.OnBase
				? m_rightPoint + m_direction * m_rightWidth
				: m_leftPoint - m_direction * m_leftWidth;
		}

		private static Transform Place(Transform prefab, string name, float scale)
		{
			Vector3 position = GetPosition();
			Quaternion rotation = Quaternion.LookRotation(mode == PlaceMode.OnBase ? m_direction : -m_direction, Vector3.up);
			Transform marker = prefab != null
				? Object.Instantiate(prefab, position, rotation, m_parent)
				: new GameObject(name).transform;
			if (prefab == null)
			{
				marker.SetParent(m_parent, false);
				marker.SetPositionAndRotation(position, rotation);
			}
			marker.localScale = Vector3.one * Mathf.Max(scale, 0.01f);
			return marker;
		}
	}
}
