/*
 * Holds serialized camera limit sets and looks them up by exact identifier. A cockpit lookup that
 * finds nothing returns a new LimitsCamera with its default ranges. A dynamic cockpit lookup that
 * finds nothing returns null, so its callers must check for null.
 */
using System;
using UnityEngine;

public class CameraCustomizerLimits : ScriptableSingleton<CameraCustomizerLimits>
{
    [SerializeField] 
    private LimitsCamera[] m_cockpitsCamera;
    [SerializeField] 
    private LimitsDynamicCam[] m_dynamicCockpitCamera;

    public LimitsCamera GetCockpitLimits(string identifier)
    {
        foreach (var officialInfo in m_cockpitsCamera)
        {
            if (officialInfo.identifier == identifier)
                return officialInfo;
        }

        // The fallback has a null identifier and the LimitsCamera field defaults, such as pitch
        // (-20, 20) and fov (20, 120).
        return new LimitsCamera();
    }

    public LimitsDynamicCam GetDynamicCockpitLimits(string identifier)
    {
        foreach (var officialInfo in m_dynamicCockpitCamera)
            if (officialInfo.identifier == identifier)
                return officialInfo;

        return null;
    }

    /// <summary>
    /// Per-identifier slider settings; the defaults span 0 to 1 in steps of 0.1, starting at 0.5.
    /// </summary>
    [Serializable]
    public class LimitsDynamicCam
    {
        [SerializeField] 
        private string m_identifier;
        [SerializeField]
        private float m_min = 0f;
        [SerializeField]
        private float m_max = 1f;
        [SerializeField]
        private float m_step = 0.1f;
        [SerializeField]
        private float m_defaultValue = 0.5f;       
        
        public string identifier => m_identifier;
        public float min => m_min;
        public float max => m_max;
        public float step => m_step;
        public float defaultValue => m_defaultValue;
    }
}
