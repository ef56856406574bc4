// Stand-in for Cinemachine (Cinemachine): the pipeline components of a virtual camera. They sit on the
// virtual camera's own object, keep the values set on them and, when their target is set, move or turn
// the camera: the transposer follows at an offset, the composer aims at the look-at target, same-as-follow
// copies the follow target's rotation. The noise component keeps its gains; without a noise profile
// (as in Cinemachine) it adds no shake.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        protected const float Epsilon = 0.0001f;

        public CinemachineVirtualCameraBase VirtualCamera => GetComponent<CinemachineVirtualCameraBase>();

        public Transform FollowTarget
        {
            get
            {
                CinemachineVirtualCameraBase vcam = VirtualCamera;
                return vcam ? vcam.Follow : null;
            }
        }

        public Transform LookAtTarget
        {
            get
            {
                CinemachineVirtualCameraBase vcam = VirtualCamera;
                return vcam ? vcam.LookAt : null;
            }
        }

        public abstract bool IsValid { get; }
        public abstract CinemachineCore.Stage Stage { get; }

        // deltaTime < 0 means the previous frame's pose is not to be used (no damping)
        public abstract void MutateCameraState(ref CameraState curState, float deltaTime);
    }

    public class CinemachineTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);
        public float m_XDamping = 1f;
        public float m_YDamping = 1f;
        public float m_ZDamping = 1f;

        public override bool IsValid => enabled && FollowTarget != null;
        public override CinemachineCore.Stage Stage => CinemachineCore.Stage.Body;

        // the offset turns with the target's heading and keeps the world up (Cinemachine's default binding)
        public override void MutateCameraState(ref CameraState curState, float deltaTime)
        {
            Transform target = FollowTarget;
            if (target == null)
                return;
            Quaternion heading = Quaternion.Euler(0f, target.eulerAngles.y, 0f);
            Vector3 desired = target.position + heading * m_FollowOffset;
            if (deltaTime >= 0f)
            {
                Vector3 local = Quaternion.Inverse(heading) * (desired - curState.RawPosition);
                local = new Vector3(
                    Damper.Damp(local.x, m_XDamping, deltaTime),
                    Damper.Damp(local.y, m_YDamping, deltaTime),
                    Damper.Damp(local.z, m_ZDamping, deltaTime));
                desired = curState.RawPosition + heading * local;
            }
            curState.RawPosition = desired;
        }
    }

    public class CinemachineComposer : CinemachineComponentBase
    {
        public Vector3 m_TrackedObjectOffset = Vector3.zero;
        public float m_LookaheadTime;
        public float m_HorizontalDamping = 0.5f;
        public float m_VerticalDamping = 0.5f;

        Vector3 m_previousTrackedPoint;
        bool m_hasPreviousTrackedPoint;

        public override bool IsValid => enabled && LookAtTarget != null;
        public override CinemachineCore.Stage Stage => CinemachineCore.Stage.Aim;

        // the point aimed at: the target with its local offset, moved ahead along its velocity by the lookahead time
        public Vector3 TrackedPoint { get; private set; }

        public override void MutateCameraState(ref CameraState curState, float deltaTime)
        {
            Transform target = LookAtTarget;
            if (target == null)
                return;
            Vector3 point = target.position + target.rotation * m_TrackedObjectOffset;
            Vector3 tracked = point;
            if (m_LookaheadTime > 0f && deltaTime > Epsilon && m_hasPreviousTrackedPoint)
                tracked += (point - m_previousTrackedPoint) / deltaTime * m_LookaheadTime;
            m_previousTrackedPoint = point;
            m_hasPreviousTrackedPoint = true;
            TrackedPoint = tracked;

            Vector3 direction = tracked - curState.RawPosition;
            if (direction.sqrMagnitude < Epsilon)
                return;
            Quaternion desired = Quaternion.LookRotation(direction, Vector3.up);
            if (deltaTime >= 0f)
            {
                Vector3 current = curState.RawOrientation.eulerAngles;
                Vector3 wanted = desired.eulerAngles;
                float pitch = Damper.Damp(Mathf.DeltaAngle(current.x, wanted.x), m_VerticalDamping, deltaTime);
                float yaw = Damper.Damp(Mathf.DeltaAngle(current.y, wanted.y), m_HorizontalDamping, deltaTime);
                desired = Quaternion.Euler(current.x + pitch, current.y + yaw, 0f);
            }
            curState.RawOrientation = desired;
        }

        protected virtual void OnEnable()
        {
            m_hasPreviousTrackedPoint = false;
        }
    }

    public class CinemachineSameAsFollowTarget : CinemachineComponentBase
    {
        public float m_Damping;

        public override bool IsValid => enabled && FollowTarget != null;
        public override CinemachineCore.Stage Stage => CinemachineCore.Stage.Aim;

        public override void MutateCameraState(ref CameraState curState, float deltaTime)
        {
            Transform target = FollowTarget;
            if (target == null)
                return;
            Quaternion desired = target.rotation;
            if (deltaTime >= 0f)
                desired = Quaternion.Slerp(curState.RawOrientation, desired, Damper.Damp(1f, m_Damping, deltaTime));
            curState.RawOrientation = desired;
        }
    }

    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public float m_AmplitudeGain = 1f;
        public float m_FrequencyGain = 1f;

        // no noise profile can be assigned in the stand-in, so there is nothing to add to the pose
        public override bool IsValid => false;
        public override CinemachineCore.Stage Stage => CinemachineCore.Stage.Noise;

        public override void MutateCameraState(ref CameraState curState, float deltaTime)
        {
        }
    }
}
