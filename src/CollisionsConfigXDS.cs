/*
 * Holds collision impact limits as a Unity asset created from the Other menu, with each serialized
 * field exposed through a read-only property. Callers get the asset through Load, which passes the
 * resource path to ResourcesWrapper.Load. The values are only read here, so tuning them means
 * editing the asset.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CollisionsConfigXDS", menuName = "Other/CollisionsConfigXDS")]
public class CollisionsConfigXDS : ScriptableObject
{
    /// <summary>
    /// How the cars' mass ratio enters impact calculation. ClampLowest applies only when the player
    /// car is heavier, per the field's tooltip.
    /// </summary>
    public enum MassRatioMode
    {
        Off,
        On,
        ClampLowest
    }

    [SerializeField, Tooltip("Use old impact calculations")] private bool m_useOld;
    
    [SerializeField, Tooltip("Max allowed collision impact for two car colliding. (Default = 4)")]
    private float m_maxCarCollisionImpact = 4;
    [SerializeField, Tooltip("Default max collision impact when colliding with track object. (Default = 7)")]
    private float m_maxWallCollisionImpact = 7;
    /// <summary>
    /// Replaces maxWallCollisionImpact only inside the blameTimeAfterContact window that follows
    /// contact with a chaser.
    /// </summary>
    [SerializeField, Tooltip("Max collision impact when colliding with track object after colliding with chaser within 'Blame Time After Contact' (Default = 7)")]
    private float m_blameMaxWallCollisionImpact = 7;
    [SerializeField, Tooltip("Max time (sec) to blame chaser for leader's DQ after cars' contact (Default = 3)")]
    private float m_blameTimeAfterContact = 3;
    [Space]
    [SerializeField, Tooltip("Use cars' mass ratio when calculating impact\n-Off\n-On\n-Clamp Lowest - applies only if player car is havier\n(Default = off)")]
    private MassRatioMode m_massRatioMode;
    
    public bool useOld => m_useOld;
    public float maxCarCollisionImpact => m_maxCarCollisionImpact;
    public float maxWallCollisionImpact => m_maxWallCollisionImpact;
    public float blameMaxWallCollisionImpact => m_blameMaxWallCollisionImpact;
    public float blameTimeAfterContact => m_blameTimeAfterContact;
    public MassRatioMode massRatioMode => m_massRatioMode;

    /// <summary>
    /// Returns whatever ResourcesWrapper.Load gives for the path.
    /// </summary>
    public static CollisionsConfigXDS Load(string resourcePath)
    {
        return ResourcesWrapper.Load<CollisionsConfigXDS>(resourcePath);
    }
}
