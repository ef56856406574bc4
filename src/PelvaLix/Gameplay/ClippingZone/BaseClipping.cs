/*
 * Scores one clipping zone per instance: trigger events count the player car's physics colliders
 * inside the zone, and a parent-side fail gate reports when the car passes it. The zone starts
 * Idle. It becomes Activated when the car's last collider leaves while a DriftController has been
 * cached. It becomes Failed if the car reaches the fail gate, or the race ends, while still Idle.
 * Reset returns the zone to Idle, either directly or two seconds later through the ResetActivation
 * coroutine.
 */
using System.Collections;
using UnityEngine;

namespace PelvaLix.Gameplay.ClippingZone
{
    public class BaseClipping : MonoBehaviour
    {
        public enum State
        {
            Idle,
            Activated,
            Failed,
        }

        [System.NonSerialized]
        public int sector;
        
        protected State m_state;
        public State state => m_state;
        
        protected bool m_cachedController;
        protected DriftController m_driftController;
        
        protected int m_counterCollisions;
        /// <summary>
        /// A car has several colliders, so the count is only zero once every one of them has left
        /// the zone.
        /// </summary>
        public bool isCarOutside => m_counterCollisions == 0f;

		protected RaceCar m_playerCar;

		private const int CarPhysicsLayer = 29;
		private const int CarBodyLayer = 8;

		protected virtual void OnTriggerEnter(Collider other)
		{
			if (other == null)
				return;

			// The first collider seen with a DriftController parent is kept, and the lookup is
			// never repeated once one is found.
			if (!m_cachedController)
			{
				m_driftController = other.transform.GetComponentInParent<DriftController>();

				m_cachedController = m_driftController != null;
			}
			if (m_playerCar == null)
				m_playerCar = PlayerCarControl.instance.car;

			if (!IsCar(other))
				return;

			// Only colliders that pass IsCar are counted, so OnTriggerExit must apply the same
			// test to keep the count balanced.
			++m_counterCollisions;
		}

		protected virtual void OnTriggerStay(Collider other)
		{

		}

		protected virtual void OnTriggerExit(Collider other)
		{
			if (other == null)
				return;

			if (!IsCar(other)) return;

			--m_counterCollisions;

			// Activation needs the zone still Idle and a cached controller, so a Failed zone
			// cannot turn Activated.
			if (m_state != State.Idle) return;
			if (m_driftController == null) return;

			if (m_counterCollisions == 0)
			{
				m_state = State.Activated;
			}
		}

        public void OnFailGate(Collider other)
        {
            if (!IsCar(other)) return;
            
            if (state == State.Idle && isCarOutside)
            {
                m_state = State.Failed;
            }
        }
        
        public void FailByRaceEnd()
        {
            if (state == State.Idle)
            {
                m_state = State.Failed;
            }
        }

		public virtual void Reset()
		{
			m_state = State.Idle;
			m_counterCollisions = 0;
		}

		/// <summary>
		/// Start this as a coroutine; it waits two seconds before the zone returns to Idle with an
		/// empty count.
		/// </summary>
		protected IEnumerator ResetActivation()
		{
			yield return new WaitForSeconds(2f);
			Reset();
		}

		/// <summary>
		/// Returns false when there is no info context or controller, or when XDS is active and
		/// this client is not the tandem leader; otherwise it accepts only non-trigger colliders on
		/// layer 29.
		/// </summary>
		public static bool IsCar(Collider collider)
		{
			UIXDSInfoContext info = UIXDSInfoContext.instance;
			if(info == null || info.controller == null) return false;
			
			if(info.activeXDS && !info.controller.isSelfTandemLeader) return false;
			
			return collider.gameObject.layer == CarPhysicsLayer && !collider.isTrigger;		
		}

		public static bool IsNetworkCar(Collider collider)
		{
			return collider.gameObject.layer == CarBodyLayer && !collider.isTrigger;
		}

		/// <summary>
		/// True for a non-trigger car-body collider (layer 8) whose root object differs from the
		/// cached player car.
		/// </summary>
		protected bool CheckCarSelfCollider(Collider collider)
		{
            var carGameObject = collider.transform.root.gameObject;

            return collider.gameObject.layer == CarBodyLayer && !collider.isTrigger &&
                   carGameObject.GetInstanceID() != m_playerCar.gameObject.GetInstanceID();
		}

	}
}
