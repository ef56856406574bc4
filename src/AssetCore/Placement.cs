using System;
using UnityEngine;

namespace AssetCore
{
	// Objects placed on a scene in groups, with the places they were put in (position, rotation, scale).
	public class Placement : MonoBehaviour
	{
		[Serializable]
		public class PlacementGroup
		{
			public GameObject[] instances = new GameObject[0];
			public Vector3[] positions = new Vector3[0];
			public Quaternion[] rotations = new Quaternion[0];
			public Vector3[] scales = new Vector3[0];

			// the objects with the places they stand in now
			public void SetInstances(GameObject[] objects)
			{
				instances = objects ?? new GameObject[0];
				positions = new Vector3[instances.Length];
				rotations = new Quaternion[instances.Length];
				scales = new Vector3[instances.Length];
				for (int i = 0; i < instances.Length; i++)
				{
					Transform t = instances[i] != null ? instances[i].transform : null;
					positions[i] = t != null ? t.position : Vector3.zero;
					rotations[i] = t != null ? t.rotation : Quaternion.identity;
					scales[i] = t != null ? t.localScale : Vector3.one;
				}
			}
		}

		public PlacementGroup[] placementGroups = new PlacementGroup[0];

		// every object back in its place; resetVelocity also stops the moving ones
		public void ResetInstances(bool resetVelocity)
		{
			foreach (PlacementGroup group in placementGroups)
			{
				if (group == null || group.instances == null)
				{
					continue;
				}
				for (int i = 0; i < group.instances.Length; i++)
				{
					GameObject target = group.instances[i];
					if (target == null || i >= group.positions.Length)
					{
						continue;
					}
					target.transform.SetPositionAndRotation(group.positions[i], group.rotations[i]);
					target.transform.localScale = group.scales[i];
					Rigidbody body = target.GetComponent<Rigidbody>();
					if (resetVelocity && body != null)
					{
						body.velocity = Vector3.zero;
						body.angularVelocity = Vector3.zero;
					}
				}
			}
		}
	}
}
