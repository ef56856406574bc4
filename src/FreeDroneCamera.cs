/*
 * Sets up a Cinemachine virtual camera in the children and forwards tuning values to
 * FreeDroneCameraMovement on the same object. Awake makes sure the aim stage is SameAsFollowTarget
 * and that a Perlin noise stage exists, resolves the target transform, passes the shared inputData
 * to the movement component, and then applies defaults from FreeDroneCameraLimits. Each property
 * setter caches its value and pushes it to the movement component or to a Cinemachine stage.
 * Autofocus swaps the aim stage to a Composer that looks at the target, and while autofocus or
 * tracking is on, SetPosition and LookAt are ignored.
 */
using UnityEngine;
using Cinemachine;
using System;

[RequireComponent(typeof(FreeDroneCameraMovement))]
public class FreeDroneCamera : MonoBehaviour
{
    public FreeDroneCameraMovement droneCameraMovement { get; private set; } = null;
    public CinemachineVirtualCamera virtualCamera { get; private set; } = null;
    /// <summary>
    /// This one instance goes to droneCameraMovement.Initialize in Awake, and BlockUserControl
    /// writes to it, so the movement component sees the blocked state through it.
    /// </summary>
    public readonly FreeDroneCameraInputData inputData = new FreeDroneCameraInputData();

    /// <summary>
    /// Stays null if the body stage isn't a transposer, and then movementDamping only caches its
    /// value.
    /// </summary>
    private CinemachineTransposer m_bodyTransposer;

    /// <summary>
    /// Only one of these two aim references is non-null after a mode switch, because both
    /// components live in the same aim stage.
    /// </summary>
    private CinemachineSameAsFollowTarget m_sameAsFollowTargetAim;
    private CinemachineComposer m_composerAim;
    private CinemachineBasicMultiChannelPerlin m_perlin;
    private Transform m_ghostTransform;

    private bool m_autofocusMode = false;
    private bool m_trackingMode = false;
    /// <summary>
    /// Assigning this property only stores the flag. Swapping aim stages and raising
    /// onChangedAutofocusMode happen only in SwitchAutofocusMode.
    /// </summary>
    public bool autofocusMode
    {
        get { return m_autofocusMode; }
        set { m_autofocusMode = value; }
    }

    public bool trackingMode
    {
        get { return m_trackingMode; }
        set { m_trackingMode = value; }
    }

    public Action onChangedAutofocusMode;
    public Action onChangedTrackingMode;

    /// <summary>
    /// Resolved through GetNeededTransform whenever a Switch method or SetTarget finds it null, and
    /// replaced by SetTarget when a non-null target is given.
    /// </summary>
    public Transform targetTransform
    {
        get;
        private set;
    }

    private float m_speedMovement;

    private float m_speedMultiplier;

    private float m_maxSpeed;

    private float m_movementDamping;

    private float m_dampingSpeed;

    private float m_speedRotation;

    private float m_dampRotation;

    private float m_fov;

    /// <summary>
    /// Only cached; the setter passes nothing on to the movement component.
    /// </summary>
    private bool m_collisionCamera = true;

    private float m_amplitudeGain;

    private float m_frequencyGain;

    private float m_targetDamping;

    private float m_lockHeadTime;

    #region Properties

    /// <summary>
    /// These setters dereference droneCameraMovement, which is assigned in Awake, so they can't run
    /// before Awake.
    /// </summary>
    public float speedMovement
    {
        get { return m_speedMovement; }
        set
        {
            m_speedMovement = value;
            droneCameraMovement.mainSpeed = m_speedMovement;
        }
    }

    public float speedMultiplier
    {
        get { return m_speedMultiplier; }
        set
        {
            m_speedMultiplier = value;
            droneCameraMovement.shiftAdd = m_speedMultiplier;
        }
    }

    public float maxSpeed
    {
        get { return m_maxSpeed; }
        set
        {
            m_maxSpeed = value;
            droneCameraMovement.maxShift = m_maxSpeed;
        }
    }

    /// <summary>
    /// One value drives X, Y and Z damping alike.
    /// </summary>
    public float movementDamping
    {
        get { return m_movementDamping; }
        set
        {
            m_movementDamping = value;
            if (m_bodyTransposer != null)
            {
                m_bodyTransposer.m_XDamping = m_movementDamping;
                m_bodyTransposer.m_YDamping = m_movementDamping;
                m_bodyTransposer.m_ZDamping = m_movementDamping;
            }
        }
    }

    public float dampingSpeed
    {
        get { return m_dampingSpeed; }
        set
        {
            m_dampingSpeed = value;
            droneCameraMovement.speedDamping = m_dampingSpeed;
        }
    }

    public float speedRotation
    {
        get { return m_speedRotation; }
        set
        {
            m_speedRotation = value;
            droneCameraMovement.speedRotation = m_speedRotation;
        }
    }

