/*
 * Asset holding the settings for one flare: sprite, mesh and material, near and far size and
 * brightness, a distance, offsets, an angle, and flags for directional, anamorphic and x-axis
 * symmetry modes. It only stores values and exposes them through read-only properties. The mesh
 * and material overrides are what Flare uses to render.
 */
using UnityEngine;

public class SingleFlareData : FlareData
{
    [SerializeField]
    private bool  m_isHqFlare = false;
    [SerializeField]
    private float m_boundsSize = 3; 
    [SerializeField]
    private float m_zOffset = -0.1f; 
    [SerializeField]
    private float m_distance = 200; 
    [SerializeField]
    private float m_nearBrightness = 1;
    /// <summary>
    /// Unless set in the inspector, far brightness is 0, against a near brightness of 1.
    /// </summary>
    [SerializeField]
    private float m_farBrightness; 
    [SerializeField]
    private float m_nearSize = 0.1f; 
    /// <summary>
    /// Default sizes run from 0.1 near to 5 far, with a default distance of 200.
    /// </summary>
    [SerializeField]
    private float m_farSize = 5; 
    [SerializeField]
    private Vector2 m_offset = Vector2.zero; 
    [SerializeField]
    private Sprite m_sprite; 
    [SerializeField]
    private float m_angle = 0; 
    [SerializeField]
    private bool m_directional = false; 
    [SerializeField]
    private float m_directionalFadeOffset = 0; 
    [SerializeField]
    private bool  m_anamorphic = false; 
    [SerializeField]
    private bool  m_xAxisSymmetry = false; 
    [SerializeField]
    private Material m_material;
    [SerializeField]
    private Mesh m_mesh;

    public bool    isHqFlare => m_isHqFlare;
    public float   BoundsSize => m_boundsSize;
    public float   ZOffset => m_zOffset;
    public float   Distance => m_distance;
    public float   NearBrightness => m_nearBrightness;
    public float   FarBrightness => m_farBrightness;
    public Sprite  Sprite => m_sprite;
    public float   NearSize => m_nearSize;
    public float   FarSize => m_farSize;
    public Vector2 Offset => m_offset;
    public float   Angle => m_angle;
    public bool    Directional => m_directional;
    public float   DirectionalFadeOffset => m_directionalFadeOffset;
    public bool    Anamorphic => m_anamorphic;
    public bool    XAxisSymmetry => m_xAxisSymmetry;

    public override Material Material => m_material;
    public override Mesh Mesh => m_mesh;
}
