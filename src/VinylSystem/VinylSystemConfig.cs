using System;
using UnityEngine;

namespace VinylSystem
{
    // Settings of the vinyl system: how many layers a livery may have, the size of the baked wrap texture,
    // whether liveries bake over the next frames instead of at once, and the materials a vinyl colour can
    // have (their order is the material index kept in VinylLayer.materialProps and the id of VinylColorMeta).
    [CreateAssetMenu(fileName = "VinylSystemConfig", menuName = "Vinyls/Vinyl system config")]
    public class VinylSystemConfig : ScriptableObject
    {
        [Serializable]
        public struct VinylMaterial
        {
            public string name;
            public float smoothness;
            public float metallic;

            public VinylMaterial(string name, float smoothness, float metallic)
            {
                this.name = name;
                this.smoothness = smoothness;
                this.metallic = metallic;
            }
        }

        public static readonly VinylMaterial[] Materials = new VinylMaterial[]
        {
            new VinylMaterial("gloss", 0.9f, 0f),
            new VinylMaterial("matte", 0.15f, 0f),
            new VinylMaterial("metallic", 0.75f, 0.8f),
            new VinylMaterial("chrome", 1f, 1f),
            new VinylMaterial("satin", 0.5f, 0.2f),
        };

        public const string ASSET_NAME = "VinylSystemConfig";

        private static VinylSystemConfig s_config;

        public static VinylSystemConfig config
        {
            get
            {
                if (s_config == null)
                {
                    s_config = Resources.Load<VinylSystemConfig>(ASSET_NAME);
                    if (s_config == null)
                    {
                        s_config = CreateInstance<VinylSystemConfig>();
                    }
                }
                return s_config;
            }
        }

        // bake liveries a little at a time in the next frames (preview rendering turns it on)
        public bool asyncLoading;

        public int maxLayersCount = 100;

        // width and height of a livery's wrap texture
        public int wrapTextureSize = 128;

        // how many liveries bake in a frame while asyncLoading is on
        public int asyncBakesPerFrame = 1;

        private Texture2D m_defaultTexture;
        private Texture2D m_defaultMaterialTexture;

        // the wrap of a car without vinyls: clear everywhere (shown instead of a hidden livery)
        public Texture2D defaultTexture
        {
            get
            {
                if (m_defaultTexture == null)
                {
                    m_defaultTexture = MakeFilledTexture("VinylWrapDefault", Color.clear);
                }
                return m_defaultTexture;
            }
        }

        // the material map of a car without vinyls: no vinyl material anywhere
        public Texture2D defaultMaterialTexture
        {
            get
            {
                if (m_defaultMaterialTexture == null)
                {
                    Color gloss = GetMaterialColor(0);
                    gloss.a = 0f;
                    m_defaultMaterialTexture = MakeFilledTexture("VinylWrapMaterialDefault", gloss);
                }
                return m_defaultMaterialTexture;
            }
        }

        private static int ClampMaterial(int index)
        {
            return Mathf.Clamp(index, 0, Materials.Length - 1);
        }

        // how a material is kept in a livery's material map: smoothness in red, metallic in green
        public static Color GetMaterialColor(int index)
        {
            VinylMaterial material = Materials[ClampMaterial(index)];
            return new Color(material.smoothness, material.metallic, 0f, 1f);
        }

        private static Texture2D MakeFilledTexture(string name, Color color)
        {
            const int size = 4;
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false) { name = name };
            var pixels = new Color[size * size];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = color;
            }
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }
    }
}
