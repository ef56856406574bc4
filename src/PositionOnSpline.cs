/*
 * Keeps a GameObject's position measured against a track's center line and its two border splines.
 * The property getters project the transform onto the splines only after the transform has moved,
 * and keep the results. FixedUpdate compares successive center-line distances to add up the total
 * distance traveled and the distance traveled in reverse. SetDirty clears the kept projections and
 * segment indices and should follow any change of track. Helper methods wrap distances around the
 * center-line length and sample target points ahead on the racing line.
 */
using UnityEngine;
using TrackLayout;

[AddComponentMenu("Scripts/Track/PositionOnSpline")]
public class PositionOnSpline : MonoBehaviour
{
	public Track track
	{
		get
		{
			return m_track;
		}
		set
		{
			m_track = value;
			SetDirty();
		}
	}

	public float distanceAlongCenterLine
	{
		get
		{
			UpdatePositionIfNeeded();
			return m_distanceAlongCenterLine;
		}
	}

	public float distanceAcrossCenterLine
	{
		get
		{
			UpdatePositionIfNeeded();
			return m_distanceAcrossCenterLine;
		}
	}

	public bool isMovingInReverseDirection
	{
		get
		{
			// Reports reverse only once more than 3 units of backward motion pile up in a row; any
			// forward step in FixedUpdate resets the sum to zero.
			return m_reverseDistanceTraveled > 3f;
		}
	}

	public Transform cachedTransform
	{
		get
		{
			return m_cachedTransform;
		}
	}

	public float totalDistanceTraveled
	{
		get
		{
			return m_totalDistanceTraveled;
		}
	}

	public bool isInsideTrack
	{
		get
		{
			UpdatePositionIfNeeded();
			return m_isInsideTrack;
		}
	}

	public void SetDirty()
	{
		// Clearing both nullables makes the next getter reproject and makes FixedUpdate skip one
		// step of distance accumulation.
		m_prevPosition = null;
		m_prevDistanceAlongCenterLine = null;
		m_targetSampleCache.Reset();
		m_lbCurrPosSI = -1;
		m_rbCurrPosSI = -1;
		m_clCurrPosSI = -1;
		m_nextCheckpointIndex = -1;
	}

	public float GetShiftedDistanceAlongCenterLine(float shift)
	{
		float num = distanceAlongCenterLine + shift;
		float length = m_track.centerLine.length;
		// Example with length 100: distance 10 and shift -30 give num -20, so the result is 100 -
		// Repeat(20, 100) = 80.
		return (!(num >= 0f)) ? (length - Mathf.Repeat(Mathf.Abs(num), length)) : Mathf.Repeat(num, length);
	}

	public float GetForwardDistance(float from, float to)
	{
		float length = m_track.centerLine.length;
		// Example with length 100: from 90 to 10 gives -80, and the loop lifts it to 20.
		float num = to - from;
		while (num < 0f)
		{
			num += length;
		}
		return Mathf.Repeat(num, length);
	}

	public float GetDistanceBetweenPositions(float newPos, float oldPos)
	{
		float length = m_track.centerLine.length;
		float num = GetForwardDistance(oldPos, newPos);
		// Turns the forward distance into the shorter signed step. With length 100, old 5 and new
		// 95 give forward 90, which is more than 50, so the result is -10.
		if (num > length * 0.5f)
		{
			num -= length;
		}
		return num;
	}

	public void GetNearestCenterPosition(Vector3 point, out Vector3 position, out Vector3 direction)
	{
		m_track.centerLine.ProjectPoint(point, out position, out direction);
	}

	public void GetFreeSpawnPoint(Vector3 point, out Vector3 position, out Vector3 direction)
	{
		m_track.centerLine.ProjectPoint(point, out position, out direction);
	}

