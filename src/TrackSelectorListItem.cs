/*
 * Selector row model with four fixed sub-item slots, where a selectionIndex of -1 means none.
 * Out-of-range indexes read as null or are ignored on write. Resource and preview calls pass to
 * each filled slot and skip empty ones.
 */
using UnityEngine;

public class TrackSelectorListItem : BaseListItem
{
    public int selectionIndex = -1;

    public TrackSubItem[] subItems { get; } = new TrackSubItem[4];

    public TrackSubItem GetSelectedSubItem()
    {
        if (selectionIndex < 0 || selectionIndex >= subItems.Length)
        {
            return null;
        }

        return subItems[selectionIndex];
    }

    /// <summary>
    /// An out-of-range index, such as 4 with four slots, is ignored.
    /// </summary>
    public void SetSubItem(int index, TrackSubItem subItem)
    {
        if (index < 0 || index >= subItems.Length)
        {
            return;
        }

        subItems[index] = subItem;
    }

    public void LoadResources()
    {
        foreach (var subItem in subItems)
        {
            subItem?.LoadResources();
        }
    }

    public void UnloadResources()
    {
        foreach (var subItem in subItems)
        {
            subItem?.UnloadResources();
        }
    }

    public void UpdatePreview()
    {
        foreach (var subItem in subItems)
        {
            subItem?.UpdatePreview();
        }
    }

    public override void OnClick()
    {
        base.OnClick();
    }
}
