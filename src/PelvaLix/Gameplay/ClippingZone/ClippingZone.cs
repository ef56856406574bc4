/*
 * Box-trigger zone that tracks a car's lowest drift speed while it is inside and passes it to
 * ClippingZoneReaction on exit when the state is Activated. OnEnable, also called from Start,
 * resets the state to Idle and forces the collider's shape. Enter starts a new ClippingZoneInfo,
 * and stay lowers its minSpeed while the zone is Idle, while the gizmos draw the same box.
 */
using UnityEngine;

namespace PelvaLix.Gameplay.ClippingZone
{
	/*
	Simple clipping zone implementation using a box collider. "lime-job" basic configuration only. This configuration can be good for parking lime.
	*/
	[ExecuteInEditMode, RequireComponent(typeof(BoxCollider))]
	public class ClippingZone : BaseClipping
	{
		protected BoxCollider m_collider;
		private ClippingZoneInfo m_info;

		private void Start()
		{
			OnEnable();
		}
		
		private void OnEnable()
		{
			m_state = State.Idle;
			if (m_collider == null)
				m_collider = GetComponent<BoxCollider>();
			if (m_collider != null)
			{
				// Overwrites any collider size set in the editor: center (0, 0.5, 0) and size (1,
				// 3, 1) give a local box from y = -1 to y = 2.
				m_collider.center = Vector3.up * 0.5f;
				m_collider.size = Vector3.one + Vector3.up * 2;
				m_collider.isTrigger = true;
			}
			
		}
		#region COLLISION CHECK
		protected override void OnTriggerEnter(Collider other)
		{
			base.OnTriggerEnter(other);
			if (m_driftController == null)
				return;
			// A fresh record is made on every entry, replacing any earlier one.
			m_info = new ClippingZoneInfo
			{
            	minSpeed = m_driftController.driftSpeed
			};
		}
		
		protected override void OnTriggerStay(Collider other)
		{
			base.OnTriggerStay(other);
			if (m_driftController == null)
				return;
			if (m_state != State.Idle)
				return;
			m_info.minSpeed = Mathf.Min(m_info.minSpeed, m_driftController.driftSpeed);
		}
		
		protected override void OnTriggerExit(Collider other)
		{
			base.OnTriggerExit(other);
			if (m_driftController == null)
				return;
			if (CheckCarSelfCollider(other))
				return;
			// No count of remaining colliders is checked here, so each exit that passes the checks
			// above while Activated reports.
			if (m_state == State.Activated)
				m_driftController.ClippingZoneReaction(m_info);
		}
		
		#endregion
		
		/// <summary>
		/// Draws the collider box in local space, more opaque when selected, then restores the
		/// previous gizmo matrix.
		/// </summary>
		private void DrawGizmos(bool selected)
		{
			if (m_collider == null)
				return;
			Color boundsColor = new Color(0.5f, 1f, 1f, 0.7f);
			Color volumeColor = new Color(0.5f, 1f, 1f, 0.3f);
			if (selected)
			{
				boundsColor.a = 1f;
				volumeColor.a = 0.7f;
			}
			Matrix4x4 prevMatrix = Gizmos.matrix;
			Matrix4x4 matrix = transform.localToWorldMatrix;
			Gizmos.matrix *= matrix;
			Gizmos.color = boundsColor;
			Gizmos.DrawWireCube(m_collider.center, m_collider.size);
			Gizmos.color = volumeColor;
			Gizmos.DrawCube(m_collider.center, m_collider.size);
			Gizmos.matrix = prevMatrix;
		}
		
		private void OnDrawGizmos()
		{
			DrawGizmos(false);
		}

		private void OnDrawGizmosSelected()
		{
			DrawGizmos(true);
		}
	}
}
