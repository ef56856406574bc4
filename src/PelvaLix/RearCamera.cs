/*
 * A chase camera follows a RaceCar by driving an internal camera controller and copying that
 * controller's result onto its own transform. ResetParams pushes the serialized tuning into the
 * controller, and SetTarget adds offsets taken from the car's bounds once the car model has
 * finished loading. Update repeats SetTarget when loading ends. Each LateUpdate computes a shake
 * offset and a forward focus shift, updates the controller, then smooths toward its position with
 * a focus time that eases to zero when the camera is close to the car.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;

namespace PelvaLix
{
    [AddComponentMenu("")]
    public class RearCamera : BaseCamera
    {
        #region Debug only

        /// <summary>
        /// Smoothed shake offset; it is added to the final position only while shakeCamOn is true.
        /// </summary>
        private Vector3 m_focusDelta = Vector3.zero;
        /// <summary>
        /// Smoothing time for m_focusDelta; it is overwritten with the interval of the last twitch
        /// chosen.
        /// </summary>
        private float m_smoothFreq = 0.08f;

        /// <summary>
        /// Extra focus offset that is added only while effectIsOnLocal is true.
        /// </summary>
        private Vector3 m_focusShift = Vector3.zero;
        /// <summary>
        /// It is cleared after the first snap, and no shown code sets it back, so the snap happens
        /// once per component.
        /// </summary>
        private bool m_firstEnter = true;

        #endregion
        #region Serialized Types

        #region Camera Params

        [SerializeField]
        protected float m_distance = 7.0f;
        [SerializeField]
        protected float m_cameraFOV = 60;
        [SerializeField]
        protected float m_minDistance = 2.0f;
        [SerializeField]
        protected float m_maxDistance = 12.0f;
        [SerializeField]
        protected float m_height = 1.5f;
        [SerializeField]
        protected float m_minHeight = 1.2f;
        [SerializeField]
        protected float m_maxHeight = 1.7f;
        [SerializeField]
        protected float m_heightSpeed = 10.0f;
        [SerializeField]
        protected float m_alignSpeed = 3.0f;
        [SerializeField]
        protected float m_rotationStiffness = 0.1f;
        [SerializeField]
        protected float m_accFactor = 0.4f;
        [SerializeField]
        protected float m_accSpeed = 2.0f;
        #endregion

        #region Focus point Params
        [SerializeField]
        protected string m_focusPointTag = "Untagged";
        /// <summary>
        /// The camera-to-car distance is compared squared against the square of this value; inside
        /// that range the focus time eases to zero.
        /// </summary>
        [SerializeField]
        protected float m_focusSuspensionDist = 4.0f;
        [SerializeField]
        protected float m_focusSuspensionForce = 4.0f;
        [SerializeField]
        protected Vector3 m_focusPointOffset = Vector3.zero;
        [SerializeField]
        protected Vector3 m_autoCalcFocusPoint = Vector3.zero;
        [SerializeField]
        protected Vector3 m_bottomCalcPoint = Vector3.zero;
        /// <summary>
        /// Added to the distance while local effects are on; with the defaults 7 + (-0.5) gives
        /// 6.5.
        /// </summary>
        [SerializeField]
        protected float m_distanceShift = -0.5f;

        #endregion

        #region Effects Params

        [SerializeField]
        protected bool m_canTwitch = true;

        // Drift Twitching
        [SerializeField]
        protected float m_startSlip = 30.0f;
        [SerializeField]
        protected float m_hFreq_0 = 0.05f;
        [SerializeField]
        protected float m_hFreq_1 = 0.01f;
        [SerializeField]
        protected float m_hfAmplitude_0 = 0.02f;
        [SerializeField]
        protected float m_hfAmplitude_1 = 0.05f;
        /// <summary>
        /// x is a car speed and y an amplitude multiplier; between the two x speeds the multiplier
        /// moves between the two y values.
        /// </summary>
        [SerializeField]
        protected Vector2 m_hfVeloScale_0 = new Vector2(3, 1);
        [SerializeField]
        protected Vector2 m_hfVeloScale_1 = new Vector2(10, 1);

        // High Velocity Twitching
        [SerializeField]
        protected float m_startVel = 10.0f;
        [SerializeField]
        protected float m_lFreq_0 = 0.1f;
        [SerializeField]
        protected float m_lFreq_1 = 0.05f;
        [SerializeField]
        protected float m_lfAmplitude_0 = 0.02f;
        [SerializeField]
        protected float m_lfAmplitude_1 = 0.05f;

        #endregion

        #region Focus Shift

        [SerializeField] 
        protected Vector3 m_focusShiftAmpl = new Vector3(0f, -0.1f, 3f);
        
        [SerializeField] 
        protected bool m_addFocusShift = true;

        #endregion
        
        #region Calculate Params

        [SerializeField]
        protected bool m_calcFocusPointOffset = false;
        [SerializeField]
        protected bool m_calcDistanceFromBumper = false;
        [SerializeField]
        protected bool m_calcHeightFromBottomCar = false;
        
        #endregion

        #endregion

        #region SerializeFields
        [SerializeField]
        protected RaceCar m_target = null;

        [SerializeField]
        protected float m_focusTime = 0;

        [SerializeField]
        protected bool m_detectCollision = true;

        [SerializeField]
        protected LayerMask m_collisionLayers = 0;

        [SerializeField]
        protected bool m_allowEffects = true;
        [SerializeField]
        protected bool  m_canShake = true;
        /// <summary>
        /// Blends the drift twitch from the car's up axis at 0 to its right axis at 1.
        /// </summary>
        [SerializeField]
        protected float m_hfXYRatio = 0.0f;
        [SerializeField]
        protected float m_lfXYRatio = 0.0f;

        #endregion

        public RaceCar target => m_target;
        public LayerMask layerCollision => m_collisionLayers;

        public bool effectIsOn
        {
            get => m_effectIsOn;
            // Changing the flag reruns ResetParams, so the distance and stiffness that depend on
            // effectIsOnLocal are recomputed.
            set
            {
                m_effectIsOn = value;
                ResetParams();
            }
        }

        public bool effectIsOnLocal
        {
            get => m_effectIsOnLocal;
            // Setting this directly does not reapply distance or stiffness; ResetParams overwrites
            // it on its next run.
            set
            {
                m_effectIsOnLocal = value;
            }
        }

        public bool shakeCamOn
        {
            // Shake needs both the shake flag and the twitch flag; the setter changes only
            // m_canShake.
            get => m_canShake && m_canTwitch;
            set
            {
                m_canShake = value;
                ResetParams();
            }
        }

        public float rotationY
        {
            get => m_cameraCtrl.m_posX;
            set => m_cameraCtrl.m_posX = value;
        }

        public float speedRotationOrbit => m_cameraCtrl.xSpeedControlRotate;
        public float distance => m_cameraCtrl.distance;

        #region Unity Events
        void Awake()
        {
            m_transform = transform;
            // The controller must exist before ResetParams can apply anything; ResetParams skips
            // all work while it is null, which covers OnValidate running first.
            m_cameraCtrl = new Internal.RearCamera();
            m_virtualCamera = GetComponentInChildren<CinemachineVirtualCamera>();
            m_cameraTransform = m_virtualCamera != null ? m_virtualCamera.transform : null;
            m_prefs = DI.DependencyInjector.Resolve<GamePrefs>();
            
            ResetParams();
        }

        void Start()
        {
            SetTarget(m_target);
        }

        private void OnEnable()
        {
            // Clears the SmoothDamp state so that re-enabling does not carry over the velocity
            // from earlier frames.
            m_curFocusTime = 0;
            m_focusSpeed = Vector3.zero;
            m_cameraCtrl.Init();
            
            if (m_virtualCamera)
            {
                m_virtualCamera.m_Lens.FieldOfView = m_cameraFOV;
            }
        }

        private void OnDisable()
        {
            if (m_virtualCamera)
            {
                // Puts the virtual camera back to a 60 degree FOV while this component is off;
                // OnEnable applies m_cameraFOV again.
                m_virtualCamera.m_Lens.FieldOfView = 60f;
            }
        }

        void OnValidate()
        {
            ResetParams();
        }

        void Update()
        {
            if (m_target == null || m_target.carModel.IsLoading())
                return;

            // SetTarget skips the bounds-based offsets while the model is loading, so it is called
            // again once, right after loading ends.
            if (!isLoadedTargetModel && !m_target.carModel.IsLoading())
            {
                isLoadedTargetModel = true;
                SetTarget(m_target);
            }
        }

        void LateUpdate()
        {
            if (!IsTargetValid(m_target))
                return;

            var dt = Time.deltaTime;
            RefreshTargetIfNeeded(ref m_focusTransform, m_focusPointTag);

            Car car = m_target.pelvaLix;
            ModifyFocusPoint(m_focusTransform, car.velocity);
            // The focus offset is rebuilt each frame from the configured offset, so the shift is
            // never added more than once.
            m_focus = m_focusPointOffset;
            if (effectIsOnLocal)
                m_focus += m_focusShift;
            // The step is capped at 0.1 s so that a frame hitch cannot make the controller jump.
            m_cameraCtrl.Update(m_focusTransform, m_focus, car.velocity, Mathf.Min(dt, 0.1f));

            var curCamPos = m_transform.position;
            var curCamRot = m_transform.rotation;
            var targetPos = m_target.getTransform.position;
            var targetRot = m_target.getTransform.rotation;

            var dest     = m_cameraCtrl.position;
            var destRot  = m_cameraCtrl.rotation;

            // Squared distances avoid a square root; with the default 4 the threshold is 16.
            var focusDist = (curCamPos - targetPos).sqrMagnitude;
            // The rate is dt times the force; at dt 0.02 and force 4, each frame closes 8% of the
            // gap.
            m_curFocusTime = Mathf.Lerp(m_curFocusTime, focusDist < m_focusSuspensionDist * m_focusSuspensionDist ? 0 : m_focusTime, dt * m_focusSuspensionForce);

            // After ResetInterpolation, one frame uses the controller's position directly with no
            // smoothing.
            if (m_resetInterpolation)
            {
                m_resetInterpolation = false;
            }
            else
            {
                var rotDiff = Quaternion.Angle(curCamRot, targetRot);
                // While the player orbits the camera more than 30 degrees away from the car's
                // rotation, the focus time shrinks faster; from 0.5 at dt 0.02 it drops by Lerp(0,
                // 1.5, 0.02) = 0.03 to 0.47, and it is clamped at zero.
                if (m_focusTime > 0 && rotDiff > 30.0f)
                {
                    if (InputRotationActive())
                    {
                        m_curFocusTime -= Mathf.Lerp(0, m_curFocusTime + 1, dt);
                        if (m_curFocusTime < 0)
                        {
                            m_curFocusTime = 0;
                        }
                    }
                }

                // On the first smoothed frame the camera snaps to the car's position, raised by
                // the controller's height above the car, and SmoothDamp starts from there.
                if (m_firstEnter && m_focusTime > 0)
                {
                    // Calc target pos amd axis camera:
                    var yPosCamera = m_cameraCtrl.position.y;
                    var yPosTarget = m_target.getTransform.position.y;

                    var yOffset = new Vector3(0.0f, (yPosCamera - yPosTarget), 0);

                    dest = m_target.getTransform.position + yOffset;
                    m_firstEnter = false;
                }
                else
                {
                    // m_focusSpeed carries the SmoothDamp velocity across frames, and OnEnable
                    // resets it.
                    dest = Vector3.SmoothDamp(curCamPos, dest, ref m_focusSpeed, m_curFocusTime);
                    if (shakeCamOn && dt > 0)
                    {
                        // The shake is added after smoothing so that the focus time does not damp
                        // it; a zero dt, such as while paused, leaves it out.
                        dest += m_focusDelta;
                    }
                }
            }

            m_transform.SetPositionAndRotation(dest, destRot);
        }

        #endregion

        /// <summary>
        /// Orbit input counts as active if the orbit stick was the last joystick axis used and it
        /// is off centre; otherwise the right mouse button decides.
        /// </summary>
        private bool InputRotationActive()
        {
            Vector2 axis;
            if (GameInput.InputManager.instance.IsLastActiveJoystickAxis2D(m_prefs.globals.cameraOrbitStick, out axis))
                return axis != Vector2.zero;

            return Input.GetMouseButton(1);
        }

        #region Redefined methods

        public override void SetFOV(float fov)
        {
            // The value is always stored; it reaches the lens at once only while the component is
            // active, and otherwise OnEnable applies it.
            m_cameraFOV = fov;
            if(isActiveAndEnabled)
            if (m_virtualCamera)
            {
                m_virtualCamera.m_Lens.FieldOfView = m_cameraFOV;
            }
        }

        public override void ResetInterpolation()
        {
            // Tells the controller to skip its first interpolation and makes the next LateUpdate
            // skip smoothing.
            m_cameraCtrl.SkipFirstInterpolation();
            m_resetInterpolation = true;
        }

        public override void SetTarget(RaceCar target)
        {
            m_target = target;
            // Until the model has loaded, the bounds-based block is skipped and Update calls this
            // method again.
            isLoadedTargetModel = false;
            if (m_target)
            {
                m_wheelWrap = new WheelWrap(m_target.pelvaLix);
                m_focusTransform = m_target.getTransform;
                if (!m_target.carModel.IsLoading())
                {
                    CarDesc carLocalDesc = new CarDesc();
                    target.pelvaLix.GetCarDesc(ref carLocalDesc);
                    isLoadedTargetModel = true;
                    
                    if (m_calcFocusPointOffset)
                    {
                        // The centre of the car's weight bounds, in car-local space, becomes the
                        // focus point.
                        Vector3 c = carLocalDesc.weight.bounds.center;
                        m_autoCalcFocusPoint = c;
                    }
                    else
                        m_autoCalcFocusPoint = Vector3.zero;

                    if (m_calcHeightFromBottomCar)
                    {
                        m_bottomCalcPoint = carLocalDesc.weight.bounds.center;
                        // The bottom point sits below the bounds centre at the lowest y of the
                        // bounds.
                        m_bottomCalcPoint.y = carLocalDesc.weight.bounds.min.y;
                    }
                    else
                        m_bottomCalcPoint = Vector3.zero;

                    if (m_calcDistanceFromBumper)
                    {
                        // Half the bounds length measures from the centre to the bumper; for a 4.4
                        // long car, 2.2 + 7 gives 9.2, or 8.7 with local effects on.
                        m_distanceFromBumper = carLocalDesc.weight.bounds.size.z * 0.5f;
                        m_cameraCtrl.distance = effectIsOnLocal ? m_distanceFromBumper + m_distance + m_distanceShift : m_distanceFromBumper + m_distance;
                    }
                    else
                    {
                        m_cameraCtrl.distance = effectIsOnLocal ? m_distance + m_distanceShift : m_distance;
                    }

                    m_cameraCtrl.focusPoint = m_autoCalcFocusPoint;
                    m_cameraCtrl.bottomPoint = m_bottomCalcPoint;
                    m_cameraCtrl.autoCalcFocusPoint = m_calcFocusPointOffset;
                }

                needRefreshTarget = true;
                ResetParams();
            }
        }

        /// <summary>
        /// Effects apply locally only when allowed, switched on and the target is not a network
        /// car; with effects off, rotation stiffness falls back to 0.1.
        /// </summary>
        private void ResetParams()
        {
            if (m_cameraCtrl != null)
            {
                effectIsOnLocal = m_allowEffects && m_effectIsOn && (m_target == null || !m_target.isNetworkCar);
                m_cameraCtrl.detectCollision = m_detectCollision;
                m_cameraCtrl.collisionLayers = m_collisionLayers;
                if (m_calcDistanceFromBumper)
                {
                    // The same distance rule as SetTarget, repeated so that toggling effects
                    // updates the distance.
                    m_cameraCtrl.distance = effectIsOnLocal ? m_distanceFromBumper + m_distance + m_distanceShift : m_distanceFromBumper + m_distance;
                }
                else
                {
                    m_cameraCtrl.distance = effectIsOnLocal ? m_distance + m_distanceShift : m_distance;
                }
                m_cameraCtrl.minDistance = m_minDistance;
                m_cameraCtrl.maxDistance = m_maxDistance;
                m_cameraCtrl.height = m_height;
                m_cameraCtrl.minHeight = m_minHeight;
                m_cameraCtrl.maxHeight = m_maxHeight;
                m_cameraCtrl.heightSpeed = m_heightSpeed;
                m_cameraCtrl.alignSpeed = m_alignSpeed;
                m_cameraCtrl.rotationStiffness = effectIsOnLocal ? m_rotationStiffness : 0.1f;
                m_cameraCtrl.accFactor = m_accFactor;
                m_cameraCtrl.accSpeed = m_accSpeed;
            }
        }
        #endregion

        #region Focus Modifier
        /// <summary>
        /// Builds two offsets. m_focusDelta is a shake that picks a new random direction when a
        /// timer expires and is smoothed toward it between picks. m_focusShift pushes the focus
        /// ahead when the car's heading differs from the camera's. The drift twitch and the speed
        /// twitch never run in the same frame.
        /// </summary>
        private void ModifyFocusPoint(Transform target, Vector3 velocity)
        {
            if (!effectIsOnLocal && !shakeCamOn)
            {
                // With both effects and shake off, the offsets are zeroed instead of left at their
                // last values.
                m_focusDelta = Vector3.zero;
                m_focusShift = Vector3.zero;
                return;
            }

            float vel = velocity.magnitude;
            Vector3 twitch = Vector3.zero;
            bool needLowFreqTwitch = true;
            if (m_wheelWrap != null)
            {
                float slip = m_wheelWrap.GetSlipAmount();
                if (slip > m_startSlip)
                {
                    needLowFreqTwitch = false;
                    if (Time.time > timer_0)
                    {
                        // With the defaults, a slip of 65 lies halfway from 30 to 100, giving a
                        // 0.03 s interval until the next direction.
                        float freq = Interpolate(m_hFreq_0, m_hFreq_1, slip, m_startSlip, 100.0f);
                        timer_0 = Time.time + freq;

                        var amplitude = Interpolate(m_hfAmplitude_0, m_hfAmplitude_1, slip, m_startSlip, 100.0f);
                        amplitude *= Interpolate(m_hfVeloScale_0.y, m_hfVeloScale_1.y, vel, m_hfVeloScale_0.x, m_hfVeloScale_1.x);

                        Vector3 randomDirA = target.up * RandomSign();
                        Vector3 randomDirB = target.right * RandomSign();
                        // Each random sign flips the up and right axes; the normalized blend is
                        // scaled by the amplitude and is zero when shake is off.
                        m_twitchAtDrift = shakeCamOn ? (randomDirA * (1.0f - m_hfXYRatio) + randomDirB * m_hfXYRatio).normalized * amplitude : Vector3.zero;
                        m_smoothFreq = freq;
                    }
                }
                else
                {
                    m_twitchAtDrift = Vector3.zero;
                }
                twitch = m_twitchAtDrift;
            }

            // The speed twitch runs only when the drift twitch did not; with the defaults, a speed
            // of 20 gives a 0.075 s interval.
            if (needLowFreqTwitch && vel > m_startVel)
            {
                if (Time.time > timer_1)
                {
                    float freq = Interpolate(m_lFreq_0, m_lFreq_1, vel, m_startVel, 30.0f);
                    timer_1 = Time.time + freq;

                    var amplitude = Interpolate(m_lfAmplitude_0, m_lfAmplitude_1, vel, m_startVel, 30.0f);
                    Vector3 randomDirA = target.up * RandomSign();
                    Vector3 randomDirB = target.right * RandomSign();

                    m_twitchAtVelo = shakeCamOn ? (randomDirA * (1.0f - m_lfXYRatio) + randomDirB * m_lfXYRatio).normalized * amplitude : Vector3.zero;
                    m_smoothFreq = freq;
                }
            }
            else
            {
                m_twitchAtVelo = Vector3.zero;
            }

            twitch += m_twitchAtVelo;
            // The summed target is smoothed over the interval of the last twitch, so each pick is
            // reached in about one interval.
            m_focusDelta = Vector3.SmoothDamp(m_focusDelta, twitch, ref m_smoothVelocity, m_smoothFreq);
            
            var shiftAmount = 0f;
            if (vel > m_startVel)
            {
                var carTargetForward = target.forward;
                carTargetForward.y = 0;
                
                var cameraForward = m_transform.forward;
                cameraForward.y = 0;
                
                // The cross product length is the sine of the angle between the flattened
                // headings: 0 when aligned or opposite and 1 at 90 degrees.
                var shiftProp = Vector3.Cross(carTargetForward.normalized, cameraForward.normalized).magnitude;
                // The speed factor reaches 1 near 27.8; at speed 20 and 90 degrees it gives 0.72,
                // a z target of 2.16 with the default amplitude of 3.
                shiftAmount = Mathf.Clamp01(vel * 0.036f) * shiftProp;
            }

            if (m_addFocusShift)
            {
                var dt = Time.deltaTime;
                if (dt > 0)
                {
                    m_focusShift.x = 0;
                    // y follows at a rate of 2 times dt and z with a one-second SmoothDamp, so the
                    // shift builds and fades gradually.
                    m_focusShift.y = Mathf.Lerp(m_focusShift.y, shiftAmount * m_focusShiftAmpl.y, 2f * dt);
                    m_focusShift.z = Mathf.SmoothDamp(m_focusShift.z, shiftAmount * m_focusShiftAmpl.z, ref m_focusDampSpeed, 1f);
                }
            }
        }

        #region Additional functions
        /// <summary>
        /// Maps prop linearly from the range prop_0 to prop_1 onto val_0 to val_1 and clamps to the
        /// values; an empty input range returns val_1.
        /// </summary>
        private float Interpolate(float val_0, float val_1, float prop, float prop_0, float prop_1)
        {
            if (prop_0 == prop_1)
                return val_1;

            var r = val_0 + (val_1 - val_0) * (prop - prop_0) / (prop_1 - prop_0);
            var mn = Mathf.Min(val_0, val_1);
            var mx = Mathf.Max(val_0, val_1);

            return Mathf.Clamp(r, mn, mx);
        }

        private int RandomSign()
        {
            // Random.Range with int arguments excludes its upper bound, so the draw is 1 to 9; the
            // values 2, 4, 6 and 8 give +1 and the others give -1.
            int random = UnityEngine.Random.Range(1, 10);
            return random % 2 == 0 ? 1 : -1;
        }

        private bool m_resetInterpolation = false;
        private Vector3 m_smoothVelocity;
        private float m_focusDampSpeed;

        private Vector3 m_twitchAtDrift;
        private Vector3 m_twitchAtVelo;

        private float timer_0 = 0, timer_1 = 0;
        
        private WheelWrap m_wheelWrap = null;
        private bool m_effectIsOn = false;
        private bool m_effectIsOnLocal = false;
        private Vector3 m_focus;

        /// <summary>
        /// Holds the wheels whose slip drives the drift twitch: the rear pair for RWD, the front
        /// pair for FWD and all four for any other gear type.
        /// </summary>
        class WheelWrap
        {
            private List<Wheel> wheels;

            public WheelWrap(Car m_car)
            {
                wheels = new List<Wheel>();
                if (m_car != null)
                {
                    if (m_car.gearType == GearType.RWD)
                    {
                        wheels.Add(m_car.GetWheel(WheelIndex.RearLeft));
                        wheels.Add(m_car.GetWheel(WheelIndex.RearRight));
                    }
                    else if (m_car.gearType == GearType.FWD)
                    {
                        wheels.Add(m_car.GetWheel(WheelIndex.FrontLeft));
                        wheels.Add(m_car.GetWheel(WheelIndex.FrontRight));
                    }
                    else
                    {
                        wheels.Add(m_car.GetWheel(WheelIndex.RearLeft));
                        wheels.Add(m_car.GetWheel(WheelIndex.RearRight));
                        wheels.Add(m_car.GetWheel(WheelIndex.FrontLeft));
                        wheels.Add(m_car.GetWheel(WheelIndex.FrontRight));
                    }
                }
            }

            /// <summary>
            /// Averages |w0 - w| over the wheels where either value exceeds 10 in magnitude; with
            /// two wheels at w = 20 and w0 = 50 the result is 30, and with no such wheel it is 0.
            /// </summary>
            public float GetSlipAmount()
            {
                float slip = 0;
                int m_numSlipWheels = 0;

                for (int i = 0; i < wheels.Count; i++)
                {
                    float velGroundWheel = wheels[i].w;
                    float velNotSlippedWheel = wheels[i].w0;
                    float min = 10.0f;

                    if (Mathf.Abs(velGroundWheel) > min || Mathf.Abs(velNotSlippedWheel) > min)
                    {
                        m_numSlipWheels++;
                        slip += Mathf.Abs(velNotSlippedWheel - velGroundWheel);
                    }
                }

                if (m_numSlipWheels <= 0) return 0;
                return slip / m_numSlipWheels;
            }
        }
        #endregion
        #endregion

        #region Component Capture
        private Vector3 m_focusSpeed;
        private Internal.RearCamera m_cameraCtrl;
        private CinemachineVirtualCamera m_virtualCamera;
        private float m_distanceFromBumper; // We use this because this can change the camera distance
        /// <summary>
        /// The smoothing time currently in use; it eases between zero and m_focusTime each frame.
        /// </summary>
        private float m_curFocusTime;

        private Transform m_transform;
        private Transform m_cameraTransform;

        private Transform m_focusTransform;
        private bool isLoadedTargetModel = false;
        private GamePrefs m_prefs;
        #endregion

        #region Gizmo Drawing
        /// <summary>
        /// Draws the auto-calculated focus point on the target in the editor.
        /// </summary>
        void OnDrawGizmos()
        {
            if (m_target != null)
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawSphere(m_target.transform.TransformPoint(m_autoCalcFocusPoint), 0.15f);
            }
        }
        #endregion
    } // class RearCamera
}
