using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI.Unlock
{
    // The makers of car parts: the logo shown on a part's tile and the order the parts are sorted in.
    [CreateAssetMenu(fileName = "VendorSpritesAsset", menuName = "Customization/Vendor sprites")]
    public class VendorSpritesAsset : ScriptableObject
    {
        [Serializable]
        public class VendorDesc
        {
            public string vendor;
            public int sortId;
            public Sprite sprite;
        }

        [SerializeField]
        private List<VendorDesc> m_vendors = new List<VendorDesc>();

        // the maker of this name (as parts name it, in any case), or null
        public VendorDesc Find(string vendor)
        {
            if (string.IsNullOrEmpty(vendor))
            {
                return null;
            }
            return m_vendors.Find(desc => desc != null && string.Equals(desc.vendor, vendor, StringComparison.OrdinalIgnoreCase));
        }
    }
}
