// Stand-in for the Unity engine (UnityEngine): renderers, mesh filters and lights; they keep what is set on them and draw nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_enabled = true;
        [SerializeField] Material[] m_materials = new Material[0];
        [SerializeField] ShadowCastingMode m_shadowCastingMode = ShadowCastingMode.On;
        [SerializeField] bool m_receiveShadows = true;
        // which entries of m_materials are this renderer's own copies (made by material/materials)
        bool[] m_instanced = new bool[0];

        public bool enabled
        {
            get => m_enabled;
            set => m_enabled = value;
        }

        public bool isVisible => m_enabled && gameObject.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get => m_shadowCastingMode; set => m_shadowCastingMode = value; }

        public Material sharedMaterial
        {
            get => m_materials.Length > 0 ? m_materials[0] : null;
            set
            {
                if (m_materials.Length == 0)
                    SetShared(new Material[1]);
                m_materials[0] = value;
                m_instanced[0] = false;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_materials.Clone();
            set => SetShared(value == null ? new Material[0] : (Material[])value.Clone());
        }

        // as in Unity, reading material gives this renderer its own copy of the shared material
        public Material material
        {
            get => Instance(0);
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_materials.Length; i++)
                    Instance(i);
                return (Material[])m_materials.Clone();
            }
            set => sharedMaterials = value;
        }

        void SetShared(Material[] materials)
        {
            m_materials = materials;
            m_instanced = new bool[materials.Length];
        }

        Material Instance(int index)
        {
            if (index >= m_materials.Length)
                return null;
            if (m_instanced.Length != m_materials.Length)
                m_instanced = new bool[m_materials.Length];
            Material shared = m_materials[index];
            if (shared != null && !m_instanced[index])
            {
                m_materials[index] = new Material(shared) { name = shared.name + " (Instance)" };
                m_instanced[index] = true;
            }
            return m_materials[index];
        }

        // the world box of the mesh, or a point at the transform's position
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter != null && filter.sharedMesh != null)
                    return Geometry.TransformBounds(filter.sharedMesh.bounds, transform.localToWorldMatrix);
                return new Bounds(transform.position, Vector3.zero);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_positions = new Vector3[2];
        [SerializeField] float m_startWidth = 1f;
        [SerializeField] float m_endWidth = 1f;
        [SerializeField] bool m_useWorldSpace = true;

        public float startWidth { get => m_startWidth; set => m_startWidth = value; }
        public float endWidth { get => m_endWidth; set => m_endWidth = value; }
        public bool useWorldSpace { get => m_useWorldSpace; set => m_useWorldSpace = value; }

        public int positionCount
        {
            get => m_positions.Length;
            set => System.Array.Resize(ref m_positions, Mathf.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_positions.Length)
            {
                Debug.LogError($"LineRenderer.SetPosition index {index} out of bounds!");
                return;
            }
            m_positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return index >= 0 && index < m_positions.Length ? m_positions[index] : Vector3.zero;
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_mesh;
        bool m_instanced;

        public Mesh sharedMesh
        {
            get => m_mesh;
            set
            {
                m_mesh = value;
                m_instanced = false;
            }
        }

        // as in Unity, reading mesh gives this filter its own copy of the shared mesh
        public Mesh mesh
        {
            get
            {
                if (m_mesh != null && !m_instanced)
                {
                    m_mesh = (Mesh)Object.Instantiate(m_mesh);
                    m_instanced = true;
                }
                return m_mesh;
            }
            set => sharedMesh = value;
        }
    }

    public enum LightType
    {
        Spot,
        Directional,
        Point,
        Rectangle,
        Disc
    }

    public enum LightShadows
    {
        None,
        Hard,
        Soft
    }

    public sealed class Light : Behaviour
    {
        [SerializeField] LightType m_type = LightType.Point;
        [SerializeField] Color m_color = Color.white;
        [SerializeField] float m_colorTemperature = 6570f;
        [SerializeField] float m_intensity = 1f;
        [SerializeField] float m_range = 10f;
        [SerializeField] float m_spotAngle = 30f;
        [SerializeField] LightShadows m_shadows = LightShadows.None;

        public LightType type { get => m_type; set => m_type = value; }
        public Color color { get => m_color; set => m_color = value; }
        public float colorTemperature { get => m_colorTemperature; set => m_colorTemperature = value; }
        public float intensity { get => m_intensity; set => m_intensity = value; }
        public float range { get => m_range; set => m_range = value; }
        public LightShadows shadows { get => m_shadows; set => m_shadows = value; }
    }
}
