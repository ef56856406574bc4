/*
 * Holds the Kiss the Wall tuning values as a Unity asset, read-only to code. Trigger points use
 * the ray count, check angle, layer mask, distances and ignored materials. The entry checkers use
 * the minimum angle and speed. The achievement uses the impulse limit and the delay after an
 * award.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "KissTheWallCarConfig", menuName = "Other/KissTheWallCarConfig")]
public class KissTheWallCarConfig : ScriptableObject
{
    private const int DefaultStep = 20;
    private const float DefaultCheckAngle = 360f;

    [SerializeField] private int m_rayCount;
    [SerializeField] private float m_minDriftAngle;
    [SerializeField] private float m_minDriftSpeed;
    [SerializeField][Tooltip("Impulse in kNs (kilonewtons)")] private float m_maxImpactImpulse;
    [SerializeField] private LayerMask m_layerMask;
    [SerializeField] private float m_delayAfterAchieve;
    /// <summary>
    /// Time to hold wall contact; it is read only through the timeToAchieve property.
    /// </summary>
    [SerializeField] private float m_timeToAchieve;
    /// <summary>
    /// Rays are cast up to this length, and walls found within it are shown in the UI.
    /// </summary>
    [SerializeField] private float m_maxDistance;
    /// <summary>
    /// A wall counts for entry only within this distance.
    /// </summary>
    [SerializeField] private float m_detectDistance;
    /// <summary>
    /// Total fan angle in degrees spread across rayCount rays, starting from the car's rear
    /// direction.
    /// </summary>
    [SerializeField] private float m_checkAngle = 360;
    [SerializeField] private string[] m_ignoredMaterials;

    public LayerMask layerMask => m_layerMask;
    public float delayAfterAchieve => m_delayAfterAchieve;
    public float timeToAchieve => m_timeToAchieve;
    public float detectDistance => m_detectDistance;
    public float maxDistance => m_maxDistance;
    public float minDriftAngle => m_minDriftAngle;
    public float maxImpactImpulse => m_maxImpactImpulse;
    /// <summary>
    /// Squared so the collision check can compare it against a sqrMagnitude.
    /// </summary>
    public float maxImpactImpulseSqr => m_maxImpactImpulse * m_maxImpactImpulse;
    public float minDriftSpeed => m_minDriftSpeed;
    public float checkAngle => m_checkAngle;
    public int rayCount => m_rayCount;
    public string[] ignoredMaterials => m_ignoredMaterials;
}
