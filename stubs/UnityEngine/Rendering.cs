// Stand-in for the Unity engine (UnityEngine.Rendering, High Definition Render Pipeline): plain holders of settings; nothing is
// rendered, but a custom pass volume runs its passes once a frame for the main camera over the enabled lights (its visible lights).
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }

    public struct ScriptableRenderContext
    {
    }



    public class CommandBuffer
    {
        public string name { get; set; } = string.Empty;
    }

    public struct VisibleLight
    {
        public LightType lightType { get; set; }
        public Light light { get; set; }
        public Matrix4x4 localToWorldMatrix { get; set; }
    }

    public struct CullingResults
    {
        public NativeArray<VisibleLight> visibleLights { get; set; }
    }

    public class VolumeProfile : ScriptableObject
    {
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile sharedProfile;
        VolumeProfile m_profile;

        // as in Unity, reading profile gives the volume its own copy of the shared profile
        public VolumeProfile profile
        {
            get
            {
                if (m_profile == null && sharedProfile != null)
                    m_profile = Object.Instantiate(sharedProfile);
                return m_profile;
            }
            set => m_profile = value;
        }
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public class HDAdditionalLightData : MonoBehaviour
    {
        public float shadowFadeDistance = 10000f;
        [SerializeField] bool m_shadows = true;

        public bool shadowsEnabled => m_shadows;

        public void EnableShadows(bool enabled)
        {
            m_shadows = enabled;
        }

        // the serialized settings of this light go to the other
        public void CopyTo(HDAdditionalLightData data)
        {
            if (data == null)
                return;
            data.shadowFadeDistance = shadowFadeDistance;
            data.m_shadows = m_shadows;
        }
    }

    public enum FrameSettingsField
    {
        None = -1,
        Volumetrics = 28
    }

    public struct BitArray128
    {
        ulong m_data1;
        ulong m_data2;

        public bool this[uint index]
        {
            get => index < 64 ? (m_data1 & (1ul << (int)index)) != 0 : (m_data2 & (1ul << (int)(index - 64))) != 0;
            set
            {
                if (index < 64)
                    m_data1 = value ? m_data1 | (1ul << (int)index) : m_data1 & ~(1ul << (int)index);
                else
                    m_data2 = value ? m_data2 | (1ul << (int)(index - 64)) : m_data2 & ~(1ul << (int)(index - 64));
            }
        }
    }

    public struct FrameSettingsOverrideMask
    {
        public BitArray128 mask;
    }

    public struct FrameSettings
    {
        public BitArray128 bitDatas;

        public bool IsEnabled(FrameSettingsField field)
        {
            return field != FrameSettingsField.None && bitDatas[(uint)field];
        }

        public void SetEnabled(FrameSettingsField field, bool value)
        {
            if (field != FrameSettingsField.None)
                bitDatas[(uint)field] = value;
        }
    }

    public class HDAdditionalCameraData : MonoBehaviour
    {
        public enum AntialiasingMode
        {
            None,
            FastApproximateAntialiasing,
            TemporalAntialiasing,
            SubpixelMorphologicalAntiAliasing
        }

        public AntialiasingMode antialiasing;
        public bool customRenderingSettings;
        public FrameSettings renderingPathCustomFrameSettings;
        public FrameSettingsOverrideMask renderingPathCustomFrameSettingsOverrideMask;
    }

    public struct ProbeSettings
    {
        public enum Mode
        {
            Baked,
            Custom,
            Realtime
        }

        public enum RealtimeMode
        {
            EveryFrame,
            OnEnable,
            OnDemand
        }
    }

    public class HDProbe : MonoBehaviour
    {
        [SerializeField] ProbeSettings.Mode m_mode;
        [SerializeField] ProbeSettings.RealtimeMode m_realtimeMode = ProbeSettings.RealtimeMode.EveryFrame;
        [SerializeField] Texture m_bakedTexture;
        [SerializeField] Texture m_customTexture;
        [SerializeField] Texture m_realtimeTexture;

        public ProbeSettings.Mode mode { get => m_mode; set => m_mode = value; }
        public ProbeSettings.RealtimeMode realtimeMode { get => m_realtimeMode; set => m_realtimeMode = value; }

        // how many renders were asked for; nothing is rendered
        public int renderRequests { get; private set; }

        public void RequestRenderNextUpdate()
        {
            renderRequests++;
        }

        public Texture SetTexture(ProbeSettings.Mode targetMode, Texture texture)
        {
            switch (targetMode)
            {
                case ProbeSettings.Mode.Baked:
                    return m_bakedTexture = texture;
                case ProbeSettings.Mode.Custom:
                    return m_customTexture = texture;
                default:
                    return m_realtimeTexture = texture;
            }
        }

        public Texture GetTexture(ProbeSettings.Mode targetMode)
        {
            switch (targetMode)
            {
                case ProbeSettings.Mode.Baked:
                    return m_bakedTexture;
                case ProbeSettings.Mode.Custom:
                    return m_customTexture;
                default:
                    return m_realtimeTexture;
            }
        }
    }

    public struct ViewConstants
    {
        public Vector3 worldSpaceCameraPos;
    }

    public class HDCamera
    {
        public Camera camera { get; set; }
        public ViewConstants mainViewConstants;
    }

    public struct CustomPassContext
    {
        public ScriptableRenderContext renderContext;
        public CommandBuffer cmd;
        public HDCamera hdCamera;
        public CullingResults cullingResults;
    }

    [Serializable]
    public abstract class CustomPass
    {
        public enum TargetBuffer
        {
            Camera,
            Custom,
            None
        }

        public string name = "Custom Pass";
        public bool enabled = true;
        public TargetBuffer targetColorBuffer;
        public TargetBuffer targetDepthBuffer;

        protected virtual void Setup(ScriptableRenderContext renderContext, CommandBuffer cmd)
        {
        }

        protected abstract void Execute(CustomPassContext ctx);

        protected virtual void Cleanup()
        {
        }

        bool m_isSetup;

        // what the pipeline does with a pass of a volume: sets it up once, then executes it each frame
        internal void Run(CustomPassContext ctx)
        {
            if (!enabled)
                return;
            if (!m_isSetup)
            {
                m_isSetup = true;
                Setup(ctx.renderContext, ctx.cmd);
            }
            Execute(ctx);
        }

        internal void Release()
        {
            if (m_isSetup)
            {
                m_isSetup = false;
                Cleanup();
            }
        }
    }

    public class CustomPassVolume : MonoBehaviour
    {
        public List<CustomPass> customPasses = new List<CustomPass>();

        // the frame's render of the main camera: its position, and the enabled lights as the visible ones
        void LateUpdate()
        {
            Camera camera = Camera.main;
            if (camera == null)
                return;
            var lights = new List<VisibleLight>();
            foreach (Light light in Object.FindObjectsOfType<Light>())
            {
                if (light.isActiveAndEnabled)
                    lights.Add(new VisibleLight { lightType = light.type, light = light, localToWorldMatrix = light.transform.localToWorldMatrix });
            }
            var ctx = new CustomPassContext
            {
                cmd = new CommandBuffer(),
                hdCamera = new HDCamera { camera = camera, mainViewConstants = new ViewConstants { worldSpaceCameraPos = camera.transform.position } },
                cullingResults = new CullingResults { visibleLights = new NativeArray<VisibleLight>(lights.ToArray(), Allocator.Temp) }
            };
            foreach (CustomPass pass in customPasses)
                pass?.Run(ctx);
        }

        void OnDestroy()
        {
            foreach (CustomPass pass in customPasses)
                pass?.Release();
        }
    }
}
