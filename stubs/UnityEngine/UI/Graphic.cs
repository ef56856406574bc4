// Stand-in for Unity UI (UnityEngine.UI) graphics: Graphic, MaskableGraphic, Image, RawImage, Text and the mesh helper. They keep colour, material, sprite, texture and text; nothing is drawn and no mesh is built by itself.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface IMaterialModifier
    {
        Material GetModifiedMaterial(Material baseMaterial);
    }

    // collects the vertices and triangles that OnPopulateMesh adds
    public class VertexHelper
    {
        readonly List<UIVertex> m_vertices = new List<UIVertex>();
        readonly List<int> m_indices = new List<int>();

        public void Clear()
        {
            m_vertices.Clear();
            m_indices.Clear();
        }

        public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
        {
            int start = m_vertices.Count;
            if (verts != null)
                m_vertices.AddRange(verts);
            if (indices != null)
            {
                foreach (int index in indices)
                    m_indices.Add(index + start);
            }
        }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_defaultUI;
        protected static Texture2D s_WhiteTexture = new Texture2D(4, 4) { name = "UnityWhite" };

        [SerializeField] protected Material m_material;
        [SerializeField] Color m_color = Color.white;
        [SerializeField] bool m_raycastTarget = true;

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_defaultUI == null)
                    s_defaultUI = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
                return s_defaultUI;
            }
        }

        public virtual Color color
        {
            get => m_color;
            set
            {
                if (m_color == value)
                    return;
                m_color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get => m_raycastTarget;
            set => m_raycastTarget = value;
        }

        public virtual Material defaultMaterial => defaultGraphicMaterial;

        public virtual Material material
        {
            get => m_material != null ? m_material : defaultMaterial;
            set
            {
                if (m_material == value)
                    return;
                m_material = value;
                SetMaterialDirty();
            }
        }

        public virtual Texture mainTexture => s_WhiteTexture;

        public RectTransform rectTransform => transform as RectTransform;

        // nothing is rebuilt here: marking a graphic dirty has no further effect
        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }

        // a canvas rebuild would call this; nothing calls it here since nothing is drawn
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }

    public abstract class MaskableGraphic : Graphic, IMaterialModifier
    {
        public virtual Material GetModifiedMaterial(Material baseMaterial)
        {
            return baseMaterial;
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        [SerializeField] Sprite m_sprite;
        [SerializeField] Type m_type = Type.Simple;
        [SerializeField] bool m_fillCenter = true;

        public Sprite sprite
        {
            get => m_sprite;
            set
            {
                if (m_sprite == value)
                    return;
                m_sprite = value;
                SetAllDirty();
            }
        }

        public Type type
        {
            get => m_type;
            set
            {
                if (m_type == value)
                    return;
                m_type = value;
                SetVerticesDirty();
            }
        }

        public bool fillCenter
        {
            get => m_fillCenter;
            set => m_fillCenter = value;
        }

        public override Texture mainTexture
        {
            get
            {
                if (m_sprite != null && m_sprite.texture != null)
                    return m_sprite.texture;
                if (m_material != null && m_material.mainTexture != null)
                    return m_material.mainTexture;
                return s_WhiteTexture;
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_texture;
        [SerializeField] Rect m_uvRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get => m_texture;
            set
            {
                if (m_texture == value)
                    return;
                m_texture = value;
                SetVerticesDirty();
                SetMaterialDirty();
            }
        }

        public override Texture mainTexture
        {
            get
            {
                if (m_texture != null)
                    return m_texture;
                if (m_material != null && m_material.mainTexture != null)
                    return m_material.mainTexture;
                return s_WhiteTexture;
            }
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] FontStyle m_fontStyle = FontStyle.Normal;
        [SerializeField] TextAnchor m_alignment = TextAnchor.UpperLeft;

        public virtual string text
        {
            get => m_text;
            set
            {
                string newText = value ?? string.Empty;
                if (m_text == newText)
                    return;
                m_text = newText;
                SetVerticesDirty();
            }
        }

        public FontStyle fontStyle
        {
            get => m_fontStyle;
            set
            {
                m_fontStyle = value;
                SetVerticesDirty();
            }
        }

        public TextAnchor alignment
        {
            get => m_alignment;
            set
            {
                m_alignment = value;
                SetVerticesDirty();
            }
        }
    }
}
