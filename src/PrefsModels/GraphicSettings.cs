/*
 * Holds the player's graphics options as preferences. Each numeric option has a backing field, and
 * its property setter goes through SetValue, which calls Save only when the value changes. Two
 * resolutions are kept, one for windowed mode and one for fullscreen, and the fullscreen flag at
 * the time of the call decides which one the resolution property reads or writes. The constructor
 * builds a sorted list of the display's resolutions without duplicates and starts both stored
 * resolutions at the main display's system size. ResetGraphicSettings puts options back to values
 * from a name-keyed default table and reports whether any main option differed.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PrefsModels
{
    public class GraphicSettings : BasePrefsModel
    {
        /// <summary>
        /// Width and height pair compared by value. The setters are private, so only the
        /// constructors set the size, and the parameterless one leaves both at 0.
        /// </summary>
        public class ResolutionInfo
        {
            public int width { get; private set; }
            public int height { get; private set; }

            public ResolutionInfo() { }

            public ResolutionInfo(int w, int h)
            {
                width = w;
                height = h;
            }

            public ResolutionInfo(Resolution resolution)
            {
                width = resolution.width;
                height = resolution.height;
            }

            /// <summary>
            /// Returns false for null or for any object that is not a ResolutionInfo; otherwise the
            /// two are equal only when both width and height match.
            /// </summary>
            public override bool Equals(System.Object prm)
            {
                if (prm == null)
                    return false;

                ResolutionInfo info = prm as ResolutionInfo;

                if (info == null)
                    return false;

                return (width == info.width && height == info.height);
            }

            /// <summary>
            /// Typed overload chosen when the argument's static type is ResolutionInfo; same rule
            /// as the object overload.
            /// </summary>
            public bool Equals(ResolutionInfo prm)
            {
                if (prm == null)
                {
                    return false;
                }

                return (width == prm.width) && (height == prm.height);
            }

            /// <summary>
            /// Uses the same two fields as Equals, so equal sizes always hash alike. Swapped sizes
            /// share a hash: 1920x1080 and 1080x1920 both give 3000 &lt;&lt; 16 = 196608000.
            /// </summary>
            public override int GetHashCode()
            {
                return (width + height) << 16;
            }

            public override string ToString()
            {
                return $"{width} x {height}";
            }
        }

        /// <summary>
        /// Defaults looked up by these exact keys in ResetGraphicSettings; the indexer throws
        /// KeyNotFoundException if a key is removed here but still read there. Values are ints, and
        /// the two opacity entries are widened to float on assignment.
        /// </summary>
        readonly Dictionary<string, int> m_defaultParameters = new Dictionary<string, int>
        {
            { "fullscreen", 1 },
            
            { "antiAliasing", 1 },
            { "volumetricFog", 1 },

            { "ao", 2 },
            { "shadows", 2 },
            { "motionBlur", 2 },
            { "bloom", 2 },

            { "lod", 2 },
            { "textureQuality", 2 },
            { "anisoLevel", 2 },
            { "vSync", 1 },

            { "smokeLevel", 2 },
            { "opponentSmokeOpacity", 100 },
            { "playerSmokeOpacity", 100 },
            { "compressVinyls", 1 }
        };

        // Graphic

        int m_antiAliasing = 1;
        /// <summary>
        /// Pattern for every option below: the setter saves only on change through SetValue, and
        /// the getter returns the field as stored, with no range check.
        /// </summary>
        public int antiAliasing { set => SetValue(ref m_antiAliasing, value); get => m_antiAliasing; }

        int m_volumetricFog = 1;
        public int volumetricFog { set => SetValue(ref m_volumetricFog, value); get => m_volumetricFog; }

        int m_ao = 2;
        public int ao { set => SetValue(ref m_ao, value); get => m_ao; }

        int m_shadows = 2;
        public int shadows { set => SetValue(ref m_shadows, value); get => m_shadows; }

        int m_motionBlur = 2;
        public int motionBlur { set => SetValue(ref m_motionBlur, value); get => m_motionBlur; }

        int m_bloom = 2;
        public int bloom { set => SetValue(ref m_bloom, value); get => m_bloom; }

        int m_lod = 2;
        public int lod { set => SetValue(ref m_lod, value); get => m_lod; }

        int m_textureQuality = 2;
        public int textureQuality { set => SetValue(ref m_textureQuality, value); get => m_textureQuality; }

        int m_anisoLevel = 2;
        public int anisoLevel { set => SetValue(ref m_anisoLevel, value); get => m_anisoLevel; }

        int m_qualityLevel = 2;
        public int qualityLevel { set => SetValue(ref m_qualityLevel, value); get => m_qualityLevel; }

        int m_fullscreen = 1;
        public int fullscreen { set => SetValue(ref m_fullscreen, value); get => m_fullscreen; }

        public int? vSyncPrevVal;
        int m_vSync = 1;
        public int vSync { set => SetValue(ref m_vSync, value); get => m_vSync; }


        int m_smokeLevel = 2;
        public int smokeLevel { set => SetValue(ref m_smokeLevel, value); get => m_smokeLevel; }

        float m_opponentSmokeOpacity = 100f;
        /// <summary>
        /// Float option; SetValue uses Equals, so only an exact float match skips the Save.
        /// </summary>
        public float opponentSmokeOpacity { set => SetValue(ref m_opponentSmokeOpacity, value); get => m_opponentSmokeOpacity; }
        
        float m_playerSmokeOpacity = 100f;
        public float playerSmokeOpacity { set => SetValue(ref m_playerSmokeOpacity, value); get => m_playerSmokeOpacity; }

        int m_compressVinyls = 1;
        public int compressVinyls { set => SetValue(ref m_compressVinyls, value); get => m_compressVinyls; }


        // Resolution

        ResolutionInfo m_windowedResolution;
        ResolutionInfo m_fullscreenResolution;

        readonly List<ResolutionInfo> m_supportedResolutionList = new List<ResolutionInfo>();

        /// <summary>
        /// Unlike the SetValue properties, this setter calls Save even when the same resolution is
        /// assigned again. After fullscreen changes, the getter returns the other stored slot, so
        /// each mode keeps its own size.
        /// </summary>
        public ResolutionInfo resolution
        {
            set
            {
                if (m_fullscreen == 0)
                {
                    m_windowedResolution = value;
                }
                else
                {
                    m_fullscreenResolution = value;
                }

                Save();
            }
            get => m_fullscreen == 0 ? m_windowedResolution : m_fullscreenResolution;
        }

        /// <summary>
        /// Read-only view over the live list, so a later reload inside this object shows through it
        /// without copying.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<ResolutionInfo> supportedResolutionsList => m_supportedResolutionList.AsReadOnly();

        #region SetValueOverride

        /// <summary>
        /// Writes through the ref into the caller's backing field. It is used here only with int
        /// and float fields, so origValue is never null and Equals cannot throw.
        /// </summary>
        void SetValue<T>(ref T origValue, T newValue)
        {
            var compareResult = origValue.Equals(newValue);

            if (!compareResult)
            {
                origValue = newValue;
                Save();
            }
        }

        #endregion

        /// <summary>
        /// The list is loaded first. Both stored resolutions start at the main display's system
        /// size, even if that size is not in the supported list.
        /// </summary>
        public GraphicSettings()
        {
            LoadSupportedResolutionList();

            m_windowedResolution = new ResolutionInfo(Display.main.systemWidth, Display.main.systemHeight);
            m_fullscreenResolution = new ResolutionInfo(Display.main.systemWidth, Display.main.systemHeight);
        }

        void LoadSupportedResolutionList()
        {
            // Cleared first so that calling this again does not stack duplicates onto the previous
            // result.
            m_supportedResolutionList.Clear();

            foreach (var resolution in Screen.resolutions)
            {
                // Screen.resolutions can list one size several times at different refresh rates.
                // Matching on width and height only keeps the first entry for each size.
                bool found = m_supportedResolutionList.Exists(x => (x.width == resolution.width) && (x.height == resolution.height));

                if (!found)
                {
                    m_supportedResolutionList.Add(new ResolutionInfo(resolution));
                }
            }

            // Ascending by width, then by height. For example, 1280x1024 sorts before 1920x1080,
            // which sorts before 1920x1200.
            m_supportedResolutionList.Sort((lhs, rhs) =>
            {
                if (lhs.width > rhs.width)
                {
                    return 1;
                }
                else if (lhs.width < rhs.width)
                {
                    return -1;
                }
                else
                {
                    if (lhs.height > rhs.height)
                    {
                        return 1;
                    }
                    else if (lhs.height < rhs.height)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            });
        }

        /// <summary>
        /// Each main option is compared with its default before assignment, and any difference sets
        /// hasMainChanges. Each assignment also saves on its own through the setter. Resolution,
        /// fullscreen and qualityLevel are left as they are.
        /// </summary>
        public void ResetGraphicSettings(out bool hasMainChanges)
        {
            hasMainChanges = false;

            if (antiAliasing != m_defaultParameters["antiAliasing"])
            {
                antiAliasing = m_defaultParameters["antiAliasing"];
                hasMainChanges = true;
            }
            if (volumetricFog != m_defaultParameters["volumetricFog"])
            {
                volumetricFog = m_defaultParameters["volumetricFog"];
                hasMainChanges = true;
            }
            if (ao != m_defaultParameters["ao"])
            {
                ao = m_defaultParameters["ao"];
                hasMainChanges = true;
            }
            if (shadows != m_defaultParameters["shadows"])
            {
                shadows = m_defaultParameters["shadows"];
                hasMainChanges = true;
            }
            if (motionBlur != m_defaultParameters["motionBlur"])
            {
                motionBlur = m_defaultParameters["motionBlur"];
                hasMainChanges = true;
            }
            if (bloom != m_defaultParameters["bloom"])
            {
                bloom = m_defaultParameters["bloom"];
                hasMainChanges = true;
            }
            if (lod != m_defaultParameters["lod"])
            {
                lod = m_defaultParameters["lod"];
                hasMainChanges = true;
            }
            if (textureQuality != m_defaultParameters["textureQuality"])
            {
                textureQuality = m_defaultParameters["textureQuality"];
                hasMainChanges = true;
            }
            if (anisoLevel != m_defaultParameters["anisoLevel"])
            {
                anisoLevel = m_defaultParameters["anisoLevel"];
                hasMainChanges = true;
            }
            if (vSync != m_defaultParameters["vSync"])
            {
                vSync = m_defaultParameters["vSync"];
                hasMainChanges = true;
            }

            // These are assigned without a comparison and never affect hasMainChanges; their
            // setters still skip Save when the value is already the default.
            smokeLevel = m_defaultParameters["smokeLevel"];
            opponentSmokeOpacity = m_defaultParameters["opponentSmokeOpacity"];
            playerSmokeOpacity = m_defaultParameters["playerSmokeOpacity"];
            compressVinyls = m_defaultParameters["compressVinyls"];
            
            // Runs even when nothing differed, so one Save always happens.
            Save();
        }
    }
}
