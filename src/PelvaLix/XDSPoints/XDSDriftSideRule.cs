using TrackLayout;
using UnityEngine;

namespace PelvaLix.XDSPoints
{
	// An XDS rule gate: when the player's car passes its distance along the centre line going forwards, the
	// judges want the drift to its target side from there on.
	public class XDSDriftSideRule : MonoBehaviour
	{
		public float distance;
		public DriftControllerXDS.TargetSide targetSide;

		private float? m_lastDistance;

		private void OnEnable()
		{
			m_lastDistance = null;
		}

		private void FixedUpdate()
		{
			UIXDSInfoContext info = UIXDSInfoContext.instance;
			RaceCar car = PlayerCarControl.instance != null ? PlayerCarControl.instance.car : null;
			Track track = Track.instance;
			if (info == null || !info.activeXDS || info.controller == null || car == null || track == null || track.centerLine == null)
			{
				m_lastDistance = null;
				return;
			}
			track.centerLine.ProjectPoint(car.getTransform.position, out float along, out float _);
			if (m_lastDistance.HasValue)
			{
				float step = along - m_lastDistance.Value;
				float before = m_lastDistance.Value - distance;
				float length = track.centerLine.length;
				if (track.centerLine.closed)
				{
					step = Mathf.Repeat(step + length * 0.5f, length) - length * 0.5f;
					before = Mathf.Repeat(before + length * 0.5f, length) - length * 0.5f;
				}
				if (before < 0f && before + step >= 0f)
				{
					info.controller.SetTargetSide(targetSide);
				}
			}
			m_lastDistance = along;
		}
	}
}