	public float GetTargetDistance(float relativeDistance)
	{
		if (m_track == null)
		{
			return 0f;
		}
		SplineLogic.ISpline racingLine = m_track.racingLine;
		float length = racingLine.length;
		float v;
		float a;
		SplineLogic.Projection projection = racingLine.ProjectPoint(cachedTransform.position, out v, out a);
		float num = v;
		// When the point projects before the spline's start, the second output is negated and used
		// as the starting distance.
		if (projection == SplineLogic.Projection.Before)
		{
			num = -a;
		}
		num += relativeDistance;
		// A closed line wraps the target into [0, length], while an open line clamps it to its
		// ends.
		if (racingLine.closed)
		{
			for (; num < 0f; num += length)
			{
			}
			while (num > length)
			{
				num -= length;
			}
		}
		else
		{
			num = Mathf.Clamp(num, 0f, length);
		}
		return num;
	}

	public float GetTarget(float relativeDistance, out Vector3 point, out Vector3 direction, out float radius)
	{
		float targetDistance = GetTargetDistance(relativeDistance);
		// The outputs are zeroed before the null check so callers get zeros when there is no
		// track.
		point = (direction = Vector3.zero);
		radius = 0f;
		if (m_track == null)
		{
			return 0f;
		}
		Vector3 other;
		Vector3 other2;
		m_track.racingLine.SamplePoint(targetDistance, ref m_targetSampleCache, out point, out other, out other2);
		radius = TrackSpline.CalcCurvature(other, other2);
		direction = other.normalized;
		return targetDistance;
	}

	public bool GetLeftBorderPointAndDirection(Vector3 point, out Vector3 borderPoint, out Vector3 borderDirection)
	{
		borderPoint = (borderDirection = Vector3.zero);
		// Returns false with zero vectors when the border line is absent or the point projects
		// outside its extent.
		bool result = m_track.leftBorderLine != null;
		if (result)
		{
			SplineLogic.Projection projection = m_track.leftBorderLine.ProjectPoint(point, out borderPoint, out borderDirection);
			result = projection == SplineLogic.Projection.Inside;
		}
		return result;
	}

	public bool GetRightBorderPointAndDirection(Vector3 point, out Vector3 borderPoint, out Vector3 borderDirection)
	{
		borderPoint = (borderDirection = Vector3.zero);
		bool result = m_track.rightBorderLine != null;
		if (result)
		{
			SplineLogic.Projection projection = m_track.rightBorderLine.ProjectPoint(point, out borderPoint, out borderDirection);
			result = projection == SplineLogic.Projection.Inside;
		}
		return result;
	}

