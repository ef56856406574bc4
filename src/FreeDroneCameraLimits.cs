/*
 * An asset singleton that holds a serialized table of tunable camera parameters, each with an
 * identifier, min, max, step and default. Lookup by identifier is a linear, case-sensitive scan
 * that returns the first matching entry.
 */
using UnityEngine;

public class FreeDroneCameraLimits : ScriptableSingleton<FreeDroneCameraLimits>
{
    [SerializeField]
    private DataParams[] m_limits = null;

    /// <summary>
    /// On a miss this returns a new entry built from the field initializers: null identifier, min
    /// 0, max 1, step 0.1, default 0.5. The result isn't added to the table.
    /// </summary>
    public DataParams GetDataParam(string identifier)
    {
        foreach (var limit in m_limits)
        {
            if (limit.identifier == identifier)
            {
                return limit;
            }
        }
        return new DataParams();
    }

    [System.Serializable]
    public class DataParams
    {
        [SerializeField]
        private string m_identifier = null;
        public string identifier { get { return m_identifier; } }
        [SerializeField]
        private float m_min = 0.0f;
        public float min { get { return m_min; } }
        [SerializeField]
        private float m_max = 1.0f;
        public float max { get { return m_max; } }
        [SerializeField]
        private float m_step = 0.1f;
        public float step { get { return m_step; } }
        [SerializeField]
        private float m_defaultValue = 0.5f;
        public float defaultValue { get { return m_defaultValue; } }
    }
}
