/*
 * Holds serialized lookup tables relating tracks, light scenes, light variants and reflection
 * probe positions, and answers queries on them by linear search. Variant IDs listed per track
 * resolve to names through the variant table. The random picker remembers the last ID per track,
 * so back-to-back picks differ when a track has more than one variant. Scene names map to light
 * scene names, which can take a night suffix, and light scenes map to a default variant. A failed
 * lookup returns an empty string, false or Vector3.zero, except the random picker, which falls
 * back to the track name.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class LightVariants
{
    /// <summary>
    /// Matched against the IDs listed in TrackLightVariants.lightVariants.
    /// </summary>
    public int id;
    /// <summary>
    /// Returned as the preset name that LightVariantController loads.
    /// </summary>
    public string variantName;
    /// <summary>
    /// Display text, found by variantName in GetVisibleNameForLightPreset.
    /// </summary>
    public string visibleName;
}

[Serializable]
public class TrackLightVariants
{
    public string track;
    /// <summary>
    /// IDs of LightVariants entries available for this track.
    /// </summary>
    public int[] lightVariants;
}

[Serializable]
public class TrackSceneProbePosition
{
    public string scene;
    public Vector3 probePosition;
}

[Serializable]
public class TrackSceneToLightScene
{
    public string scene;
    /// <summary>
    /// Either scene or sceneName can match in GetLightSceneNameOfScene.
    /// </summary>
    public string sceneName;
    public string lightScene;
}

[Serializable]
public class DefaultVariantForLightScene
{
    public string lightScene;
    public string lightVariant;
}

public class TrackLightVariantsBase : ScriptableSingleton<TrackLightVariantsBase>
{
    [SerializeField]
    private LightVariants[] m_lightVariants;
    [SerializeField]
    private TrackLightVariants[] m_trackLightVariants;
    [SerializeField]
    private TrackSceneProbePosition[] m_reflectionPosition;
    [SerializeField]
    private TrackSceneToLightScene[] m_sceneToLightScenes;
    [SerializeField]
    private DefaultVariantForLightScene[] m_defaultVariantForLightScenes;

    /// <summary>
    /// Last picked variant ID per track, kept in memory only.
    /// </summary>
    private Dictionary<string, int> m_previousLightVariants = new Dictionary<string, int>();

    private const string NIGHT_POSTFIX = "_night";

    public string GetLightVariantForScene(string track)
    {
        string result = null;

        foreach (var trackLightVariant in m_trackLightVariants)
        {
            if (trackLightVariant.track == track)
            {
                var variants = trackLightVariant.lightVariants;

                if (variants == null || variants.Length == 0)
                {
                    break;
                }

                // Random.Range with ints excludes the upper bound, so any index of variants can
                // come out.
                var variantID = variants[UnityEngine.Random.Range(0, variants.Length)];

                if (!m_previousLightVariants.ContainsKey(track))
                {
                    m_previousLightVariants[track] = variantID;
                }
                else
                {
                    // Rerolls until the pick differs from the last one; a single variant is kept
                    // as is. Example: with variants {3, 5} and a last pick of 3, the result is 5.
                    if (variants.Length > 1)
                    {
                        while (m_previousLightVariants[track] == variantID)
                        {
                            variantID = variants[UnityEngine.Random.Range(0, variants.Length)];
                        }
                    }
                    m_previousLightVariants[track] = variantID;
                }

                result = GetLightVariantByID(variantID);
                break;
            }
        }

        // A track with no entry or no variants returns its own name; an ID missing from the
        // variant table gives an empty string instead.
        return result ?? track;
    }

    /// <summary>
    /// Maps every ID of the first matching track entry to its variant name, giving an empty array
    /// when there is none.
    /// </summary>
    public string[] GetAllLightVariantForScene(string track)
    {
        var result = new List<string>();
        foreach(var trackLightVariant in m_trackLightVariants)
        {
            if(trackLightVariant.track == track)
            {
                var variants = trackLightVariant.lightVariants;
                if (variants == null || variants.Length == 0)
                {
                    break;
                }

                foreach (var v in variants)
                {
                    result.Add(GetLightVariantByID(v));
                }

                break;
            }
        }

        return result.ToArray();
    }

    public string GetLightSceneNameOfScene(string sceneName)
    {
        foreach (var lightScene in m_sceneToLightScenes)
        {
            // The first entry matching either name wins.
            if (lightScene.scene == sceneName || lightScene.sceneName == sceneName)
            {
                return lightScene.lightScene;
            }
        }

        //  Мы должны всегда найти световую сцену
        return string.Empty;
    }

    public string GetVisibleNameForLightPreset(string variantName)
    {
        foreach (var variant in m_lightVariants)
        {
            if (variant.variantName == variantName)
            {
                return variant.visibleName;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Only the first entry for the light scene is compared, and a light scene with no entry gives
    /// false.
    /// </summary>
    public bool IsDefaultPresetForLightScene(string lightSceneName, string lightPreset)
    {
        foreach (var variant in m_defaultVariantForLightScenes)
        {
            if (variant.lightScene == lightSceneName)
            {
                return variant.lightVariant == lightPreset;
            }
        }

        return false;
    }

    public string GetDefaultPresetForLightScene(string lightSceneName)
    {
        foreach (var variant in m_defaultVariantForLightScenes)
        {
            if (variant.lightScene == lightSceneName)
            {
                return variant.lightVariant;
            }
        }

        return string.Empty;
    }

    public Vector3 GetProbePositionOnTrack(string track)
    {
        foreach (var trackPosition in m_reflectionPosition)
        {
            if (trackPosition.scene == track)
            {
                return trackPosition.probePosition;
            }
        }

        return Vector3.zero;
    }

    private string GetLightVariantByID(int id)
    {
        foreach (var variant in m_lightVariants)
        {
            if (variant.id == id)
            {
                return variant.variantName;
            }
        }

        return string.Empty;
    }

    public string GetSceneName(string trackScene, bool isNightMode)
    {
        // Example: a scene mapped to "city" in night mode gives "city_night"; an unmapped scene in
        // night mode gives "_night".
        return GetLightSceneNameOfScene(trackScene) + (isNightMode ? NIGHT_POSTFIX : string.Empty);
    }
}
