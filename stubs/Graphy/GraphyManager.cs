// Stand-in for Graphy (Tayx.Graphy): the FPS counter overlay's manager. It is made on first use on a hidden
// DontDestroyOnLoad object, starts hidden (no prefab was placed in a scene), can be toggled, keeps its mode,
// and while active measures the frame rate from the unscaled frame time. Nothing is drawn.
using UnityEngine;

namespace Tayx.Graphy
{
    public class GraphyManager : MonoBehaviour
    {
        public enum Mode
        {
            FULL = 0,
            LIGHT = 1
        }

        const int k_averageSamples = 200;

        static GraphyManager s_instance;

        // the limit on the module presets the overlay may cycle through (kept; the stand-in has no presets)
        public static int maxPresetsLimit = int.MaxValue;

        readonly float[] m_samples = new float[k_averageSamples];
        int m_sampleCount;
        int m_nextSample;
        bool m_active;
        Mode m_graphyMode = Mode.FULL;

        public static GraphyManager Instance
        {
            get
            {
                if (!s_instance)
                {
                    var go = new GameObject("[Graphy]");
                    go.hideFlags = HideFlags.HideAndDontSave;
                    DontDestroyOnLoad(go);
                    s_instance = go.AddComponent<GraphyManager>();
                }
                return s_instance;
            }
        }

        public bool IsActive => m_active;

        public Mode GraphyMode
        {
            get => m_graphyMode;
            set => m_graphyMode = value;
        }

        public float CurrentFPS { get; private set; }
        public float AverageFPS { get; private set; }

        public void Enable()
        {
            if (m_active)
                return;
            m_active = true;
            m_sampleCount = 0;
            m_nextSample = 0;
            CurrentFPS = 0f;
            AverageFPS = 0f;
        }

        public void Disable()
        {
            m_active = false;
        }

        public void ToggleActive()
        {
            if (m_active)
                Disable();
            else
                Enable();
        }

        void Awake()
        {
            if (s_instance && s_instance != this)
            {
                Destroy(this);
                return;
            }
            s_instance = this;
        }

        void Update()
        {
            if (!m_active)
                return;
            float frameTime = Time.unscaledDeltaTime;
            if (frameTime <= 0f)
                return;
            CurrentFPS = 1f / frameTime;
            m_samples[m_nextSample] = frameTime;
            m_nextSample = (m_nextSample + 1) % k_averageSamples;
            if (m_sampleCount < k_averageSamples)
                m_sampleCount++;
            float total = 0f;
            for (int i = 0; i < m_sampleCount; i++)
                total += m_samples[i];
            AverageFPS = m_sampleCount / total;
        }
    }
}
