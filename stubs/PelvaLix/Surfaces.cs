// Stand-in for the PelvaLix car physics engine (PelvaLix): road surfaces. SurfaceManager keeps the surface templates by
// name and index (a template's index is the user data that a wheel reports for the surface it is on); a Surface
// component on a collider's object says which template that ground is.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace PelvaLix
{
    // particles that the wheels throw up on a surface
    public class WheelsParticlesData : ScriptableObject
    {
        public Color color = Color.white;
        // true when the player's smoke colour is used instead of the surface's colour
        public bool colorCustomization = true;
    }

    [Serializable]
    public class WheelSfxData
    {
        public string skidSoundEvent = string.Empty;
        public string rollSoundEvent = string.Empty;
    }

    public class WheelVfxData : ScriptableObject
    {
        public WheelsParticlesData particleData;
    }

    public class SurfaceTemplate : ScriptableObject
    {
        // part of the track (not off-road)
        public bool isTrack = true;
        public bool emitSmoke = true;
        public bool emitGpuSmoke = true;
        // grip of the tyres on this surface (1 = dry asphalt)
        public float friction = 1f;
        public WheelSfxData wheelSfxData = new WheelSfxData();
        public WheelVfxData wheelVfxData;
    }

    // the surface of the ground that a collider on this object stands for
    public class Surface : MonoBehaviour
    {
        public SurfaceTemplate template;

        public string templateName => template != null ? template.name : string.Empty;
    }

    public static class SurfaceManager
    {
        internal const string DefaultTemplateName = "asphalt";

        static readonly List<SurfaceTemplate> s_templates = new List<SurfaceTemplate>();
        static ReadOnlyCollection<SurfaceTemplate> s_readOnly;

        public static int allTemplatesCount
        {
            get
            {
                EnsureBuiltIn();
                return s_templates.Count;
            }
        }

        // the template that ground without a Surface stands for
        internal static SurfaceTemplate defaultTemplate => Get(DefaultTemplateName);

        public static ReadOnlyCollection<SurfaceTemplate> GetAllTemplates()
        {
            EnsureBuiltIn();
            return s_readOnly;
        }

        // the templates that the loaded scene uses: the default one and those of the Surface components present
        public static ReadOnlyCollection<SurfaceTemplate> GetSceneTemplates()
        {
            EnsureBuiltIn();
            var used = new List<SurfaceTemplate> { defaultTemplate };
            foreach (Surface surface in UnityEngine.Object.FindObjectsOfType<Surface>(true))
            {
                if (surface.template != null && !used.Contains(surface.template))
                {
                    Register(surface.template);
                    used.Add(surface.template);
                }
            }
            return used.AsReadOnly();
        }

        public static SurfaceTemplate Get(int index)
        {
            EnsureBuiltIn();
            return index >= 0 && index < s_templates.Count ? s_templates[index] : null;
        }

        public static SurfaceTemplate Get(string name)
        {
            EnsureBuiltIn();
            foreach (SurfaceTemplate template in s_templates)
            {
                if (string.Equals(template.name, name, StringComparison.OrdinalIgnoreCase))
                    return template;
            }
            return null;
        }

        public static int IndexOf(SurfaceTemplate template)
        {
            EnsureBuiltIn();
            return template == null ? -1 : s_templates.IndexOf(template);
        }

        // adds a template that is not known yet; gives its index
        internal static int Register(SurfaceTemplate template)
        {
            EnsureBuiltIn();
            if (template == null)
                return -1;
            int index = s_templates.IndexOf(template);
            if (index >= 0)
                return index;
            s_templates.Add(template);
            return s_templates.Count - 1;
        }

        static void EnsureBuiltIn()
        {
            if (s_readOnly != null)
                return;
            s_readOnly = s_templates.AsReadOnly();
            Add("asphalt", isTrack: true, smoke: true, friction: 1f, particleColor: new Color(0.9f, 0.9f, 0.9f, 1f), customColor: true);
            Add("kerb_racetrack", isTrack: true, smoke: true, friction: 0.95f, particleColor: new Color(0.9f, 0.9f, 0.9f, 1f), customColor: true);
            Add("concrete", isTrack: true, smoke: true, friction: 0.95f, particleColor: new Color(0.85f, 0.85f, 0.85f, 1f), customColor: true);
            Add("grass", isTrack: false, smoke: false, friction: 0.55f, particleColor: new Color(0.35f, 0.5f, 0.2f, 1f), customColor: false);
            Add("sand", isTrack: false, smoke: true, friction: 0.6f, particleColor: new Color(0.8f, 0.7f, 0.5f, 1f), customColor: false);
            Add("gravel", isTrack: false, smoke: true, friction: 0.65f, particleColor: new Color(0.55f, 0.5f, 0.45f, 1f), customColor: false);
        }

        static void Add(string name, bool isTrack, bool smoke, float friction, Color particleColor, bool customColor)
        {
            var particles = ScriptableObject.CreateInstance<WheelsParticlesData>();
            particles.name = name + "_particles";
            particles.color = particleColor;
            particles.colorCustomization = customColor;

            var vfx = ScriptableObject.CreateInstance<WheelVfxData>();
            vfx.name = name + "_vfx";
            vfx.particleData = particles;

            var template = ScriptableObject.CreateInstance<SurfaceTemplate>();
            template.name = name;
            template.isTrack = isTrack;
            template.emitSmoke = smoke;
            template.emitGpuSmoke = smoke;
            template.friction = friction;
            template.wheelSfxData = new WheelSfxData
            {
                skidSoundEvent = "event:/Surfaces/" + name + "/Skid",
                rollSoundEvent = "event:/Surfaces/" + name + "/Roll"
            };
            template.wheelVfxData = vfx;
            s_templates.Add(template);
        }
    }
}
