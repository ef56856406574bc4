using UnityEngine;

namespace PelvaLix.Gameplay.ClippingZone
{
	// The look shared by the clipping points: the point object each one puts under itself (with its lime
	// joint, the spot the distances are measured to, and its object detector). Without a prefab a plain one
	// is made.
	public class ClippingZoneSettings : ScriptableObject
	{
		public Transform DefaultPoint;

		private void OnEnable()
		{
			if (DefaultPoint != null)
			{
				return;
			}
			var holder = new GameObject("ClippingZoneSettings");
			holder.SetActive(false);
			DontDestroyOnLoad(holder);
			var point = new GameObject("clippingPoint");
			point.transform.SetParent(holder.transform, false);
			var lime = new GameObject("clippingPointLime_joint");
			lime.transform.SetParent(point.transform, false);
			var detector = new GameObject("clippingPointObject");
			detector.transform.SetParent(point.transform, false);
			detector.AddComponent<SphereCollider>().isTrigger = true;
			detector.AddComponent<ClippingPointObject>();
			DefaultPoint = point.transform;
		}
	}
}
