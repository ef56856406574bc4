using System;
using System.Collections.Generic;
using UnityEngine;
using CarVisualSystem.VinylSystem;

namespace VinylSystem
{
    // The vinyl layers of a car (bottom first) and the wrap textures baked from them: one for the body and
    // one for the glass. A change marks the livery dirty; the vinyl kernel bakes it in the next frame (or at
    // once when asked), then sets the textures on the car's paint and glass materials.
    public class Livery
    {
        public const string WRAP_TEXTURE_PROPERTY = "_VinylWrap";
        public const string WRAP_MATERIAL_PROPERTY = "_VinylWrapMaterial";
        public const string BODY_MATERIAL_NAME_PART = " - Paint";
        public const string GLASS_MATERIAL_NAME_PART = " - Glass";

        private readonly List<VinylLayer> m_layers = new List<VinylLayer>();
        private readonly Transform m_root;
        private Texture2D m_bodyTexture;
        private Texture2D m_glassTexture;
        private Texture2D m_materialTexture;
        private bool m_dirty;
        private bool m_baking;

        // after every bake
        public event Action<Livery> onBaked;

        public Livery()
        {
        }

        // a livery that puts its textures on the materials of the renderers under root
        public Livery(Transform root)
        {
            m_root = root;
        }

        public Transform root => m_root;

        public int layersCount => m_layers.Count;

        public IReadOnlyList<VinylLayer> layers => m_layers;

        // the vinyl materials of the body wrap: smoothness in red, metallic in green, coverage in alpha
        public Texture2D materialTexture => m_materialTexture;

        // every layer is baked
        public bool isReady
        {
            get
            {
                if (m_dirty || m_baking)
                {
                    return false;
                }
                foreach (VinylLayer layer in m_layers)
                {
                    if (layer.IsDirty())
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public VinylLayer GetLayer(int index)
        {
            return index >= 0 && index < m_layers.Count ? m_layers[index] : null;
        }

        public int IndexOf(VinylLayer layer)
        {
            return m_layers.IndexOf(layer);
        }

        // copies of the layers, bottom first
        public List<VinylLayer> CopyLayers()
        {
            var result = new List<VinylLayer>(m_layers.Count);
            foreach (VinylLayer layer in m_layers)
            {
                result.Add(layer.Copy());
            }
            return result;
        }

        // puts a copy of the layer on top and gives the copy
        public VinylLayer AddLayer(VinylLayer layer)
        {
            if (layer == null)
            {
                return null;
            }
            VinylLayer copy = layer.Copy();
            m_layers.Add(copy);
            MarkDirty();
            return copy;
        }

        // puts this very layer at the index (kept inside the list)
        public void InsertLayer(int index, VinylLayer layer)
        {
            if (layer == null)
            {
                return;
            }
            m_layers.Remove(layer);
            m_layers.Insert(Mathf.Clamp(index, 0, m_layers.Count), layer);
            layer.SetDirty();
            MarkDirty();
        }

        public void MoveLayer(VinylLayer layer, int index)
        {
            if (m_layers.Contains(layer))
            {
                InsertLayer(index, layer);
            }
        }

        public bool RemoveLayer(VinylLayer layer)
        {
            bool removed = m_layers.Remove(layer);
            if (removed)
            {
                MarkDirty();
            }
            return removed;
        }

        // replaces the layer at its place by another
        public bool ReplaceLayer(VinylLayer layer, VinylLayer replacement)
        {
            int index = m_layers.IndexOf(layer);
            if (index < 0 || replacement == null)
            {
                return false;
            }
            m_layers[index] = replacement;
            replacement.SetDirty();
            MarkDirty();
            return true;
        }

        public void RemoveAllLayers()
        {
            m_layers.Clear();
            MarkDirty();
        }

        // takes copies of these layers instead of the present ones; bakes at once or in the next frames
        public void ReplaceLayers(IList<VinylLayer> layers, bool bakeNow)
        {
            m_layers.Clear();
            if (layers != null)
            {
                foreach (VinylLayer layer in layers)
                {
                    if (layer != null)
                    {
                        m_layers.Add(layer.Copy());
                    }
                }
            }

            if (bakeNow)
            {
                Bake();
            }
            else
            {
                MarkDirty();
            }
        }

        // a layer changed: bake again
        public void MarkDirty()
        {
            m_dirty = true;
            VinylSystemKernel.instance.Enqueue(this);
        }

        public void Bake()
        {
            m_baking = true;
            try
            {
                int size = Mathf.Max(2, VinylSystemConfig.config.wrapTextureSize);
                m_bodyTexture = EnsureTexture(m_bodyTexture, size, "VinylWrapBody");
                m_glassTexture = EnsureTexture(m_glassTexture, size, "VinylWrapGlass");
                m_materialTexture = EnsureTexture(m_materialTexture, size, "VinylWrapMaterial");

                LiveryBaker.Bake(m_layers, m_bodyTexture, VinylLayer.GROUP_BODY);
                LiveryBaker.Bake(m_layers, m_glassTexture, VinylLayer.GROUP_GLASS);
                LiveryBaker.Bake(m_layers, m_materialTexture, VinylLayer.GROUP_BODY, LiveryBaker.GetLayerMaterialColor);

                foreach (VinylLayer layer in m_layers)
                {
                    layer.ClearDirty();
                }
                ApplyTextures();
            }
            finally
            {
                m_dirty = false;
                m_baking = false;
            }

            onBaked?.Invoke(this);
        }

        private static Texture2D EnsureTexture(Texture2D texture, int size, string name)
        {
            if (texture != null && texture.width == size && texture.height == size)
            {
                return texture;
            }
            if (texture != null)
            {
                UnityEngine.Object.Destroy(texture);
            }
            return new Texture2D(size, size, TextureFormat.RGBA32, false) { name = name };
        }

        // the wrap textures on the paint and glass materials of the car's renderers
        private void ApplyTextures()
        {
            if (m_root == null)
            {
                return;
            }

            foreach (Renderer renderer in m_root.GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material material in renderer.sharedMaterials)
                {
                    if (material == null || material.name == null)
                    {
                        continue;
                    }
                    if (material.name.Contains(BODY_MATERIAL_NAME_PART))
                    {
                        material.SetTexture(WRAP_TEXTURE_PROPERTY, m_bodyTexture);
                        material.SetTexture(WRAP_MATERIAL_PROPERTY, m_materialTexture);
                    }
                    else if (material.name.Contains(GLASS_MATERIAL_NAME_PART))
                    {
                        material.SetTexture(WRAP_TEXTURE_PROPERTY, m_glassTexture);
                    }
                }
            }
        }
    }
}
