using System.Collections.Generic;
using UnityEngine;

namespace VinylSystem
{
    // The vinyl system of the game: keeps the livery editor and bakes the liveries that changed, all of them
    // at the end of the frame, or a few a frame while VinylSystemConfig.config.asyncLoading is on.
    public class VinylSystemKernel : Singleton<VinylSystemKernel>
    {
        public const string PREVIEW_SHADER = "UI/VinylPreview";
        public const int PREVIEW_COLORS_COUNT = 4;

        private static readonly string[] PreviewColorProperties = { "_Color0", "_Color1", "_Color2", "_Color3" };

        private readonly List<Livery> m_pending = new List<Livery>();
        private VinylWrapEditor m_editor;

        public VinylWrapEditor editor
        {
            get
            {
                if (m_editor == null)
                {
                    m_editor = new VinylWrapEditor();
                }
                return m_editor;
            }
        }

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        // the livery bakes at the end of this frame (or in a later one)
        public void Enqueue(Livery livery)
        {
            if (livery != null && !m_pending.Contains(livery))
            {
                m_pending.Add(livery);
            }
        }

        // bakes every waiting livery now
        public void BakeAll()
        {
            while (m_pending.Count > 0)
            {
                BakeFirst();
            }
        }

        private void LateUpdate()
        {
            if (m_pending.Count == 0)
            {
                return;
            }

            VinylSystemConfig config = VinylSystemConfig.config;
            if (!config.asyncLoading)
            {
                BakeAll();
                return;
            }

            int count = Mathf.Max(1, config.asyncBakesPerFrame);
            for (int i = 0; i < count && m_pending.Count > 0; i++)
            {
                BakeFirst();
            }
        }

        private void BakeFirst()
        {
            Livery livery = m_pending[0];
            m_pending.RemoveAt(0);
            try
            {
                livery.Bake();
            }
            catch (System.Exception ex)
            {
                GameLog.Print(AlertLevel.Error, "Vinyls", "Livery bake failed: " + ex);
            }
        }

        // a material for the UI preview of a vinyl: the vinyl art tinted by the layer colours
        public static Material CreatePreviewMaterial()
        {
            var material = new Material(Shader.Find(PREVIEW_SHADER));
            material.name = "VinylPreview";
            return material;
        }

        // the layer colours (up to four) on a preview material; the colours the layer lacks are clear
        public static void SetupPreviewMaterial(Material material, Color[] colors)
        {
            if (material == null)
            {
                return;
            }

            int count = colors != null ? colors.Length : 0;
            for (int i = 0; i < PREVIEW_COLORS_COUNT; i++)
            {
                material.SetColor(PreviewColorProperties[i], i < count ? colors[i] : Color.clear);
            }
            material.SetInt("_ColorsCount", Mathf.Min(count, PREVIEW_COLORS_COUNT));
        }
    }
}
