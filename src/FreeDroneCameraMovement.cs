/*
 * Flies a free drone camera. Each frame it rotates and moves a target anchor from smoothed input
 * read out of a shared FreeDroneCameraInputData, then updates the Cinemachine lens field of view.
 * Initialize must supply that input data before the first Update, which reads it every frame. In
 * tracking mode this object's own transform is moved onto a followed target (the player car in
 * FreeDroneState, otherwise a ghost transform), and the anchor moves relative to it.
 * FreeDroneCameraTargetAnchor calls ReverseMoving and DisableTrackingModeByCollision when the
 * anchor hits geometry.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Cinemachine;

[RequireComponent(typeof(FreeDroneCameraInput))]
public class FreeDroneCameraMovement : MonoBehaviour
{
    private const float CheckColliderDistance = 0.65f;
    private const float CheckGroundDistance   = 100f;

    private CinemachineVirtualCamera m_freeCam;
    [SerializeField]  private LayerMask m_groundLayers;
    public            LayerMask         collisionLayers;

    private FreeDroneCamera                   m_droneCamera;
    private float                             m_speedMultiplier;
    private bool                              m_autofocusMode;
    private bool                              m_trackingMode;
    [SerializeField]                          private Transform m_targetAnchor;
    private                                   FreeDroneCameraInput                   m_inputComponent;
    private                                   FreeDroneCameraInputData               m_inputData;
    private                                   float                                  m_currFrameCount;
    public Transform                          targetAnchor => m_targetAnchor;
    public Transform                          targetFollowing { get; private set; }
    private Transform                         m_ghostTransform;
    public                                    Action<float>                          onChangedFOV;

    public float mainSpeed = 100.0f,
                 rotateForce = 5.0f,
                 shiftAdd = 250.0f, maxShift = 1000.0f, speedDamping = 50f,
                 speedRotation = 5f;
    /// <summary>
    /// Speed multiplier applied on top of mainSpeed; it rests at 1 and ramps toward shiftAdd while
    /// turbo is held.
    /// </summary>
    private float m_totalRun = 1.0f;

    /// <summary>
    /// Accumulated pitch (x, stored negated) and yaw (y) in degrees that the anchor rotation eases
    /// toward.
    /// </summary>
    private Vector2 m_rotationValues = new Vector2(0f, 0f);

    private bool m_ignoreCollisions;

    [SerializeField, Range(5, 50)] private float        m_fovScrollingSpeed = 25.0f;
    private readonly                       int[]        FovValues           = new int[] { 10, 20, 40, 60, 80, 100 };
    /// <summary>
    /// Anchor height is kept within plus or minus this many world units.
    /// </summary>
    private readonly                       int          MAX_CAMERA_HEIGHT   = 500;

    private Vector3         m_velocityAxis       = Vector3.zero;
    /// <summary>
    /// x and z track the absolute strafe and forward input, y the signed height input.
    /// </summary>
    private Vector3         m_accelerationLerp   = Vector3.zero;
    private Vector3         m_signs              = Vector3.zero;
    private                 RaycastHit[]         m_hitInfo            = new RaycastHit[4];
    /// <summary>
    /// ReverseMoving pushes the anchor by half of this, 0.325 units.
    /// </summary>
    private                 float                m_checkColliderDistance = CheckColliderDistance;

    private void Awake()
    {
        m_freeCam = this.transform.GetComponentInChildren<CinemachineVirtualCamera>();
        if (m_freeCam == null) {
            Debug.LogError($"GameObject {transform} don't have CinemachineVirtualCamera component");
            return;
        }
        m_droneCamera = GetComponent<FreeDroneCamera>();
        if (m_targetAnchor == null) {
            m_targetAnchor = transform.Find("TargetAnchor");
            if (m_targetAnchor == null) {
                Debug.LogError("Target anchor for " + gameObject.name + " not found");
                return;
            }
        }
    }
    public void SetGhostTransform(Transform transform) {
        m_ghostTransform = transform;
    }
    private Transform GetNeededTransform() {
        // In the free drone state the player's car is followed; anywhere else, or when there is no
        // car, the transform given to SetGhostTransform is used.
        if (States.current is FreeDroneState) {
            var car = PlayerCarControl.instance.car;
            if (car) {
                return car.getTransform;
            }
        }
        return m_ghostTransform;
    }
    private void Start()
    {
        // Blocks player car control and resolves the follow target once; Update resolves it again
        // if it is later null.
        PlayerCarControl.instance.SetBlockControl(true);
        targetFollowing = GetNeededTransform();
    }

    public void Initialize(FreeDroneCameraInputData inputData)
    {
        m_inputData = inputData;
        m_inputComponent = GetComponent<FreeDroneCameraInput>();
        m_inputComponent.Initialize(inputData);
    }

    private void Update()
    {
        // Awake leaves these null when the virtual camera or anchor is missing, and Update then
        // does nothing.
        if (m_freeCam == null || m_targetAnchor == null) return;

        CameraRotation();
        var prevPosition = Vector3.zero;

        if (m_trackingMode)
        {
            if (targetFollowing == null)
            {
                targetFollowing = GetNeededTransform();
            }

            var targetPosition = targetFollowing.position;

            // prevPosition is how far the target moved since the last frame; it feeds
            // movementDelta below.
            prevPosition = targetPosition - transform.position;
            transform.position = targetPosition;
            // For the first five frames after SwitchTracking(true), the anchor is placed 4 units
            // behind and 2 above the target, e.g. a target at the origin facing +z puts it at (0,
            // 2, -4).
            if (m_currFrameCount + 5f > Time.frameCount)
            {
                m_targetAnchor.position = targetPosition - targetFollowing.forward * 4f + Vector3.up * 2f;
            }
        }

        // Works on local copies and writes them back together at the end of the frame.
        var signs = m_signs;
        var totalRun = m_totalRun;
        var speedMultiplier = m_speedMultiplier;
        var accelerationLerp = m_accelerationLerp;
        var velocity = new Vector3(m_inputData.strafe, 0, m_inputData.movement);
        // accelerationLerp approaches the input magnitude at speedDamping per second; with the
        // default 50 and a 0.02 s frame it reaches full input in one frame. Unscaled time keeps
        // this independent of Time.timeScale.
        accelerationLerp.x = Mathf.MoveTowards(accelerationLerp.x, Mathf.Abs(velocity.x), speedDamping * Time.unscaledDeltaTime);
        accelerationLerp.z = Mathf.MoveTowards(accelerationLerp.z, Mathf.Abs(velocity.z), speedDamping * Time.unscaledDeltaTime);

        if (Mathf.Abs(velocity.x) > Mathf.Epsilon)
        {
            signs.x = Mathf.Sign(velocity.x);
            // m_velocityAxis then chases the signed value at 2 per second, so full input with 0.02
            // s frames takes 25 frames (0.5 s) to reach 1; releasing input decays it at 1 per
            // second.
            m_velocityAxis.x =  Mathf.MoveTowards(m_velocityAxis.x, accelerationLerp.x * signs.x, 2f * Time.unscaledDeltaTime);
        }
        else
        {
            m_velocityAxis.x = Mathf.MoveTowards(m_velocityAxis.x, 0f, Time.unscaledDeltaTime);
        }
        if (Mathf.Abs(velocity.z) > Mathf.Epsilon)
        {
            signs.z = Mathf.Sign(velocity.z);
            m_velocityAxis.z =  Mathf.MoveTowards(m_velocityAxis.z, accelerationLerp.z * signs.z, 2f * Time.unscaledDeltaTime);
        }
        else
        {
            m_velocityAxis.z = Mathf.MoveTowards(m_velocityAxis.z, 0f, Time.unscaledDeltaTime);
        }
        velocity = m_velocityAxis;

        if (m_inputData.turboMode)
        {
            // Turbo ramps the multiplier toward shiftAdd by only 1 per second. For example, it
            // goes from 1 to 3 after two seconds, which gives up to 300 units per second at the
            // default mainSpeed before each axis is clamped to maxShift.
            totalRun = Mathf.MoveTowards(totalRun, shiftAdd, Time.unscaledDeltaTime);
            var currentMainSpeed = totalRun * mainSpeed;
            velocity *= currentMainSpeed;
            velocity.x = Mathf.Clamp(velocity.x, -maxShift, maxShift);
            velocity.y = Mathf.Clamp(velocity.y, -maxShift, maxShift);
            velocity.z = Mathf.Clamp(velocity.z, -maxShift, maxShift);
            speedMultiplier = currentMainSpeed * Time.unscaledDeltaTime;
            speedMultiplier = Mathf.Clamp(speedMultiplier, -maxShift, maxShift);
        }
        else
        {
            // Without turbo the multiplier returns to 1 at 2 per second.
            totalRun = Mathf.MoveTowards(totalRun, 1, Time.unscaledDeltaTime * 2f);
            velocity *= mainSpeed * totalRun;
            speedMultiplier = mainSpeed * totalRun * Time.unscaledDeltaTime;
        }
        velocity *= Time.unscaledDeltaTime;

        var from = m_targetAnchor.position;
        // Movement is taken in the anchor's local frame, so forward follows the view, but its
        // vertical part is discarded to keep horizontal flight level.
        var to = from + m_targetAnchor.TransformDirection(velocity);
        to.y = from.y;
        var heightValue = m_inputData.heightUp - m_inputData.heightDown;
        accelerationLerp.y = Mathf.Lerp(accelerationLerp.y, heightValue, speedDamping * 2f * Time.unscaledDeltaTime);
        // With mainSpeed 100, multiplier 1 and 0.02 s frames, full height input moves 0.6 units
        // per frame.
        var heightDelta = accelerationLerp.y * speedMultiplier * 0.3f;
        // At or beyond the height limit, a step that would go further out is reversed before the
        // clamp, e.g. at y = 500 an upward step of 0.6 ends at 499.4.
        if (Mathf.Abs(to.y) >= MAX_CAMERA_HEIGHT && Mathf.Sign(heightDelta) == Mathf.Sign(to.y))
        {
            heightDelta = -heightDelta;
        }
        to.y += heightDelta;
        to.y = Mathf.Clamp(to.y, -MAX_CAMERA_HEIGHT, MAX_CAMERA_HEIGHT);
        var movementDelta = prevPosition + (to - from);
        if (m_trackingMode)
        {
            speedMultiplier = movementDelta.magnitude * 3f;
        }

        m_signs = signs;
        m_targetAnchor.position = to;
        m_totalRun = totalRun;
        m_speedMultiplier = speedMultiplier;
        m_accelerationLerp = accelerationLerp;
        SetFov();
    }

    private void CheckOnGround()
    {
        var position = m_targetAnchor.position;
        int length = Physics.RaycastNonAlloc(position, Vector3.down, m_hitInfo, CheckGroundDistance, m_groundLayers);
        if (length == 0)
        {
            length = Physics.RaycastNonAlloc(position + Vector3.up * CheckGroundDistance, Vector3.down, m_hitInfo, CheckGroundDistance, m_groundLayers);
            if (length > 0)
            {
                var hitInfo = m_hitInfo[0];
                for (int i = 1; i < length; ++i)
                {
                    if (m_hitInfo[i].point.y < hitInfo.point.y)
                    {
                        hitInfo = m_hitInfo[i];
                    }
                }
                m_targetAnchor.position = hitInfo.point + Vector3.up * m_checkColliderDistance;
            }
        }
    }

    private bool IsCollided(RaycastHit[] hitInfo, int length)
    {
        for (int i = 0; i < length; i++)
        {
            var info = hitInfo[i];
            if (info.transform != null && info.transform != m_targetAnchor.transform)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// FreeDroneCameraTargetAnchor passes the collision contact normal as the direction.
    /// </summary>
    public void ReverseMoving(Vector3 direction)
    {
        m_targetAnchor.position += direction * m_checkColliderDistance * 0.5f;
    }

    public void DisableTrackingModeByCollision()
    {
        // Does nothing outside tracking mode or after IgnoreCollision; the switch itself goes
        // through FreeDroneCamera.
        if (!m_trackingMode || m_ignoreCollisions) return;
        
        m_droneCamera.SwitchTrackingMode(false);
    }

    public void IgnoreCollision()
    {
        // One-way flag; this class never clears it.
        m_ignoreCollisions = true;
    }

    public void ResetRelative()
    {
        if (targetFollowing == null)
        {
            return;
        }
        Vector3 relativePos = targetAnchor.position - targetFollowing.position;
        transform.position = targetAnchor.position;
        targetAnchor.localPosition = relativePos;
    }

    public void SetPosition(Vector3 positionParam)
    {
        m_targetAnchor.position = positionParam;
    }

    public void LookAt(Vector3 lookAtPosition)
    {
        m_targetAnchor.LookAt(lookAtPosition, Vector3.up);

        // Pitch is stored negated because CameraRotation builds the target from -x. Syncing both
        // angles stops the next CameraRotation from easing back to the old view.
        m_rotationValues.x = -m_targetAnchor.rotation.eulerAngles.x;
        m_rotationValues.y = m_targetAnchor.rotation.eulerAngles.y;
    }

    private void CameraRotation()
    {
        // In autofocus the Cinemachine camera owns orientation. The anchor copies it, and the
        // stored angles are synced so manual control resumes from the same view.
        if (m_autofocusMode)
        {
            var targetRotation = m_freeCam.transform.rotation;
            m_targetAnchor.rotation = targetRotation;
            m_rotationValues.x = -targetRotation.eulerAngles.x;
            m_rotationValues.y = targetRotation.eulerAngles.y;
            return;
        }

        m_rotationValues.x += m_inputData.rotVertical * speedRotation;
        var prevYRot = m_rotationValues.y;
        m_rotationValues.y += m_inputData.rotHorizontal * speedRotation;
        // Pitch is clamped to straight up or down; yaw is only wrapped once it passes plus or
        // minus 360.
        m_rotationValues.x = Mathf.Clamp(m_rotationValues.x, -90, 90);
        if (m_rotationValues.y > 360)
        {
            m_rotationValues.y -= 360;
        }
        if (m_rotationValues.y < -360)
        {
            m_rotationValues.y += 360;
        }
        var currentEuleurAngleY = m_targetAnchor.eulerAngles.y; // get rotation before
        var prevRotDelta = Mathf.DeltaAngle(currentEuleurAngleY, prevYRot);
        var nextRotDelta = Mathf.DeltaAngle(currentEuleurAngleY, m_rotationValues.y);
        var signPrev = Mathf.Sign(prevRotDelta);
        var signNext = Mathf.Sign(nextRotDelta);
        // Catches a target yaw that has crossed to the other side of the current heading. For
        // example, current 0, previous target 170 and new target 190 give deltas of 170 and -170.
        // The target is then pinned 179 degrees to the previous side, so the Slerp keeps turning
        // the same way instead of swinging back through 0.
        if (signPrev != signNext && Mathf.Abs(prevRotDelta) > 30f) // protection for rotating in a wrong side
        {
             m_rotationValues.y = currentEuleurAngleY + signPrev * 179f;
        }
        var nextRotation = Quaternion.Euler(-m_rotationValues.x, m_rotationValues.y, 0f);
        // Each frame closes rotateForce times the frame time of the gap, 10% at the default 5 and
        // 0.02 s, and any roll is dropped.
        var targetAngle = Quaternion.Slerp(m_targetAnchor.rotation, nextRotation, Time.unscaledDeltaTime * rotateForce).eulerAngles;
        m_targetAnchor.eulerAngles = new Vector3(targetAngle.x, targetAngle.y, 0);
    }

    public void SwitchFollowing(bool autofocusParam) => m_autofocusMode = autofocusParam;
    public void SwitchTracking(bool trackingParam)
    {
        if (trackingParam)
        {
            // Records the start frame for the five-frame anchor placement in Update.
            m_currFrameCount = Time.frameCount;
        }
        m_trackingMode = trackingParam;
    }

    public void SetTargetFollowing(Transform targetParam) => targetFollowing = targetParam;

    public void SetFov(float fovParam)
    {
        m_freeCam.m_Lens.FieldOfView = fovParam;
        // Clearing the flag makes a chosen preset index apply once rather than every frame.
        m_inputData.fovChanged = false;
        onChangedFOV.SafeCall(fovParam);
    }

    public float GetFov() => m_freeCam.m_Lens.FieldOfView;

    private void SetFov()
    {
        if (m_inputData.fovChanged)
        {
            // Out-of-range indices clamp to the ends, e.g. 9 selects 100.
            var index = Mathf.Clamp(m_inputData.fovIndex, 0, FovValues.Length - 1);
            SetFov(FovValues[index]);
        }
        if (m_inputData.changerFov != 0)
        {
            // Scroll input changes the field of view continuously, at m_fovScrollingSpeed degrees
            // per second per unit of input.
            SetFov(GetFov() + m_inputData.changerFov * m_fovScrollingSpeed * Time.unscaledDeltaTime);
        }
    }
}
