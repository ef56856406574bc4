/*
 * Keeps the vinyl categories and vinyls in a Unity ScriptableObject asset and answers lookups by
 * id, by category and by name. Id lookups use a dictionary built lazily from vinyls on first use.
 * Category queries store their FindAll results per category id. Neither cache is serialized or
 * cleared when the lists change. Missing entries are logged through GameLog and come back as null,
 * or as an empty list for category queries.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;


namespace DB.Meta
{
    public class VinylsSystemMeta : ScriptableObject
    {
        /// <summary>
        /// Paths of two separate assets, one of them for consoles.
        /// </summary>
        public const string ASSET_PATH = "Assets/Settings/Vinyls/Meta/VinylsSystemMeta.asset";
        public const string ASSET_CONSOLE_PATH = "Assets/Settings/Vinyls/Meta/VinylsSystemMetaConsoles.asset";

        public VinylMetaPlatform vinylMetaPlatformType;

        public enum VinylMetaPlatform
        {
            Steam,
            Consoles,
        }

        public List<VinylCategorysMeta> categorys = new List<VinylCategorysMeta>();
        public List<VinylMeta> vinyls = new List<VinylMeta>();
        
        [NonSerialized]
        private Dictionary<int, List<VinylMeta>> m_cacheCategory = new Dictionary<int, List<VinylMeta>>();
        
        [NonSerialized]
        private Dictionary<int, VinylMeta> m_cacheVinyls = new Dictionary<int, VinylMeta>();

        public VinylCategorysMeta GetCategoryById(int categoryId)
        {
            VinylCategorysMeta res = categorys.Find(x => x.id == categoryId);
            if(res == null) GameLog.Print(AlertLevel.Error, "Vinyls", "VinylCategorysMeta not found categoryId = " + categoryId, null);
            return res;
        }

        public VinylCategorysMeta GetCategoryByVinylId(int vinylId)
        {
            VinylMeta vinylMeta = GetVinylById(vinylId);
            if (vinylMeta == null)
                return null;

            return GetCategoryById(vinylMeta.categoryId);
        }
        
        public List<VinylMeta> GetVinylByName(string name)
        {
            // Case-insensitive substring match on the name part of texturePath, where exact
            // matches win if there are any: with names flame and flame2, the query flame gives
            // only flame, while fla gives both.
            var vinylsByTitle = vinyls.FindAll(vinyl => GetNameFromTexturePath(vinyl).IndexOf(name, StringComparison.OrdinalIgnoreCase) != -1);
            var vinylByFullTitle = vinylsByTitle.FindAll(vinyl => GetNameFromTexturePath(vinyl).Equals(name, StringComparison.OrdinalIgnoreCase));
            
            if (vinylByFullTitle.Count == 0)
                return vinylsByTitle;
            return vinylByFullTitle;
        }

        public string GetNameFromTexturePath(VinylMeta vinylMeta)
        {
            // The name is everything after the first '/'. With no '/', IndexOf returns -1 and the
            // whole path comes back; for a/b/c the result is b/c.
            return vinylMeta.texturePath.Substring(vinylMeta.texturePath.IndexOf('/') + 1);
        }  
        public string GetDirFromTexturePath(VinylMeta vinylMeta)
        { 
            // With no '/' in texturePath, Substring(0, -1) throws ArgumentOutOfRangeException.
            return vinylMeta.texturePath.Substring(0, vinylMeta.texturePath.IndexOf('/'));
        }             
        public VinylMeta GetVinylById(int vinylId)
        {
            // An empty cache triggers a rebuild, so an empty vinyls list rebuilds it on every
            // call.
            if (m_cacheVinyls.Count == 0)
                CacheVinyls();
            VinylMeta res = null;
            if(!m_cacheVinyls.TryGetValue(vinylId, out res)) 
                GameLog.Print(AlertLevel.Warning, "Vinyls", "VinylMeta not found vinylId = " + vinylId, null);
                    
            return res;
        }
        public List<VinylMeta> GetVinylsWithCategory(int categoryId)
        {
            List<VinylMeta> res;
            if (!m_cacheCategory.TryGetValue(categoryId, out res))
            {
                res = vinyls.FindAll(x => x.categoryId == categoryId);
                // FindAll never returns null. Only non-empty results are cached, and the cached
                // list is the same instance handed to callers.
                if(res!=null&& res.Count>0)
                    m_cacheCategory.Add(categoryId, res);   
                else 
                {
                    GameLog.Print(AlertLevel.Warning, "Vinyls", "VinylMeta not found categoryId = " + categoryId, null);
                    res = new List<VinylMeta>();
                }    
            }
            return res;        
        }

        public List<VinylMeta> GetVinylsWithCategory(string categoryName)
        {
            int categoryId = -1;
            // Matches the category by its icon value; when none matches, categoryId stays -1 and
            // vinyls whose categoryId is -1 are returned.
            VinylCategorysMeta category = categorys.Find(x => x.icon == categoryName);
            if (category != null)
                categoryId = category.id;
            
            List<VinylMeta> res = GetVinylsWithCategory(categoryId);
            return res;
        }
        
        private void CacheVinyls()
        {
            m_cacheVinyls.Clear();
            foreach (var vinyl in vinyls)
            {
                // Add throws ArgumentException if two vinyls share an id.
                m_cacheVinyls.Add(vinyl.id, vinyl);    
            }    
        }

    }
}
