/*
 * Builds a scrolling patch-notes panel from every localization key that starts with the patchnote
 * prefix, and decides at startup whether the panel should be shown. A static check compares the
 * running version with the one stored in global prefs and records the newer one. On first
 * activation the keys are sorted by their number, filtered, and wrapped as key/postfix pairs. They
 * then become text or image children of the content transform, and each one is kept in an object
 * pool. A non-empty pool stops later activations from rebuilding, and sprites loaded for images
 * are tracked so they can be unloaded along with the pool.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

using UI;
using GameInput;
using Binding;
using Binding.Base;

public class UIPatchNotesContext : BaseBindingBehaviourTarget
{
    [SerializeField] Transform m_contentTransform;
    [SerializeField] TextMeshProUGUI m_textPrefab;
    [SerializeField] Transform m_spritePrefab;
    [SerializeField] Scrollbar m_scroll;
    /// <summary>
    /// Every patch-note key begins with this text; GetNumber strips exactly this many characters
    /// before reading the ordering number.
    /// </summary>
    private const string PREFIX = "patchnote";
    private const string IMAGE_POSTFIX = "image";
    private const string SPACE_POSTFIX = "space";
    private const string HEADER_POSTFIX = "header";
    private const string TITLE_POSTFIX = "title";
    private const string STEAM_POSTFIX = "steam";
    private const string XBOX_POSTFIX = "xbox";
    private const string PS4_POSTFIX = "ps4";
    private const string SWITCH_POSTFIX = "switch";
    private const string EXCLUDE_POSTFIX_SWITCH = "noswitch";
    private const string EXCLUDE_POSTFIX_STEAM = "nosteam";
    private const string EXCLUDE_POSTFIX_XBOX = "noxbox";
    private const string EXCLUDE_POSTFIX_PS4 = "nops4";

    /// <summary>
    /// Pairs a localization key with the segment after its first underscore. Instances compare by
    /// reference, so the set never merges two items.
    /// </summary>
    private class PatchNoteItem
    {   
        public string key; 
        public string postfix;
        public PatchNoteItem(string _key, string _postfix){
            key = _key;
            postfix = _postfix;
        }
    }
    private HashSet<PatchNoteItem> m_patchNoteItems = new HashSet<PatchNoteItem>(); 

    public readonly Property<string> m_titleText = new StringProperty();

    /// <summary>
    /// Resources folder prefix for image sprites; CreateImagePrefab appends the last underscore
    /// segment of an image key.
    /// </summary>
    private static readonly string ImagesRoute = "PatchNotes/";

    /// <summary>
    /// Every spawned text and image object. OnActivate treats a non-empty list as content that is
    /// already built.
    /// </summary>
    private List<GameObject> m_objectPool = new List<GameObject>();
    /// <summary>
    /// Sprites from successful image loads, kept so ClearObjectLists can unload them.
    /// </summary>
    private List<Sprite> m_sprites = new List<Sprite>();
    
    enum FormatType
    {
        Header,
        Space,
        Image,
        Text
    }

    public static bool enteredInGame = false;
    /// <summary>
    /// Returns false when no prefixed key exists. On a first run with no stored version it stores
    /// the current string and returns true. Otherwise it returns true only when the current number
    /// is greater than the stored one, e.g. 105 against 104, and stores the new string; an equal or
    /// lower version returns false and leaves the stored value unchanged.
    /// </summary>
    public static bool CheckVersionAndShowPatchNote()
    {
        int currentVersion = GameVersion.version;

        if(!CheckPatchNoteLocalization())
        {
            return false;
        }
        
        string gameVersionAsString = GameVersion.versionAsString;
        PrefsModels.GlobalModel globals = DI.DependencyInjector.Resolve<GamePrefs>().globals;
        string lastGameVersionAsString = globals.lastGameVersion;
        if (lastGameVersionAsString == string.Empty)
        {
            globals.lastGameVersion = gameVersionAsString;
            return true;
        }
        
        int lastVersion = GameVersion.ParseVersion(lastGameVersionAsString);
        if (CompareVersions(currentVersion, lastVersion))
        {
            globals.lastGameVersion = gameVersionAsString;
            return true;
        }

        return false;
    }

    private static bool CompareVersions(int currentVersion, int lastVersion)
    {
        if (currentVersion > lastVersion)
        {
            return true;
        }

        return false;
    }
    
    public static bool CheckPatchNoteLocalization()
    {
        List<string> keys = LocalizationService.GetAllKeysWithPrefix(PREFIX);
        if (keys.Count <= 0)
        {
            return false;
        }

        return true;
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        // Every activation starts at scrollbar value 1, even when existing content is reused.
        m_scroll.value = 1;
        BringForwardByDepth();
        // Content is built once; later activations keep the pooled objects and the title that is
        // already set.
        if (m_objectPool.Count == 0)
        {
            GetCurrentPatchKeys();
            FillingPatchNote();
            
        }
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
    }
    /// <summary>
    /// Unloads every tracked sprite, then destroys pooled objects starting from the end, so
    /// removing an entry does not shift the ones still to be visited.
    /// </summary>
    private void ClearObjectLists()
    {
        foreach (var _sprtie in m_sprites)
        {
            ResourcesWrapper.UnloadAsset(_sprtie);
        }
        m_sprites.Clear();
        for (int i = m_objectPool.Count - 1; i >= 0; i--)
        {
            Destroy(m_objectPool[i]);
            m_objectPool.Remove(m_objectPool[i]);
        }
    }

    private void GetCurrentPatchKeys()
    {
        List<string> keys = LocalizationService.GetAllKeysWithPrefix(PREFIX);
        // Orders keys by the number after the prefix, so patchnote2_header comes before
        // patchnote10; keys with the same number compare as equal.
        keys.Sort((string lhs, string rhs) => Comparer(lhs, rhs));
        foreach (var key in keys)
        {
            if (!NeedExcludeKey(key))
            {
                AddPatchNoteItemInArray(key);
            }
        }
    }

    /// <summary>
    /// Only the steam exclusion postfix is checked. A key such as patchnote8_nosteam is dropped,
    /// while keys containing noxbox, nops4 or noswitch pass through.
    /// </summary>
    private bool NeedExcludeKey(string key)
    {
        string platformExcludePostfix = string.Empty;
        platformExcludePostfix = EXCLUDE_POSTFIX_STEAM;
        
        return !string.IsNullOrEmpty(platformExcludePostfix) && key.Contains(platformExcludePostfix);
    }
    /// <summary>
    /// The postfix is the segment between the first and second underscore: patchnote3_steam_header
    /// gives steam, patchnote12_header gives header, and a key with no underscore gives an empty
    /// postfix.
    /// </summary>
    private void AddPatchNoteItemInArray(string key)
    {
        int startIndex = key.IndexOf("_");
        var postfix = string.Empty;
        if (startIndex != -1)
        {
            postfix = key.Substring(startIndex+1);
            startIndex = postfix.IndexOf("_");
            if (startIndex != -1)
            {
                postfix = postfix.Substring(0, startIndex);
            }
        }
        m_patchNoteItems.Add(new PatchNoteItem(key, postfix));
        
    }

    /// <summary>
    /// Maps each item's postfix to a format. A title only sets the bound title text and creates
    /// nothing; an empty or unknown postfix becomes a bullet text line.
    /// </summary>
    private void FillingPatchNote()
    {
        
        FormatType type = FormatType.Space;
        string text = string.Empty;
        
        foreach(var itemKey in m_patchNoteItems)
        {
            string postfix = itemKey.postfix;
            string key = itemKey.key;

            if (postfix == TITLE_POSTFIX)
            {
                m_titleText.value = GetLocalizedTextFromNewKey(key);
                continue;
            }
            if (postfix == HEADER_POSTFIX)
            {
                type = FormatType.Header;
                text = GetLocalizedTextFromNewKey(key);
            }
            
            else if (postfix == IMAGE_POSTFIX)
            {
                type = FormatType.Image;
                // Image items pass the raw key on; CreatePrefabOfType takes the sprite name from
                // it.
                text = key;
            }
            else if (postfix == SPACE_POSTFIX)
            {
                type = FormatType.Space;
                text = key;
            }
            else if (postfix == STEAM_POSTFIX || postfix == SWITCH_POSTFIX || postfix == PS4_POSTFIX || postfix == XBOX_POSTFIX)
            {
                // A platform key with anything after the platform name becomes a header, e.g.
                // patchnote3_steam_header, while patchnote4_steam becomes a plain line.
                if (CheckPlatformHeader(key, postfix))
                {
                    type = FormatType.Header;
                }
                else
                {
                    type = FormatType.Text;
                }

                // GetCurrentPlatformPostfix returns these four postfixes unchanged, so only steam
                // entries reach the text lookup; xbox, ps4 and switch entries are skipped.
                if (GetCurrentPlatformPostfix(postfix) != STEAM_POSTFIX)
                {
                    continue;
                }
                
                text = GetLocalizedTextFromNewKey(key);
            }
            else
            {
                type = FormatType.Text;
                text = GetLocalizedTextFromNewKey(key);
            }
            CreatePrefabOfType(type, text);
        }

    }

    private string GetCurrentPlatformPostfix(string platformPostfix)
    {
        switch (platformPostfix)
        {
            case STEAM_POSTFIX:
                return STEAM_POSTFIX;
            case XBOX_POSTFIX:
                return XBOX_POSTFIX;
            case PS4_POSTFIX:
                return PS4_POSTFIX;
            case SWITCH_POSTFIX:
                return SWITCH_POSTFIX;
        }
        return STEAM_POSTFIX;
    }

    /// <summary>
    /// Finds the first occurrence of the postfix in the whole key and reports whether any
    /// characters follow it.
    /// </summary>
    private bool CheckPlatformHeader(string key, string postfix)
    {
        string headerPostfix = string.Empty;
        int postfixIndex = key.IndexOf(postfix);
        if (postfixIndex !=  -1)
        {
            headerPostfix = key.Substring(postfixIndex + postfix.Length);
        }
        return (headerPostfix != string.Empty);
    }

    private string GetLocalizedTextFromNewKey(string key)
    {

        return new LocalizationKeys.Key(key).Localized();
    }

    private void CreatePrefabOfType(FormatType type, string text)
    {
        switch(type)
        {
            case FormatType.Header: 
            case FormatType.Text: 
                CreateTextPrefab(type, text); 
                break;
            case FormatType.Image:
                // The sprite name is the text after the last underscore, so
                // patchnote7_image_banner loads PatchNotes/banner.
                int index = text.LastIndexOf("_");
                string name = text.Substring(index+1);
                CreateImagePrefab(name);
                break;
            case FormatType.Space: 
                CreateTextPrefab(type, string.Empty);
                break;
        }
    }
    
    /// <summary>
    /// Wraps the text in TextMesh Pro rich-text tags: headers at size 22 in bold, body text as an
    /// indented dash bullet, and a space item as a single line break whatever text is passed.
    /// </summary>
    private void CreateTextPrefab(FormatType type, string text)
    {
        //  Create TextMeshProUGUI Component
        TextMeshProUGUI prefab = Instantiate(m_textPrefab, m_contentTransform);
        switch(type)
        {
            case FormatType.Header:
                text = "<size=22><b>" + text + "</b></size>";
                break;
            case FormatType.Space:
                text = "\n";
                break;
            case FormatType.Text:
                text = "<indent=2%>-</indent><indent=5%>"+ text + "</indent>";
                break;
        }
        prefab.text = text;
        m_objectPool.Add(prefab.gameObject);
    }

    private void CreateImagePrefab(string spriteName)
    {
        // The placeholder is instantiated immediately, so it keeps its place among the siblings
        // created before and after it; the sprite arrives later.
        Transform spritePrefab = Instantiate(m_spritePrefab, m_contentTransform);
        ResourcesWrapper.LoadAsync<Sprite>(ImagesRoute + spriteName, sprite =>
        {
            spritePrefab.GetComponentInChildren<Image>().sprite = sprite;
            // A failed load destroys the placeholder. Only loaded sprites and their objects are
            // recorded, so image entries join the pool only after the callback has run.
            if (sprite != null)
            {
                m_sprites.Add(sprite);
                m_objectPool.Add(spritePrefab.gameObject);
                return;
            }
            Destroy(spritePrefab.gameObject);
        }, "");
    }
    
    
    private int Comparer(string lhs, string rhs)
    {
        int lhsInt = GetNumber(lhs);
        int rhsInt = GetNumber(rhs);
        
        if (lhsInt < rhsInt)
        {
            return -1;
        }
        
        if (lhsInt > rhsInt)
        {
            return 1;
        }

        return 0;
    }
    
    
    /// <summary>
    /// Drops the prefix and reads the digits up to the first underscore, so patchnote12_header
    /// gives 12. int.Parse throws a FormatException if that part is not a number.
    /// </summary>
    private int GetNumber(string text)
    {
        text = text.Substring(PREFIX.Length);
        
        int separatorIndex = text.IndexOf("_");
        if(separatorIndex != -1 )
        {
            text = text.Substring(0, separatorIndex);
        }
        
        return int.Parse(text);
    }
    
    
    
    //  Input

    [GameHotkey(ActionType.NavUp, false, true)]
    public void NavUp()
    {
        // Scrolls by half the handle size and clamps to 0..1. For example, value 0.8 with size 0.3
        // becomes 0.95, and NavDown would give 0.65.
        m_scroll.value = Mathf.Clamp01(m_scroll.value + m_scroll.size / 2f);
    }

    [GameHotkey(ActionType.NavDown, false, true)]
    public void NavDown()
    {
        m_scroll.value = Mathf.Clamp01(m_scroll.value - m_scroll.size / 2f);
    }
    
    [GameHotkey(ActionType.NavLeft, false, true)]
    public void NavLeft()
    {
        // A left press is passed to the main menu context, when one is returned, as a failed
        // navigation move.
        var menu = owner.Get<UIMainMenuContext>();
        if(menu != null)
            menu.OnFailedMoveByNavigation(NavigateDirection.Left);
    }
}
