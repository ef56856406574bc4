/*
 * Event variant of a clipping point that reports a car on its first entry rather than on its exit.
 * OnTriggerEnter does its own controller lookup and collider counting without the base handler. It
 * builds a ClippingPointInfo with touched taken from isDrift and passes it straight to
 * CustomClippingPointReaction. m_reacted then makes enter, stay and exit return until Reset, and
 * Init must run after Awake so the static settings are loaded.
 */
using UnityEngine;

namespace PelvaLix.Gameplay.ClippingZone
{
	public class EventClippingPumpkin : BaseClippingPoint
	{
		[SerializeField]
		private Collider m_triggerDetector;
		private static ClippingZoneSettings m_settings;
		private bool m_reposition;
		private Transform m_transform;
		private Vector3? m_localScale;

		private void Awake()
		{
			m_settings = m_settings ?? ResourcesWrapper.Load<ClippingZoneSettings>("ClippingZoneSettings");
		}

		public void SetLocalScale(Vector3 scale)
		{
			m_localScale = scale;
		}

		public void Init()
		{
			// Falls back to a collider on this object and forces it to be a trigger, so that the
			// trigger callbacks fire.
			if (m_triggerDetector == null)
				m_triggerDetector = GetComponent<Collider>();
			if (m_triggerDetector != null && !m_triggerDetector.isTrigger)
				m_triggerDetector.isTrigger = true;
			PostInit();
			ClippingPointObject objectDetector = GetComponentInChildren<ClippingPointObject>();
			if (objectDetector != null)
				objectDetector.clippingPoint = this;
			else
				Debug.LogWarning("Clipping zone is not have dynamic object: " + gameObject.name);
		}

		/// <summary>
		/// Only the pass state is cleared; nothing is spawned or moved to the ground.
		/// </summary>
		private void PostInit()
		{
			m_state = State.Idle;
			m_info = null;
			m_reacted = false;
		}
		
		protected override void OnTriggerEnter(Collider other)
		{
			if (m_reacted || other == null)
				return;
			// The lookup is retried on each entry until a DriftController is found, then kept for
			// all later entries.
			if (!m_cachedController)
			{
				m_driftController = other.transform.GetComponentInParent<DriftController>();
				m_cachedController = m_driftController != null;
			}

			if (m_playerCar == null)
				m_playerCar = PlayerCarControl.instance.car;
			// Counted even when no controller is found, so that OnTriggerExit can balance it.
			m_counterCollisions++;

			if (m_driftController == null)
				return;
			if (m_info != null)
				return;
			
			m_info = new ClippingPointInfo()
			{
            	minDistanceFront = 1000,
            	minDistanceRear = 1000,
            	timeEnter = Time.time,
            	touched = m_driftController.isDrift,
            	timeDriftPoint = 0,
            	minSpeed = m_driftController.driftSpeed
			};
			// Reacting on entry sets m_reacted, so stay and exit skip all later work for this
			// pass.
			m_reacted = true;
			m_driftController.CustomClippingPointReaction(m_info);
		}

		protected override void OnTriggerStay(Collider other)
		{
			if (m_reacted)
				return;
			base.OnTriggerStay(other);
			if (m_driftController == null)
				return;
			if (m_state != State.Idle)
				return;
			if (m_info == null)
				return;
			if (m_playerCar == null)
				return;
			
			for (int i = 0; i < m_playerCar.wheelCapsParents.Length; i++)
			{
				// Plain distance from each wheel cap parent, not squared; the first two count as
				// front and the rest as rear.
				float distance = Vector3.Distance(transform.position, m_playerCar.wheelCapsParents[i].position);
				if (i < 2)
					m_info.minDistanceFront = Mathf.Min(m_info.minDistanceFront, distance);
				else
					m_info.minDistanceRear = Mathf.Min(m_info.minDistanceRear, distance);
			}
			m_info.minSpeed = Mathf.Min(m_info.minSpeed, m_driftController.driftSpeed);
		}

		protected override void OnTriggerExit(Collider other)
		{
			if (m_reacted || other == null)
				return;
			
			m_counterCollisions--;

			if (m_state != State.Idle || m_driftController == null)
				return;
			// The last collider leaving moves an Idle point to Activated; after that the state is
			// no longer Idle, so later exits return above.
			if (m_counterCollisions == 0)
				m_state = State.Activated;
			if (m_driftController == null)
				return;
			if (m_info == null)
				return;
			if (CheckCarSelfCollider(other))
				return;
			if (m_counterCollisions == 0 && m_state == State.Activated)
			{
				if (m_info.touched)
					return;
				m_info.minSpeed = Mathf.Min(m_info.minSpeed, m_driftController.driftSpeed);
				m_info.timeDriftPoint = Time.time - m_info.timeEnter;
				m_reacted = true;
			}
		}

		/// <summary>
		/// Clears the record and the reaction flag so the next entry reacts again.
		/// </summary>
		public override void Reset()
		{
			m_info = null;
			m_reacted = false;
			base.Reset();
			PostInit();
		}

		/// <summary>
		/// Draws the collider's bounds box, more opaque when selected, then restores the previous
		/// gizmo matrix.
		/// </summary>
		private void DrawGizmos(bool selected)
		{
			if (m_triggerDetector == null)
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
			Gizmos.DrawWireCube(m_triggerDetector.bounds.center, m_triggerDetector.bounds.size);
			Gizmos.color = volumeColor;
			Gizmos.DrawCube(m_triggerDetector.bounds.center, m_triggerDetector.bounds.size);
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
