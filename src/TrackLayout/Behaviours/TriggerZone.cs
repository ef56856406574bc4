using System;
using UnityEngine;

namespace TrackLayout.Behaviours
{
	// A trigger collider that passes its trigger messages on to whoever listens (a composite zone, a fail gate).
	public class TriggerZone : MonoBehaviour
	{
		public Action<Collider> onTriggerEnter = null;
		public Action<Collider> onTriggerStay = null;
		public Action<Collider> onTriggerExit = null;

		private void OnTriggerEnter(Collider other)
		{
			onTriggerEnter?.Invoke(other);
		}

		private void OnTriggerStay(Collider other)
		{
			onTriggerStay?.Invoke(other);
		}

		private void OnTriggerExit(Collider other)
		{
			onTriggerExit?.Invoke(other);
		}
	}
}