    public float dampRotation
    {
        get { return m_dampRotation; }
        set
        {
            m_dampRotation = value;
            droneCameraMovement.rotateForce = m_dampRotation;
        }
    }

    /// <summary>
    /// Goes through SetFov, not a field write, so the movement component decides how the value is
    /// applied.
    /// </summary>
    public float fov
    {
        get { return m_fov; }
        set
        {
            m_fov = value;
            droneCameraMovement.SetFov(m_fov);
        }
    }

    public bool collisionCamera
    {
        get { return m_collisionCamera; }
        set
        {
            m_collisionCamera = value;
        }
    }

    public float amplitudeGain
    {
        get { return m_amplitudeGain; }
        set
        {
            m_amplitudeGain = value;
            if (m_perlin != null)
            {
                m_perlin.m_AmplitudeGain = m_amplitudeGain;
            }
        }
    }

    public float frequencyGain
    {
        get { return m_frequencyGain; }
        set
        {
            m_frequencyGain = value;
            if (m_perlin != null)
            {
                m_perlin.m_FrequencyGain = m_frequencyGain;
            }
        }
    }

    /// <summary>
    /// The composer exists only while autofocus is on, so outside that mode this setter and
    /// lockHeadTime change only the cached value.
    /// </summary>
    public float targetDamping
    {
        get { return m_targetDamping; }
        set
        {
            m_targetDamping = value;
            if (m_composerAim != null)
            {
                m_composerAim.m_VerticalDamping = m_targetDamping;
                m_composerAim.m_HorizontalDamping = m_targetDamping;
            }
        }
    }

    public float lockHeadTime
    {
        get { return m_lockHeadTime; }
        set
        {
            m_lockHeadTime = value;
            if (m_composerAim != null)
            {
                m_composerAim.m_LookaheadTime = m_lockHeadTime;
            }
        }
    }

    #endregion

    void Awake()
    {
        droneCameraMovement = GetComponent<FreeDroneCameraMovement>();
        virtualCamera = GetComponentInChildren<CinemachineVirtualCamera>();
        m_bodyTransposer = virtualCamera.GetCinemachineComponent<CinemachineTransposer>();

        //Разделяем логику камер преследования/движения. По умолчанию имеем камеру смотрящую вперед (Движения)
        m_sameAsFollowTargetAim = virtualCamera.GetCinemachineComponent<CinemachineSameAsFollowTarget>();
        // When the aim stage isn't SameAsFollowTarget, any Composer is removed and replaced, so
        // the camera starts out looking along the follow target's rotation instead of at a point.
        if (m_sameAsFollowTargetAim == null)
        {
            virtualCamera.DestroyCinemachineComponent<CinemachineComposer>();
            m_composerAim = null;
            m_sameAsFollowTargetAim = virtualCamera.AddCinemachineComponent<CinemachineSameAsFollowTarget>();
        }

        //То же касается и добавления тряски камеры
        m_perlin = virtualCamera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        if (m_perlin == null)
        {
            m_perlin = virtualCamera.AddCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        }

        // At this point both gains still hold their field defaults of zero. SetDefaultParameters
        // then sets the real values through the setters.
        if (m_perlin != null)
        {
            m_perlin.m_AmplitudeGain = m_amplitudeGain;
            m_perlin.m_FrequencyGain = m_frequencyGain;
        }

        // Outside FreeDroneState, or when there is no car, this falls back to m_ghostTransform,
        // which is null until SetGhostTransform runs, so later callers re-resolve whenever
        // targetTransform is null.
        targetTransform = GetNeededTransform();

        droneCameraMovement.Initialize(inputData);

        SetDefaultParameters();

        // Runs after the defaults are set so each cached value goes through its setter again once
        // movement, transposer and perlin are all in place.
        ReinitializeValues();
    }

    public void SetGhostTransform(Transform transform)
    {
        m_ghostTransform = transform;
        droneCameraMovement.SetGhostTransform(m_ghostTransform);
    }

    /// <summary>
    /// In FreeDroneState the player car's transform is used when a car exists; otherwise the ghost
    /// transform is used.
    /// </summary>
    Transform GetNeededTransform()
    {
        if (States.current is FreeDroneState)
        {
            var noControlCar = PlayerCarControl.instance.car;
            if (noControlCar)
            {
                return noControlCar.getTransform;
            }
        }

        return m_ghostTransform;
    }

