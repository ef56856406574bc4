using System;
using System.Collections.Generic;
using TrackLayout.Behaviours;
using UnityEngine;

namespace Utils.MeshGen.Spline
{
	// Trigger boxes along the line of the object's MeshGenSpline, one per segment; what enters, stays in or
	// leaves any of them is passed on once for the whole line.
	[RequireComponent(typeof(MeshGenSpline))]
	public class SplineColliders : MonoBehaviour
	{
		public float width = 1f;
		public float height = 2f;

		public Action<Collider> onTriggerEnter = null;
		public Action<Collider> onTriggerStay = null;
		public Action<Collider> onTriggerExit = null;

		private readonly Dictionary<Collider, int> m_inside = new Dictionary<Collider, int>();
		private readonly List<GameObject> m_boxes = new List<GameObject>();

		private void Start()
		{
			Build();
		}

		public void Build()
		{
			foreach (GameObject box in m_boxes)
			{
				if (box != null)
				{
					Destroy(box);
				}
			}
			m_boxes.Clear();
			Vector3[] points = GetComponent<MeshGenSpline>().points;
			if (points == null)
			{
				return;
			}
			for (int i = 0; i < points.Length - 1; i++)
			{
				Vector3 segment = points[i + 1] - points[i];
				if (segment.sqrMagnitude < 0.000001f)
				{
					continue;
				}
				var box = new GameObject("splineCollider" + i);
				box.transform.SetParent(transform, false);
				box.transform.localPosition = (points[i] + points[i + 1]) * 0.5f;
				box.transform.localRotation = Quaternion.LookRotation(segment.normalized, Vector3.up);
				var collider = box.AddComponent<BoxCollider>();
				collider.isTrigger = true;
				collider.size = new Vector3(width, height, segment.magnitude);
				collider.center = new Vector3(0f, height * 0.5f, 0f);
				var zone = box.AddComponent<TriggerZone>();
				zone.onTriggerEnter += Enter;
				zone.onTriggerStay += Stay;
				zone.onTriggerExit += Exit;
				m_boxes.Add(box);
			}
		}

		private void Enter(Collider other)
		{
			m_inside.TryGetValue(other, out int count);
			m_inside[other] = count + 1;
			if (count == 0)
			{
				onTriggerEnter?.Invoke(other);
			}
		}

		private void Stay(Collider other)
		{
			if (m_inside.ContainsKey(other))
			{
				onTriggerStay?.Invoke(other);
			}
		}

		private void Exit(Collider other)
		{
			if (!m_inside.TryGetValue(other, out int count))
			{
				return;
			}
			if (count > 1)
			{
				m_inside[other] = count - 1;
				return;
			}
			m_inside.Remove(other);
			onTriggerExit?.Invoke(other);
		}
	}
}
