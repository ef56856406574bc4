/*
 * Holds drone camera tuning values as plain floats behind get/set properties, with no validation;
 * nothing here applies them to a camera.
 */
using UnityEngine;

public class FreeDroneCameraSettings
{
    /// <summary>
    /// Every field is 0 until it is set.
    /// </summary>
    private float m_speedMovement;
    private float m_speedMultiplier;
    private float m_movementDamping;
    private float m_dampingSpeed;
    private float m_speedRotation;      
    private float m_dampRotation;
    private float m_fov;
    private float m_amplitudeGain;      // Noise Settings
    private float m_frequencyGain;      // Noise Settings
    private float m_targetDamping; 
    private float m_lockHeadTime;


    public float speedMovement      { get => m_speedMovement;      set => m_speedMovement = value; }
    public float speedMultiplier    { get => m_speedMultiplier;    set => m_speedMultiplier = value; }
    public float movementDamping    { get => m_movementDamping;    set => m_movementDamping = value; }
    public float dampingSpeed       { get => m_dampingSpeed;       set => m_dampingSpeed = value; }
    public float speedRotation      { get => m_speedRotation;      set => m_speedRotation = value; }
    public float dampRotation       { get => m_dampRotation;       set => m_dampRotation = value; }
    public float fov                { get => m_fov;                set => m_fov = value; }
    public float amplitudeGain      { get => m_amplitudeGain;      set => m_amplitudeGain = value; }
    public float frequencyGain      { get => m_frequencyGain;      set => m_frequencyGain = value; }
    public float targetDamping      { get => m_targetDamping;      set => m_targetDamping = value; }
    public float lockHeadTime       { get => m_lockHeadTime;       set => m_lockHeadTime = value; }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, and because every field is a float the copy is fully
    /// independent, so callers can change it without affecting the original.
    /// </summary>
    public FreeDroneCameraSettings Copy()
    {
        return MemberwiseClone() as FreeDroneCameraSettings;
    }
}
