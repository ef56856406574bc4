/*
 * Detects a car passing a single clipping point and reports one measurement to its
 * DriftController. Init spawns the default point model from shared settings and links the child
 * ClippingPointObject. PostInit then snaps the gate lasers and the lime joint to the ground and
 * measures the distance from the lime joint to each extruded spline, once per instance. Trigger
 * enter opens a ClippingPointInfo, stay keeps the nearest wheel distances and the lowest drift
 * speed, and exit hands the record to ClippingPointReaction. After that, m_reacted makes all three
 * handlers return until Reset, and Awake must run before Init because it loads the static
 * settings.
 */
using System.Collections.Generic;
using Utils.MeshGen.Spline;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PelvaLix.Gameplay.ClippingZone
{
	/*
	The final Clipping Point. Apply for both lime zone and parking zones.
	*/
	public class ClippingPoint : BaseClippingPoint
	{
		/// <summary>
		/// Raycast mask with every layer set except layer 30, so the ground projections ignore
		/// colliders on that layer.
		/// </summary>
		private const int RAYCAST_MASK = ~(1 << 30);

		[SerializeField]
		private BoxCollider m_triggerDetector;
		/// <summary>
		/// Static, so the first instance to wake loads the settings asset and all later instances
		/// share it.
		/// </summary>
		private static ClippingZoneSettings m_settings;
		private bool m_reposition;
		private Transform m_transform;
		private Vector3? m_localScale;
		/// <summary>
		/// Squared distances from the lime joint to each spline; after PostInit it holds every
		/// value but the smallest, in ascending order.
		/// </summary>
		private List<float> m_meshLengthsList = new List<float>();
		private int m_localCarLayer;
		
		private int m_roadLayer;

		private void Awake()
		{
			m_settings = m_settings ?? ResourcesWrapper.Load<ClippingZoneSettings>("ClippingZoneSettings");
			m_localCarLayer = LayerMask.NameToLayer("LocalCar");
			m_roadLayer = LayerMask.NameToLayer("Road");
		}

		public void SetLocalScale(Vector3 scale)
		{
			m_localScale = scale;
		}

		public void Init()
		{
			// Spawns the model unconditionally; PostInit only spawns one when m_transform is still
			// unset, as when Reset runs before Init.
			m_transform = Object.Instantiate(m_settings.DefaultPoint, transform);
			m_transform.localPosition = Vector3.zero;
			m_transform.localRotation = Quaternion.identity;
			PostInit();
			ClippingPointObject objectDetector = GetComponentInChildren<ClippingPointObject>();
			if (objectDetector != null)
				objectDetector.clippingPoint = this;
			else
				Debug.LogWarning("Clipping zone is not have dynamic object: " + gameObject.name);
		}

		private void PostInit()
		{
			if (!m_transform)
			{
				m_transform = Object.Instantiate(m_settings.DefaultPoint, transform);
				m_transform.localPosition = Vector3.zero;
				m_transform.localRotation = Quaternion.identity;
			}
			m_state = State.Idle;
			m_info = null;
			m_reacted = false;
			// The reposition and spline measuring run once per instance; Reset calls PostInit
			// again, but only the state fields are cleared.
			if (!m_reposition)
			{
				m_reposition = true;
				RaycastHit hit;
				GateLaserScript[] gates = GetComponentsInChildren<GateLaserScript>();
				for (int i = 0; i < gates.Length; i++)
				{
					if (Physics.Raycast(gates[i].startPoint.position + Vector3.up, Vector3.down, out hit, 10f, RAYCAST_MASK))
						gates[i].startPoint.position = hit.point + Vector3.up * 0.01f;
					if (Physics.Raycast(gates[i].endPoint.position + Vector3.up, Vector3.down, out hit, 10f, RAYCAST_MASK))
						gates[i].endPoint.position = hit.point + Vector3.up * 0.01f;
				}

				Transform limeTransform = gameObject.FindChildWithName("clippingPointLime_joint").transform;

				//Project point over the ground
				if (Physics.Raycast(limeTransform.position + Vector3.up, Vector3.down, out hit, 10f, RAYCAST_MASK))
					limeTransform.position = hit.point;

				//Apply a manual scale if is pertinent
				if (m_localScale.HasValue)
					transform.localScale = m_localScale.Value;

				// Scale is applied after the ground projections and before the splines are
				// extruded and measured.
				MeshGenSpline[] splines = GetComponentsInChildren<MeshGenSpline>();
				Vector3 refPosition = limeTransform.position;
				for (int i = 0; i < splines.Length; i++)
				{
					splines[i].Extrude();
					Vector3 closestPoint = splines[i].GetClosestPoint(refPosition);
					float distance = (refPosition - closestPoint).sqrMagnitude;
					m_meshLengthsList.Add(distance);
				}
				// Drops the single smallest distance, then sorts the rest; for distances 4, 9, 1
				// and 16 the list becomes 4, 9, 16.
				m_meshLengthsList.Remove(Mathf.Min(m_meshLengthsList.ToArray()));
				m_meshLengthsList.Sort();
				
			}
		}
		


		protected override void OnTriggerEnter(Collider other)
		{
			if (m_reacted)
				return;
			base.OnTriggerEnter(other);
			if (m_driftController == null)
				return;
			if (m_info != null)
				return;
			// Takes the two smallest remaining squared distances, or zero when fewer than three
			// splines left fewer than two values; the example above gives (4, 9).
			Vector2 coloredStripesLengths = m_meshLengthsList.Count > 1 ? new Vector2(m_meshLengthsList[0], m_meshLengthsList[1]) : Vector2.zero;

			// Created only once per pass, since m_info is checked above; both distances start at
			// 1000 so the first wheel sample replaces them.
			m_info = new ClippingPointInfo()
			{
            	minDistanceFront = 1000,
            	minDistanceRear = 1000,
            	timeEnter = Time.time,
            	touched = false,
            	timeDriftPoint = 0,
            	minSpeed = m_driftController.driftSpeed,
				coloredStripesLengths = coloredStripesLengths
			};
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
			if (m_playerCar == null || other == null)
				return;


			if (other.gameObject.layer ==m_localCarLayer)
			{
				CarModelSystem.CarWheelModel[] wheels = m_playerCar.carModel.carWheels;
				for (int i = 0; i < wheels.Length; i++)
				{
					var wheelPosition = wheels[i].hub.position;
					float hitHeight = wheelPosition.y;

					// Measures from the road surface under the hub, or from the hub's own height
					// when no Road collider lies below it.
					if (Physics.Raycast(new Ray(wheelPosition, Vector3.down), out RaycastHit hit, Mathf.Infinity, 1 << m_roadLayer))
						hitHeight = hit.point.y;

					float distance = (new Vector3(wheelPosition.x, hitHeight, wheelPosition.z) - transform.position).sqrMagnitude;
					// Wheels 0 and 1 count as front and every later wheel as rear; the values are
					// squared distances to this point's position.
					if (i < 2)
						m_info.minDistanceFront = Mathf.Min(m_info.minDistanceFront, distance);
					else
						m_info.minDistanceRear = Mathf.Min(m_info.minDistanceRear, distance);
				}
			}



			m_info.minSpeed = Mathf.Min(m_info.minSpeed, m_driftController.driftSpeed);
		}

		protected override void OnTriggerExit(Collider other)
		{
			if (m_reacted)
				return;
			base.OnTriggerExit(other);
			if (m_driftController == null)
				return;
			if (m_info == null)
				return;
			if (CheckCarSelfCollider(other))
				return;
			// Reports only when no colliders remain inside and the state is Activated, and a touch
			// registered through SetTouch cancels the report. Entering at 12.0 s and leaving at
			// 13.5 s gives timeDriftPoint 1.5.
			if (m_counterCollisions == 0 && m_state == State.Activated)
			{
				if (m_info.touched)
					return;
				m_info.minSpeed = Mathf.Min(m_info.minSpeed, m_driftController.driftSpeed);
				m_info.timeDriftPoint = Time.time - m_info.timeEnter;
				m_reacted = true;
				m_driftController.ClippingPointReaction(m_info);
			}
		}

		/// <summary>
		/// Clears the pass record before the base reset, then PostInit returns the state to Idle
		/// and keeps the spline measurements.
		/// </summary>
		public override void Reset()
		{
			m_info = null;
			m_reacted = false;
			base.Reset();
			PostInit();
		}

		/// <summary>
		/// Draws the trigger box in this object's local space, more opaque when selected, and
		/// restores the previous gizmo matrix so other gizmos are unaffected.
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
			Gizmos.DrawWireCube(m_triggerDetector.center, m_triggerDetector.size);
			Gizmos.color = volumeColor;
			Gizmos.DrawCube(m_triggerDetector.center, m_triggerDetector.size);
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
