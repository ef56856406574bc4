using System;
using System.Collections.Generic;
using Binding;
using DB.Meta;
using GameOverlay;
using UnityEngine;

// A category of the decal picker: its icon and name, the DLC that holds it (locked while not installed),
// and its vinyls as list elements, made on first use and kept until Dispose.
public class VinylCategoryListElementData : BaseIdentifiedListElementData, IComparable, IDisposable
{
    public readonly SpriteProperty icon = new SpriteProperty();
    public readonly StringProperty title = new StringProperty();
    public readonly BoolProperty locked = new BoolProperty();

    private readonly string m_iconName;
    private readonly string m_nameKey;
    private List<VinylListElementData> m_vinyls;

    public int sort { get; set; }

    public DLCCode dlcCode { get; private set; }

    public VinylCategoryListElementData(string iconName, string nameKey, int id, DLCCode dlcCode) : base(id)
    {
        m_iconName = iconName;
        m_nameKey = nameKey;
        this.dlcCode = dlcCode;
        UpdateData();
    }

    // the name in the current language, the icon and the lock of the category's DLC
    public void UpdateData()
    {
        title.value = string.IsNullOrEmpty(m_nameKey) ? string.Empty : LocalizationService.Localize(m_nameKey);
        if (icon.value == null)
        {
            icon.value = VinylMetaProvider.LoadCategorySprite(m_iconName);
        }
        locked.value = dlcCode != DLCCode.None && !GameOverlay.Overlay.instance.IsDLCInstalled(dlcCode);
    }

    // the category's vinyls in their order, with their previews loaded
    public IEnumerable<BaseListElementData> GetVinylsElements()
    {
        if (m_vinyls == null)
        {
            m_vinyls = new List<VinylListElementData>();
            foreach (VinylMeta vinyl in VinylMetaProvider.instance.GetVinyls(id))
            {
                m_vinyls.Add(new VinylListElementData(vinyl));
            }
        }

        var result = new List<BaseListElementData>(m_vinyls.Count);
        foreach (VinylListElementData vinyl in m_vinyls)
        {
            vinyl.LoadResources();
            result.Add(vinyl);
        }
        return result;
    }

    // lets go of the vinyls' previews (they load again with GetVinylsElements)
    public void ReleaseResources()
    {
        if (m_vinyls == null)
        {
            return;
        }
        foreach (VinylListElementData vinyl in m_vinyls)
        {
            vinyl.ReleaseResources();
        }
    }

    public void Dispose()
    {
        ReleaseResources();
        m_vinyls = null;
        icon.value = null;
    }

    public int CompareTo(object obj)
    {
        var other = obj as VinylCategoryListElementData;
        if (other == null)
        {
            return -1;
        }
        return sort != other.sort ? sort.CompareTo(other.sort) : id.CompareTo(other.id);
    }
}
