// Stand-in for the Unity engine (UnityEngine): the asset types; an asset keeps the values set on it, and missing art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20,
        R8 = 63
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror,
        MirrorOnce
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Shadowmap = 3,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7,
        ARGB2101010 = 8,
        DefaultHDR = 9,
        ARGBFloat = 11,
        RGFloat = 12,
        RGHalf = 13,
        RFloat = 14,
        RHalf = 15,
        R8 = 16
    }

    public enum RenderTextureReadWrite
    {
        Default,
        Linear,
        sRGB
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    // pixels are kept as colours; Apply is a no-op because nothing is uploaded anywhere
    public class Texture2D : Texture
    {
        Color[] m_pixelStore;
        Texture2D m_pixelOwner;

        // Instantiate copies an asset field by field: a copy takes its own pixels on first use
        Color[] m_pixels
        {
            get
            {
                if (!ReferenceEquals(m_pixelOwner, this))
                {
                    m_pixelStore = m_pixelStore == null ? new Color[0] : (Color[])m_pixelStore.Clone();
                    m_pixelOwner = this;
                }
                return m_pixelStore;
            }
            set
            {
                m_pixelStore = value;
                m_pixelOwner = this;
            }
        }

        // for Resources/Addressables placeholders
        internal Texture2D() : this(4, 4)
        {
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            m_pixels = new Color[Math.Max(0, width) * Math.Max(0, height)];
        }

        public TextureFormat format { get; private set; }

        int Index(int x, int y)
        {
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return y * width + x;
        }

        public Color GetPixel(int x, int y)
        {
            return m_pixels.Length == 0 ? Color.clear : m_pixels[Index(x, y)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height)
                return;
            m_pixels[y * width + x] = color;
        }

        public Color[] GetPixels()
        {
            return (Color[])m_pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != m_pixels.Length)
                throw new ArgumentException("Texture2D.SetPixels: the array must hold width * height colours");
            Array.Copy(colors, m_pixels, colors.Length);
        }

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
        }

        // raw data in the layout of the texture's format; 8-bit RGBA/ARGB/RGB/BGRA/Alpha8/R8 are understood
        public void LoadRawTextureData(byte[] data)
        {
            int stride = BytesPerPixel(format);
            if (data == null || data.Length < m_pixels.Length * stride)
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < m_pixels.Length; i++)
            {
                int o = i * stride;
                switch (format)
                {
                    case TextureFormat.RGB24:
                        m_pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255);
                        break;
                    case TextureFormat.ARGB32:
                        m_pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]);
                        break;
                    case TextureFormat.BGRA32:
                        m_pixels[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]);
                        break;
                    case TextureFormat.Alpha8:
                        m_pixels[i] = new Color32(255, 255, 255, data[o]);
                        break;
                    case TextureFormat.R8:
                        m_pixels[i] = new Color32(data[o], 0, 0, 255);
                        break;
                    default:
                        m_pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
                        break;
                }
            }
        }

        static int BytesPerPixel(TextureFormat format)
        {
            switch (format)
            {
                case TextureFormat.RGB24:
                    return 3;
                case TextureFormat.Alpha8:
                case TextureFormat.R8:
                    return 1;
                default:
                    return 4;
            }
        }

        // copies from RenderTexture.active; nothing is ever rendered, so what is read is the target's clear colour
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture target = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    Color c = target != null ? target.m_clearColor : Color.black;
                    SetPixel(destX + x, destY + y, c);
                }
            }
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            ReadPixels(source, destX, destY);
        }
    }

    public sealed class Cubemap : Texture
    {
        internal Cubemap()
        {
        }

        public Cubemap(int width, TextureFormat format, bool mipChain)
        {
            this.width = width;
            height = width;
        }
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> s_pool = new List<RenderTexture>();
        internal Color m_clearColor = Color.black;
        bool m_created;

        internal RenderTexture() : this(256, 256, 24)
        {
        }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        public bool Create()
        {
            m_created = true;
            return true;
        }

        public bool IsCreated()
        {
            return m_created;
        }

        public void Release()
        {
            m_created = false;
        }

        public static RenderTexture GetTemporary(int width, int height)
        {
            return GetTemporary(width, height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default, RenderTextureReadWrite.Default);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default);
        }

        // reuses a released texture of the same description, as Unity's pool does
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            RenderTexture texture = s_pool.FirstOrDefault(t => t && t.width == width && t.height == height && t.depth == depthBuffer && t.format == format);
            if (texture != null)
            {
                s_pool.Remove(texture);
                return texture;
            }
            texture = new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };
            texture.Create();
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !s_pool.Contains(temp))
                s_pool.Add(temp);
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        // pivot is given normalised, as in Unity; the sprite keeps it in pixels
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit };
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        public static int PropertyToID(string name)
        {
            if (!s_ids.TryGetValue(name, out int id))
            {
                id = s_ids.Count + 1;
                s_ids[name] = id;
            }
            return id;
        }

        // every shader exists, and the same name gives the same shader
        public static Shader Find(string name)
        {
            if (name == null)
                return null;
            if (!s_shaders.TryGetValue(name, out Shader shader) || !shader)
            {
                shader = new Shader { name = name };
                s_shaders[name] = shader;
            }
            return shader;
        }
    }

    // a material keeps every value set on it, keyed by the property id of Shader.PropertyToID
    public class Material : Object
    {
        static readonly int s_color = Shader.PropertyToID("_Color");
        static readonly int s_mainTex = Shader.PropertyToID("_MainTex");

        sealed class Properties
        {
            public Material owner;
            public readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
            public readonly Dictionary<int, float> floats = new Dictionary<int, float>();
            public readonly Dictionary<int, int> ints = new Dictionary<int, int>();
            public readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
            public readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
            public readonly Dictionary<int, Vector2> offsets = new Dictionary<int, Vector2>();
            public readonly Dictionary<int, Vector2> scales = new Dictionary<int, Vector2>();
            public readonly HashSet<string> keywords = new HashSet<string>();
            public int renderQueue = -1;

            public void CopyFrom(Properties other)
            {
                Copy(other.colors, colors);
                Copy(other.floats, floats);
                Copy(other.ints, ints);
                Copy(other.vectors, vectors);
                Copy(other.textures, textures);
                Copy(other.offsets, offsets);
                Copy(other.scales, scales);
                keywords.Clear();
                keywords.UnionWith(other.keywords);
                renderQueue = other.renderQueue;
            }

            static void Copy<T>(Dictionary<int, T> from, Dictionary<int, T> to)
            {
                to.Clear();
                foreach (KeyValuePair<int, T> pair in from)
                    to[pair.Key] = pair.Value;
            }
        }

        Properties m_properties;

        // Instantiate copies an asset field by field: a copy takes its own properties on first use
        Properties props
        {
            get
            {
                if (m_properties == null)
                {
                    m_properties = new Properties { owner = this };
                }
                else if (!ReferenceEquals(m_properties.owner, this))
                {
                    var own = new Properties { owner = this };
                    own.CopyFrom(m_properties);
                    m_properties = own;
                }
                return m_properties;
            }
        }

        // for Resources/Addressables placeholders
        internal Material() : this(Shader.Find("Standard"))
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get => GetColor(s_color);
            set => SetColor(s_color, value);
        }

        public Texture mainTexture
        {
            get => GetTexture(s_mainTex);
            set => SetTexture(s_mainTex, value);
        }

        // -1 means "from the shader", as in Unity; the shader's queue is taken as Geometry (2000)
        public int renderQueue
        {
            get => props.renderQueue < 0 ? 2000 : props.renderQueue;
            set => props.renderQueue = value;
        }

        public string[] shaderKeywords
        {
            get => props.keywords.ToArray();
            set
            {
                props.keywords.Clear();
                if (value != null)
                    props.keywords.UnionWith(value);
            }
        }

        static T Get<T>(Dictionary<int, T> values, int id, T fallback)
        {
            return values.TryGetValue(id, out T value) ? value : fallback;
        }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { props.colors[nameID] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return Get(props.colors, nameID, nameID == s_color ? Color.white : Color.clear); }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { props.floats[nameID] = value; props.ints.Remove(nameID); }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }

        public float GetFloat(int nameID)
        {
            if (props.ints.TryGetValue(nameID, out int i))
                return i;
            return Get(props.floats, nameID, 0f);
        }

        // in Unity an int property is a float property; both views are kept in step here
        public void SetInt(string name, int value) { SetInt(Shader.PropertyToID(name), value); }
        public void SetInt(int nameID, int value) { props.ints[nameID] = value; props.floats.Remove(nameID); }
        public int GetInt(string name) { return GetInt(Shader.PropertyToID(name)); }

        public int GetInt(int nameID)
        {
            if (props.ints.TryGetValue(nameID, out int i))
                return i;
            return (int)Get(props.floats, nameID, 0f);
        }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { props.vectors[nameID] = value; }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return Get(props.vectors, nameID, Vector4.zero); }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { props.textures[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return Get(props.textures, nameID, null); }

        public void SetTextureOffset(string name, Vector2 value) { SetTextureOffset(Shader.PropertyToID(name), value); }
        public void SetTextureOffset(int nameID, Vector2 value) { props.offsets[nameID] = value; }
        public Vector2 GetTextureOffset(string name) { return GetTextureOffset(Shader.PropertyToID(name)); }
        public Vector2 GetTextureOffset(int nameID) { return Get(props.offsets, nameID, Vector2.zero); }

        public void SetTextureScale(string name, Vector2 value) { SetTextureScale(Shader.PropertyToID(name), value); }
        public void SetTextureScale(int nameID, Vector2 value) { props.scales[nameID] = value; }
        public Vector2 GetTextureScale(string name) { return GetTextureScale(Shader.PropertyToID(name)); }
        public Vector2 GetTextureScale(int nameID) { return Get(props.scales, nameID, Vector2.one); }

        // no shader source exists: a property is known once a value has been set on it
        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }

        public bool HasProperty(int nameID)
        {
            return props.colors.ContainsKey(nameID) || props.floats.ContainsKey(nameID) || props.ints.ContainsKey(nameID)
                   || props.vectors.ContainsKey(nameID) || props.textures.ContainsKey(nameID);
        }

        public void EnableKeyword(string keyword) { props.keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { props.keywords.Remove(keyword); }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null || ReferenceEquals(mat, this))
                return;
            props.CopyFrom(mat.props);
        }
    }

    // geometry data kept as given; bounds follow the vertices
    public sealed class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        int[] m_triangles = new int[0];
        Vector3[] m_normals = new Vector3[0];
        Vector2[] m_uv = new Vector2[0];

        public Mesh()
        {
        }

        public Bounds bounds { get; set; }

        public Vector3[] vertices
        {
            get => (Vector3[])m_vertices.Clone();
            set
            {
                m_vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public int[] triangles
        {
            get => (int[])m_triangles.Clone();
            set => m_triangles = value == null ? new int[0] : (int[])value.Clone();
        }

        public Vector3[] normals
        {
            get => (Vector3[])m_normals.Clone();
            set => m_normals = value == null ? new Vector3[0] : (Vector3[])value.Clone();
        }

        public Vector2[] uv
        {
            get => (Vector2[])m_uv.Clone();
            set => m_uv = value == null ? new Vector2[0] : (Vector2[])value.Clone();
        }

        // the stand-in's physics reads the geometry without copies
        internal Vector3[] rawVertices => m_vertices;
        internal int[] rawTriangles => m_triangles;

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            var b = new Bounds(m_vertices[0], Vector3.zero);
            foreach (Vector3 v in m_vertices)
                b.Encapsulate(v);
            bounds = b;
        }
    }
}
