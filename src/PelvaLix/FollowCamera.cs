// The game's camera that follows the car from behind and above, or, when custom camera points are given,
// watches the car from the point nearest to it.
using System.Collections.Generic;
using UnityEngine;

namespace PelvaLix
{
    public class FollowCamera : BaseCamera
    {
        [SerializeField]
        float m_distance = 6f;
        [SerializeField]
        float m_height = 2f;
        // seconds the camera takes to catch up with its place
        [SerializeField]
        float m_smoothTime = 0.15f;

        readonly List<Transform> m_customPoints = new List<Transform>();
        RaceCar m_target;
        Vector3 m_speed;
        bool m_snap = true;

        public override void SetTarget(RaceCar target)
        {
            base.SetTarget(target);
            m_target = target;
            ResetInterpolation();
        }

        public override void ResetInterpolation()
        {
            m_snap = true;
        }

        public void AddCustomCameraPoint(Transform point)
        {
            if (point != null && !m_customPoints.Contains(point))
                m_customPoints.Add(point);
        }

        public void RemoveCustomCameraPoint(Transform point)
        {
            m_customPoints.Remove(point);
        }

        public void ClearCustomCameraPoints()
        {
            m_customPoints.Clear();
        }

        void LateUpdate()
        {
            if (!IsTargetValid(m_target))
                return;
            Transform car = m_target.pelvaLix.getTransform;
            Vector3 focus = car.position + Vector3.up * (m_height * 0.5f);

            Transform nearest = null;
            float nearestDistance = float.MaxValue;
            for (int i = m_customPoints.Count - 1; i >= 0; i--)
            {
                Transform point = m_customPoints[i];
                if (point == null)
                {
                    m_customPoints.RemoveAt(i);
                    continue;
                }
                float distance = (point.position - car.position).sqrMagnitude;
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearest = point;
                }
            }

            Vector3 position;
            if (nearest != null)
            {
                position = nearest.position;
                m_snap = true;
            }
            else
            {
                Vector3 back = Vector3.ProjectOnPlane(car.forward, Vector3.up);
                if (back.sqrMagnitude < 1e-6f)
                    back = Vector3.forward;
                Vector3 wanted = car.position - back.normalized * m_distance + Vector3.up * m_height;
                float dt = Time.deltaTime;
                position = m_snap || dt <= 0f
                    ? wanted
                    : Vector3.SmoothDamp(transform.position, wanted, ref m_speed, Mathf.Max(0.0001f, m_smoothTime), float.PositiveInfinity, dt);
                m_snap = false;
            }

            Vector3 look = focus - position;
            Quaternion rotation = look.sqrMagnitude > 1e-6f ? Quaternion.LookRotation(look, Vector3.up) : transform.rotation;
            transform.SetPositionAndRotation(position, rotation);
        }
    }
}
