// Stand-in for the Unity engine (UnityEngine): ParticleSystem keeps its module settings and counts the particles emitted; nothing is simulated.
using System;

namespace UnityEngine
{
    public enum ParticleSystemCollisionMode
    {
        Collision3D,
        Collision2D
    }

    public enum ParticleSystemCollisionQuality
    {
        High,
        Medium,
        Low
    }

    public enum ParticleSystemCollisionType
    {
        Planes,
        World
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public float constant { get; set; }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public Color color { get; set; }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        // the values behind the modules; a module is a view on them, as in Unity
        [Serializable]
        internal sealed class Settings
        {
            public float duration = 5f;
            public bool loop = true;
            public bool playOnAwake = true;
            public int maxParticles = 1000;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxGradient startColor = Color.white;
            public bool emissionEnabled = true;
            public MinMaxCurve rateOverTime = 10f;
            public bool collisionEnabled;
            public bool enableDynamicColliders = true;
            public int maxCollisionShapes = 256;
            public ParticleSystemCollisionMode collisionMode;
            public ParticleSystemCollisionQuality collisionQuality;
            public ParticleSystemCollisionType collisionType;
            public LayerMask collidesWith = -1;
        }

        public struct MainModule
        {
            readonly Settings m_settings;

            internal MainModule(Settings settings)
            {
                m_settings = settings;
            }

            public float duration { get => m_settings.duration; set => m_settings.duration = value; }
            public bool loop { get => m_settings.loop; set => m_settings.loop = value; }
            public bool playOnAwake { get => m_settings.playOnAwake; set => m_settings.playOnAwake = value; }
            public int maxParticles { get => m_settings.maxParticles; set => m_settings.maxParticles = value; }
            public MinMaxCurve startSpeed { get => m_settings.startSpeed; set => m_settings.startSpeed = value; }
            public MinMaxCurve startSize { get => m_settings.startSize; set => m_settings.startSize = value; }
            public MinMaxCurve startLifetime { get => m_settings.startLifetime; set => m_settings.startLifetime = value; }
            public MinMaxGradient startColor { get => m_settings.startColor; set => m_settings.startColor = value; }
        }

        public struct EmissionModule
        {
            readonly Settings m_settings;

            internal EmissionModule(Settings settings)
            {
                m_settings = settings;
            }

            public bool enabled { get => m_settings.emissionEnabled; set => m_settings.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => m_settings.rateOverTime; set => m_settings.rateOverTime = value; }
        }

        public struct CollisionModule
        {
            readonly Settings m_settings;

            internal CollisionModule(Settings settings)
            {
                m_settings = settings;
            }

            public bool enabled { get => m_settings.collisionEnabled; set => m_settings.collisionEnabled = value; }
            public bool enableDynamicColliders { get => m_settings.enableDynamicColliders; set => m_settings.enableDynamicColliders = value; }
            public int maxCollisionShapes { get => m_settings.maxCollisionShapes; set => m_settings.maxCollisionShapes = value; }
            public ParticleSystemCollisionMode mode { get => m_settings.collisionMode; set => m_settings.collisionMode = value; }
            public ParticleSystemCollisionQuality quality { get => m_settings.collisionQuality; set => m_settings.collisionQuality = value; }
            public ParticleSystemCollisionType type { get => m_settings.collisionType; set => m_settings.collisionType = value; }
            public LayerMask collidesWith { get => m_settings.collidesWith; set => m_settings.collidesWith = value; }
        }

        [SerializeField] Settings m_settings = new Settings();
        bool m_playing;
        bool m_emitting;
        bool m_paused;
        int m_particleCount;

        public MainModule main => new MainModule(m_settings);
        public EmissionModule emission => new EmissionModule(m_settings);
        public CollisionModule collision => new CollisionModule(m_settings);

        public bool isPlaying => m_playing && !m_paused;
        public int particleCount => m_particleCount;

        // the old shortcuts to the modules
        [Obsolete("startColor property is deprecated. Use main.startColor instead.")]
        public Color startColor
        {
            get => m_settings.startColor.color;
            set => m_settings.startColor = value;
        }

        [Obsolete("startSpeed property is deprecated. Use main.startSpeed instead.")]
        public float startSpeed
        {
            get => m_settings.startSpeed.constant;
            set => m_settings.startSpeed = value;
        }

        [Obsolete("emissionRate property is deprecated. Use emission.rateOverTime instead.")]
        public float emissionRate
        {
            get => m_settings.rateOverTime.constant;
            set => m_settings.rateOverTime = value;
        }

        // the systems of this object and, when asked, of its children
        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_playing = true;
                ps.m_emitting = true;
                ps.m_paused = false;
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                ps.m_paused = true;
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_emitting = false;
                ps.m_paused = false;
                ps.m_playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                    ps.m_particleCount = 0;
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                ps.m_particleCount = 0;
        }
    }
}
