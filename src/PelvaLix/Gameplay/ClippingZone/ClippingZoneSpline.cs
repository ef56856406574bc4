/*
 * Trigger zone built from spline colliders whose behaviour depends on zoneType. Bad zones fail the
 * run on entry, Normal zones activate while drifting, PointsFactor zones scale the bonus factor,
 * and SpeedControl zones forbid braking or speeding up. It listens to CompositeTriggerZone and
 * SplineColliders events, and CalculateXDS runs on every enter and stay of a car. Results go to
 * the UIXDSInfoContext controller while XDS is active, and otherwise to ClippingZoneReaction on
 * exit.
 */
using PelvaLix.Saves;
using TrackLayout;
using TrackLayout.Behaviours;
using TrackLayout.ClipZone;
using UIXDSInfoPanel;
using Utils.MeshGen.Spline;
using UnityEngine;

namespace PelvaLix.Gameplay.ClippingZone
{
	/*
	Spline oriented clipping zone. It has a spline configuration and it allows parameterize for points in the scene.
	*/
	[ExecuteInEditMode, RequireComponent(typeof(CompositeTriggerZone))]
	public class ClippingZoneSpline : BaseClipping
	{
		public ClipZoneType zoneType;
		/// <summary>
		/// Its value picks the rule: in Bad zones zero discards the sector and any other value
		/// disqualifies, in PointsFactor zones it is added to 1, and in SpeedControl zones a
		/// positive value forbids brakes and a negative one forbids speeding up.
		/// </summary>
		public float pointsFactor;

		private ClippingZoneInfo m_info;

		private void Start()
		{
			OnEnable();
		}
		
		private void OnEnable()
		{
			m_state = State.Idle;
			CompositeTriggerZone compositeTriggerZone = GetComponent<CompositeTriggerZone>();
			if (compositeTriggerZone != null)
			{
				// Removing each handler before adding it keeps a single subscription when OnEnable
				// runs again, as it does from Start.
				compositeTriggerZone.onTriggerEnter -= OnTriggerEnter;
				compositeTriggerZone.onTriggerEnter += OnTriggerEnter;
				compositeTriggerZone.onTriggerStay -= OnTriggerStay;
				compositeTriggerZone.onTriggerStay += OnTriggerStay;
				compositeTriggerZone.onTriggerExit -= OnTriggerExit;
				compositeTriggerZone.onTriggerExit += OnTriggerExit;
			}
			
			SplineColliders splineColliders = GetComponent<SplineColliders>();
			if (splineColliders != null)
			{
				splineColliders.onTriggerEnter -= OnTriggerEnter;
				splineColliders.onTriggerEnter += OnTriggerEnter;
				splineColliders.onTriggerStay -= OnTriggerStay;
				splineColliders.onTriggerStay += OnTriggerStay;
				splineColliders.onTriggerExit -= OnTriggerExit;
				splineColliders.onTriggerExit += OnTriggerExit;
			}
		}

		#region COLLISION CHECK
		protected override void OnTriggerEnter(Collider other)
		{
			base.OnTriggerEnter(other);
			if (m_driftController == null)
				return;
			m_info = new ClippingZoneInfo
			{
				minSpeed = m_driftController.driftSpeed
			};
			if (other == null || !IsCar(other))
				return;
			if (zoneType == ClipZoneType.Bad)
			{
				UIXDSInfoContext uiContext = UIXDSInfoContext.instance;
				if (uiContext.activeXDS)
				{
					m_state = State.Failed;
					if (pointsFactor == 0)
						uiContext.controller.DiscardCurrentSector(SyncMultiplayer.DisqualifyReason.BadClipZone);
					else
						uiContext.controller.DisqualifyYourself(SyncMultiplayer.DisqualifyReason.BadClipZone);
				}
			}
			// Zero marks the entry speed as not yet captured, so CalculateXDS records it on its
			// first call.
			m_info.initialSpeed = 0;
			CalculateXDS();
		}
		
		protected override void OnTriggerStay(Collider other)
		{
			base.OnTriggerStay(other);
			if (other == null || !IsCar(other))
				return;
			CalculateXDS();
			// CalculateXDS already ran above, so the speed and brake rules still apply after the
			// state has left Idle.
			if (m_driftController == null || m_state != State.Idle)
				return;
			if (zoneType == ClipZoneType.Normal && UIXDSInfoContext.instance.activeXDS && m_driftController.isDrift)
				m_state = State.Activated;
			m_info.minSpeed = Mathf.Min(m_info.minSpeed, m_driftController.driftSpeed);
		}

		protected override void OnTriggerExit(Collider other)
		{
			base.OnTriggerExit(other);
			
			UIXDSInfoContext uiContext = UIXDSInfoContext.instance;
			// Leaving every collider of a PointsFactor zone restores the factor to 1, whether or
			// not XDS is active.
			if (zoneType == ClipZoneType.PointsFactor && m_counterCollisions == 0)
				uiContext.controller.ApplyBonusFactor(1);
			
			if (m_driftController == null)
				return;
			if (CheckCarSelfCollider(other))
				return;
			// The drift reaction happens only while XDS is inactive; with XDS active the zone acts
			// only through the controller calls.
			if (m_counterCollisions == 0 && m_state == State.Activated && !uiContext.activeXDS)
				m_driftController.ClippingZoneReaction(m_info);
		}
		
		#endregion
		
		#region XDS	
		//Dynamically calculates the XDS progress given by configuration values
		private void CalculateXDS()
		{
			UIXDSInfoContext uiContext = UIXDSInfoContext.instance;
			
			//Apply a points modificator if the player xds is active
			if (zoneType == ClipZoneType.PointsFactor && uiContext.activeXDS)
			{
				// With pointsFactor 0.5 the factor is 1.5, but only while drifting; with -0.25 it
				// is 0.75 even without drifting.
				if (pointsFactor < 0 || m_driftController.isDrift)
					uiContext.controller.ApplyBonusFactor(1 + pointsFactor);
			}

			if (zoneType != ClipZoneType.SpeedControl)
				return;
			
			if (m_playerCar == null)
				return;

			Car pelvaLix = m_playerCar.pelvaLix;
			// If the car is at 0 km/h, the capture repeats on the next call.
			if (m_info.initialSpeed == 0)
				m_info.initialSpeed = pelvaLix.speedKMH;
			if (pointsFactor > 0 && (pelvaLix.handbrake > 0.1f || pelvaLix.brake > 0.1f))
			{
				m_state = State.Failed;
				uiContext.controller.DisqualifyYourself(SyncMultiplayer.DisqualifyReason.BrakeUse);
			}
			
			// Entering at 80 km/h and later reading 81 km/h fails the zone with AccelerateUse.
			if (pointsFactor < 0 && pelvaLix.speedKMH > m_info.initialSpeed)
			{
				m_state = State.Failed;
				uiContext.controller.DisqualifyYourself(SyncMultiplayer.DisqualifyReason.AccelerateUse);
			}
			
		}
		#endregion
	}
}
