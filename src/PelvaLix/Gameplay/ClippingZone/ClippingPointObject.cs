using UnityEngine;

namespace PelvaLix.Gameplay.ClippingZone
{
	/*
	It's only a trigger detector to provide certain objects detection to reward a special mark in clipping zone (using coins for instance).
	*/
	public class ClippingPointObject : MonoBehaviour
	{
		public BaseClippingPoint clippingPoint;

		/// <summary>
		/// This is a collision, not a trigger callback, so this object needs a non-trigger
		/// collider. Only cars mark the point touched.
		/// </summary>
		private void OnCollisionEnter(Collision other)
		{
			if (clippingPoint == null || !BaseClipping.IsCar(other.collider))
				return;
			clippingPoint.SetTouch(true);
		}
	}
}