    /// <summary>
    /// An identifier missing from the limits table yields a fresh DataParams whose defaultValue is
    /// 0.5, so for example a missing "fov" entry sets fov to 0.5.
    /// </summary>
    private void SetDefaultParameters()
    {
        speedMovement = FreeDroneCameraLimits.instance.GetDataParam("speedMovement").defaultValue;
        speedMultiplier = FreeDroneCameraLimits.instance.GetDataParam("speedMultiplier").defaultValue;
        maxSpeed = FreeDroneCameraLimits.instance.GetDataParam("maxSpeed").defaultValue;
        movementDamping = FreeDroneCameraLimits.instance.GetDataParam("movementDamping").defaultValue;
        dampingSpeed = FreeDroneCameraLimits.instance.GetDataParam("dampingSpeed").defaultValue;
        speedRotation = FreeDroneCameraLimits.instance.GetDataParam("speedRotation").defaultValue;
        dampRotation = FreeDroneCameraLimits.instance.GetDataParam("dampRotation").defaultValue;
        fov = FreeDroneCameraLimits.instance.GetDataParam("fov").defaultValue;
        amplitudeGain = FreeDroneCameraLimits.instance.GetDataParam("amplitudeGain").defaultValue;
        frequencyGain = FreeDroneCameraLimits.instance.GetDataParam("frequencyGain").defaultValue;
        targetDamping = FreeDroneCameraLimits.instance.GetDataParam("targetDamping").defaultValue;
        lockHeadTime = FreeDroneCameraLimits.instance.GetDataParam("lockHeadTime").defaultValue;
    }

    private void ReinitializeValues()
    {
        //Нужно для вызова set необходимых полей
        speedMovement = m_speedMovement;
        speedMultiplier = m_speedMultiplier;
        maxSpeed = m_maxSpeed;
        movementDamping = m_movementDamping;
        dampingSpeed = m_dampingSpeed;
        speedRotation = m_speedRotation;
        dampRotation = m_dampRotation;
        fov = m_fov;
        amplitudeGain = m_amplitudeGain;
        frequencyGain = m_frequencyGain;
        targetDamping = m_targetDamping;
        lockHeadTime = m_lockHeadTime;
    }

    public void ResetRelative()
    {
        droneCameraMovement.ResetRelative();
    }

    /// <summary>
    /// While autofocus or tracking owns the camera, outside position requests are dropped.
    /// </summary>
    public void SetPosition(Vector3 positionParam)
    {
        if (!m_autofocusMode && !m_trackingMode)
        {
            droneCameraMovement.SetPosition(positionParam);
        }
    }

    public void LookAt(Vector3 lookAtPosition)
    {
        if (!m_autofocusMode && !m_trackingMode)
        {
            droneCameraMovement.LookAt(lookAtPosition);
        }
    }

    public void IgnoreCollision()
    {
        droneCameraMovement.IgnoreCollision();
    }

    /// <summary>
    /// When enabling, the movement component is first turned toward the target and then switched to
    /// following, so following starts already facing the target.
    /// </summary>
    public void SwitchAutofocusMode(bool autofocusParam)
    {
        if (targetTransform == null)
        {
            targetTransform = GetNeededTransform();
        }

        autofocusMode = autofocusParam;

        if (autofocusParam)
        {
            droneCameraMovement.LookAt(targetTransform.position);
        }

        droneCameraMovement.SwitchFollowing(autofocusParam);

        // AddCinemachineComponent replaces whatever component occupies the same pipeline stage, so
        // adding Composer removes SameAsFollowTarget and the reverse. This is why the other
        // reference is set to null on each branch.
        if (autofocusParam)
        {
            if (m_composerAim == null)
            {
                m_composerAim = virtualCamera.AddCinemachineComponent<CinemachineComposer>();
                // Aims half a unit above the target's pivot.
                m_composerAim.m_TrackedObjectOffset = Vector3.up * 0.5f;
            }

            virtualCamera.m_LookAt = targetTransform;
            m_sameAsFollowTargetAim = null;
        }
        else
        {
            if (m_sameAsFollowTargetAim == null)
            {
                m_sameAsFollowTargetAim = virtualCamera.AddCinemachineComponent<CinemachineSameAsFollowTarget>();
            }

            virtualCamera.m_LookAt = null;
            m_composerAim = null;
        }

        onChangedAutofocusMode.SafeCall();
    }

    /// <summary>
    /// Tracking only stores the flag and tells the movement component; it leaves the aim stage as
    /// it is.
    /// </summary>
    public void SwitchTrackingMode(bool trackingParam)
    {
        if (targetTransform == null)
        {
            targetTransform = GetNeededTransform();
        }

        trackingMode = trackingParam;

        droneCameraMovement.SwitchTracking(trackingParam);

        onChangedTrackingMode.SafeCall();
    }

    public void SetTarget(Transform newTarget = null)
    {
        if (targetTransform == null)
        {
            targetTransform = GetNeededTransform();
        }

        if (newTarget != null)
        {
            targetTransform = newTarget;
        }


        // The movement component gets the argument itself, so a call with no argument passes null
        // even though targetTransform keeps its resolved value.
        droneCameraMovement.SetTargetFollowing(newTarget);
    }

    /// <summary>
    /// Setting the block to true also zeroes the movement and height axes through the inputData
    /// setter.
    /// </summary>
    public void BlockUserControl(bool enableBlock)
    {
        inputData.blockedInput = enableBlock;
    }
}
