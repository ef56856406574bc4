using System.Collections.Generic;
using DB.Meta;
using UnityEngine;

// The vinyl editor's data: the categories and vinyls (read from Resources/DB/Vinyls, a JSON form of
// VinylsSystemMeta) and the art of vinyls and categories.
public class VinylMetaProvider : Singleton<VinylMetaProvider>
{
    public const string META_PATH = "DB/Vinyls";
    public const string PREVIEWS_PATH = "Vinyls/Previews/";
    public const string CATEGORY_ICONS_PATH = "Vinyls/Categories/";

    private static readonly Dictionary<string, Texture> m_previews = new Dictionary<string, Texture>();
    private static readonly Dictionary<string, Sprite> m_categorySprites = new Dictionary<string, Sprite>();

    private VinylsSystemMeta m_meta;

    public VinylsSystemMeta meta
    {
        get
        {
            if (m_meta == null)
            {
                m_meta = LoadMeta();
            }
            return m_meta;
        }
    }

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    // the categories in their order
    public List<VinylCategorysMeta> GetCategorys()
    {
        var result = new List<VinylCategorysMeta>(meta.categorys);
        result.Sort((a, b) => a.sort != b.sort ? a.sort.CompareTo(b.sort) : a.id.CompareTo(b.id));
        return result;
    }

    // the vinyls of a category in their order
    public List<VinylMeta> GetVinyls(int categoryId)
    {
        var result = new List<VinylMeta>(meta.GetVinylsWithCategory(categoryId));
        result.Sort((a, b) => a.sort != b.sort ? a.sort.CompareTo(b.sort) : a.id.CompareTo(b.id));
        return result;
    }

    public static Texture LoadPreviewTexture(string texturePath)
    {
        if (string.IsNullOrEmpty(texturePath))
        {
            return null;
        }
        if (!m_previews.TryGetValue(texturePath, out Texture texture) || texture == null)
        {
            texture = Resources.Load<Texture2D>(PREVIEWS_PATH + texturePath);
            m_previews[texturePath] = texture;
        }
        return texture;
    }

    public static Sprite LoadCategorySprite(string icon)
    {
        if (string.IsNullOrEmpty(icon))
        {
            return null;
        }
        if (!m_categorySprites.TryGetValue(icon, out Sprite sprite) || sprite == null)
        {
            sprite = Resources.Load<Sprite>(CATEGORY_ICONS_PATH + icon);
            m_categorySprites[icon] = sprite;
        }
        return sprite;
    }

    private static VinylsSystemMeta LoadMeta()
    {
        VinylsSystemMeta result = ScriptableObject.CreateInstance<VinylsSystemMeta>();
        result.name = "VinylsSystemMeta";

        TextAsset text = Resources.Load<TextAsset>(META_PATH);
        if (text == null)
        {
            GameLog.Print(AlertLevel.Error, "Vinyls", "Vinyl data not found: Resources/" + META_PATH);
            return result;
        }

        SimpleJSON.JSON.Parse(text.text, result, false);
        GameLog.Print(AlertLevel.Notify, "Vinyls", "Vinyls loaded: " + result.categorys.Count + " categories, " + result.vinyls.Count + " vinyls");
        return result;
    }
}