	private void UpdatePositionIfNeeded()
	{
		if (!m_track || m_track.centerLine == null)
		{
			return;
		}
		Vector3 position = cachedTransform.position;
		// Reprojects only on the first call or after a move of more than about 0.032 units, since
		// the square root of 0.001 is about 0.032.
		if (!m_prevPosition.HasValue || (m_prevPosition.Value - position).sqrMagnitude > 0.001f)
		{
			// Keeps the indices from before projection; num is their largest value, or -1 if none
			// is known.
			int clCurrPosSI = m_clCurrPosSI;
			int lbCurrPosSI = m_lbCurrPosSI;
			int rbCurrPosSI = m_rbCurrPosSI;
			int num = Mathf.Max(rbCurrPosSI, lbCurrPosSI, clCurrPosSI);
			float distanceAlong = 0f, distanceAcross = 0f, distanceAlong2 = 0f, distanceAcross2 = 0f;
			m_track.centerLine.ProjectPoint(position, ref m_clCurrPosSI, out m_distanceAlongCenterLine, out m_distanceAcrossCenterLine, -1);
			if (m_track.leftBorderLine != null)
			{
				m_track.leftBorderLine.ProjectPoint(position, ref m_lbCurrPosSI, out distanceAlong, out distanceAcross, -1);
			}
			if (m_track.rightBorderLine != null)
			{
				m_track.rightBorderLine.ProjectPoint(position, ref m_rbCurrPosSI, out distanceAlong2, out distanceAcross2, -1);
			}
			if (m_nextCheckpointIndex != -1 || num != -1)
			{
				// Sets the forward limit for the segment indices. Example: previous indices 10, 12
				// and 11 with checkpoint 8 give a limit of 17. If the center line now resolves to
				// 40 while another index is still 17 or less, it reprojects from 5 below the
				// smallest index, passing 17 as the last argument.
				int num2 = Mathf.Max(m_nextCheckpointIndex, num) + 5;
				if (m_clCurrPosSI > num2 && ((clCurrPosSI <= num2 && clCurrPosSI >= 0) || m_lbCurrPosSI <= num2 || m_rbCurrPosSI <= num2))
				{
					m_clCurrPosSI = Mathf.Min(m_lbCurrPosSI, m_rbCurrPosSI, clCurrPosSI) - 5;
					m_track.centerLine.ProjectPoint(position, ref m_clCurrPosSI, out m_distanceAlongCenterLine, out m_distanceAcrossCenterLine, num2);
				}
				if (m_lbCurrPosSI > num2 && ((lbCurrPosSI <= num2 && lbCurrPosSI >= 0) || m_clCurrPosSI <= num2 || m_rbCurrPosSI <= num2))
				{
					m_lbCurrPosSI = Mathf.Min(m_clCurrPosSI, m_rbCurrPosSI, lbCurrPosSI) - 5;
					if (m_track.leftBorderLine != null)
					{
						m_track.leftBorderLine.ProjectPoint(position, ref m_lbCurrPosSI, out distanceAlong, out distanceAcross, num2);
					}
				}
				if (m_rbCurrPosSI > num2 && ((rbCurrPosSI <= num2 && rbCurrPosSI >= 0) || m_clCurrPosSI <= num2 || m_lbCurrPosSI <= num2))
				{
					m_rbCurrPosSI = Mathf.Min(m_clCurrPosSI, m_lbCurrPosSI, rbCurrPosSI) - 5;
					if (m_track.rightBorderLine != null)
					{
						m_track.rightBorderLine.ProjectPoint(position, ref m_rbCurrPosSI, out distanceAlong2, out distanceAcross2, num2);
					}
				}
			}
			// A missing border leaves its across distance at 0, which passes this test.
			m_isInsideTrack = distanceAcross > -2f && distanceAcross2 < 2f;
			// Only a recomputed position is stored, so slow movement still adds up until it
			// crosses the threshold.
			m_prevPosition = position;
		}
	}

	/// <summary>
	/// This index raises the forward limit in UpdatePositionIfNeeded, and only SetDirty resets it.
	/// </summary>
	public void SetNextCheckpointIndex(int nextCheckpointIndex)
	{
		m_nextCheckpointIndex = nextCheckpointIndex;
	}

	private void Awake()
	{
		// cachedTransform stays null until Awake runs.
		m_cachedTransform = base.transform;
	}

	private void FixedUpdate()
	{
		if (!m_track || m_track.centerLine == null)
		{
			return;
		}
		if (m_prevDistanceAlongCenterLine.HasValue)
		{
			// Reading distanceAlongCenterLine here refreshes the projection first.
			float distanceBetweenPositions = GetDistanceBetweenPositions(distanceAlongCenterLine, m_prevDistanceAlongCenterLine.Value);
			m_totalDistanceTraveled += Mathf.Abs(distanceBetweenPositions);
			if (distanceBetweenPositions < 0f)
			{
				m_reverseDistanceTraveled += Mathf.Abs(distanceBetweenPositions);
			}
			else
			{
				m_reverseDistanceTraveled = 0f;
			}
		}
		m_prevDistanceAlongCenterLine = distanceAlongCenterLine;
	}

	private Transform m_cachedTransform;

	private Track m_track;

	private float m_distanceAlongCenterLine;

	private float m_distanceAcrossCenterLine;

	private float? m_prevDistanceAlongCenterLine;

	private float m_reverseDistanceTraveled;

	private float m_totalDistanceTraveled;

	private bool m_isInsideTrack;

	private Vector3? m_prevPosition;

	/// <summary>
	/// A value of -1 marks an index as unknown; the three segment indices below follow the same
	/// rule and are passed by ref to ProjectPoint.
	/// </summary>
	private int m_nextCheckpointIndex = -1;

	private int m_clCurrPosSI = -1;

	private int m_lbCurrPosSI = -1;

	private int m_rbCurrPosSI = -1;

	private SplineLogic.SampleCache m_targetSampleCache;

	private const int kMaxSampleCount = 256;
}
