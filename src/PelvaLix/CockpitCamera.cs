// The game's camera in the driver's seat: it sits at an offset from the car's base with a pitch,
// and in a dynamic mode turns toward where the car goes and leans against its acceleration.
using PrefsModels;
using UnityEngine;

namespace PelvaLix
{
    public class CockpitCamera : BaseCamera
    {
        [SerializeField]
        Vector3 m_offset = new Vector3(-0.35f, 1.15f, -0.2f);
        [SerializeField]
        Vector3 m_eulerAngles = new Vector3(5f, 0f, 0f);
        [SerializeField]
        float m_cameraFOV = 60f;
        [SerializeField]
        GlobalModel.DynamicCockpitCamMode m_defaultDynamic = GlobalModel.DynamicCockpitCamMode.OFF;

        RaceCar m_target;
        bool m_defaultsTaken;
        Vector3 m_defaultOffset;
        Vector3 m_defaultEulerAngles;
        float m_defaultCameraFOV;
        float m_yaw;
        Vector3 m_accelShift;
        Vector3 m_accelShiftSpeed;
        bool m_snap = true;

        // how much the camera turns toward the motion (0 = not at all)
        public float velocityScale = 0f;
        // seconds the look direction takes to follow
        public float cameraSmooth = 0.2f;
        // seconds the lean takes to follow the acceleration
        public float accelSmooth = 0.3f;
        public GlobalModel.DynamicCockpitCamMode dynamicCameraMode = GlobalModel.DynamicCockpitCamMode.OFF;
        // degrees and degrees per second of the dynamic turn
        public float maxRotAngle = 30f;
        public float maxRotSpeed = 90f;
        public bool useAccel = false;
        // degrees of drift the dynamic turn ignores
        public float dynamicCamDeadZone = 2f;
        public DynamicCamParameters.AimMode dynamicCameraAimingMode;
        // the camera's up follows the car body (true) or stays level with the world (false)
        public bool updUp = true;

        public Vector3 offset
        {
            get => m_offset;
            set => m_offset = value;
        }

        // local angles of the view (x = pitch)
        public Vector3 eulerAngles
        {
            get => m_eulerAngles;
            set => m_eulerAngles = value;
        }

        public Vector3 defaultOffset
        {
            get
            {
                TakeDefaults();
                return m_defaultOffset;
            }
        }

        public Vector3 defaultEulerAngles
        {
            get
            {
                TakeDefaults();
                return m_defaultEulerAngles;
            }
        }

        public float defaultCameraFOV
        {
            get
            {
                TakeDefaults();
                return m_defaultCameraFOV;
            }
        }

        public GlobalModel.DynamicCockpitCamMode defaultDynamic => m_defaultDynamic;

        void Awake()
        {
            TakeDefaults();
        }

        void TakeDefaults()
        {
            if (m_defaultsTaken)
                return;
            m_defaultsTaken = true;
            m_defaultOffset = m_offset;
            m_defaultEulerAngles = m_eulerAngles;
            m_defaultCameraFOV = m_cameraFOV;
        }

        public override void SetTarget(RaceCar target)
        {
            base.SetTarget(target);
            m_target = target;
            ResetInterpolation();
        }

        public override void SetFOV(float fov)
        {
            TakeDefaults();
            m_cameraFOV = fov;
            base.SetFOV(fov);
        }

        public override void ResetInterpolation()
        {
            m_snap = true;
        }

        // the driver's head markers: the camera's offset counts from the car (its limits are heights above the car's
        // base), not from the head, so they don't move it
        public void SetHeadOnCockpit(CameraPartMarker[] markers)
        {
        }

        void LateUpdate()
        {
            if (!IsTargetValid(m_target))
                return;
            Car car = m_target.pelvaLix;
            Transform carTransform = car.getTransform;
            float dt = Time.deltaTime;

            float wantedYaw = 0f;
            if (dynamicCameraMode != GlobalModel.DynamicCockpitCamMode.OFF && velocityScale > 0f && car.speedMPS > 1f)
            {
                float angle = dynamicCameraAimingMode == DynamicCamParameters.AimMode.Velocity
                    ? car.driftAngle
                    : car.GetSteer() * maxRotAngle;
                if (Mathf.Abs(angle) < dynamicCamDeadZone)
                    angle = 0f;
                wantedYaw = Mathf.Clamp(angle * velocityScale, -maxRotAngle, maxRotAngle);
            }

            Vector3 wantedShift = Vector3.zero;
            if (useAccel && dynamicCameraMode != GlobalModel.DynamicCockpitCamMode.OFF)
                wantedShift = new Vector3(-car.sideAccel, 0f, -car.longAccel) * 0.005f;

            if (m_snap || dt <= 0f)
            {
                m_snap = false;
                m_yaw = wantedYaw;
                m_accelShift = wantedShift;
                m_accelShiftSpeed = Vector3.zero;
            }
            else
            {
                float smooth = Mathf.Max(0.0001f, cameraSmooth);
                float step = Mathf.Min(maxRotSpeed * dt, Mathf.Abs(wantedYaw - m_yaw) * Mathf.Clamp01(dt / smooth));
                m_yaw = Mathf.MoveTowards(m_yaw, wantedYaw, step);
                m_accelShift = Vector3.SmoothDamp(m_accelShift, wantedShift, ref m_accelShiftSpeed, Mathf.Max(0.0001f, accelSmooth), float.PositiveInfinity, dt);
            }

            Vector3 position = carTransform.TransformPoint(m_offset + m_accelShift);
            Quaternion body = carTransform.rotation;
            if (!updUp)
                body = Quaternion.LookRotation(Vector3.ProjectOnPlane(carTransform.forward, Vector3.up).normalized, Vector3.up);
            Quaternion rotation = body * Quaternion.Euler(m_eulerAngles.x, m_eulerAngles.y + m_yaw, m_eulerAngles.z);
            transform.SetPositionAndRotation(position, rotation);
        }
    }
}
