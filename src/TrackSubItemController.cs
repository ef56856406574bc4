/*
 * Binds one track sub-item to a set of view properties and forwards click and double-click events
 * to it. SetItem links the two both ways: it clears the previous sub-item's back reference, points
 * the new one at this controller, shows the element only when a sub-item is present, and then
 * copies the sub-item's fields through UpdateItem. UpdateItem can be called again later to refresh
 * the bound values.
 */
using Binding;
using Binding.Base;

public class TrackSubItemController : BaseBindingBehaviourTarget
{
    public Property<UnityEngine.Sprite> iconMap = new SpriteProperty();
    public Property<string> nameMap = new StringProperty();
    public Property<string> dlcName = new StringProperty();
    public Property<UnityEngine.Sprite> cupSprite = new SpriteProperty();
    public Property<string> goldLimit = new StringProperty();
    public Property<string> silverLimit = new StringProperty();
    public Property<string> bronzeLimit = new StringProperty();
    public Property<string> bestResult = new StringProperty();
    public Property<int> coinsValue = new IntProperty();
    public Property<bool> locked = new BoolProperty();
    public Property<bool> lockedByDLC = new BoolProperty();
    public Property<bool> lockedByLevel = new BoolProperty();
    public Property<string> text = new StringProperty();
    public Property<int> cupIndex = new IntProperty();
    public Property<bool> visibleElement = new BoolProperty();
    public Property<bool> isReverse = new BoolProperty();
    public Property<bool> isCompleteEvent = new BoolProperty();

    private TrackSubItem m_subItem;

    public void OnClick()
    {
        // With no sub-item bound, clicks do nothing.
        if (m_subItem != null)
        {
            m_subItem.OnClick();
        }
    }

    public void OnDoubleClick()
    {
        if (m_subItem != null)
        {
            m_subItem.OnDoubleClick();
        }
    }
    
    public void SetItem(TrackSubItem listItem)
    {
        // Detaching the previous sub-item stops it from still referring to this controller after
        // the switch.
        if (m_subItem != null)
        {
            m_subItem.trackSubItemController = null;
        }
        m_subItem = listItem;
        if (m_subItem != null)
        {
            m_subItem.trackSubItemController = this;
        }
        // Set before UpdateItem because UpdateItem reads it. With a null item the other properties
        // keep their old values, and only the visibility flag hides them.
        visibleElement.value = listItem != null;
        UpdateItem();
    }
    
    
    public void UpdateItem()
    {
        // Nothing is copied when the element is hidden or unbound, so UpdateItem is then a no-op.
        if (m_subItem != null && visibleElement.value)
        {
            isCompleteEvent.value = m_subItem.isCompleteEvent;
            dlcName.value = m_subItem.dlcName;
            iconMap.value = m_subItem.GetIcon();
            nameMap.value = m_subItem.name;
            goldLimit.value = m_subItem.goldLimit;
            silverLimit.value = m_subItem.silverLimit;
            bronzeLimit.value = m_subItem.bronzeLimit;
            bestResult.value = m_subItem.bestResult;
            lockedByLevel.value = m_subItem.isLockedByLevel;
            lockedByDLC.value = m_subItem.isLockedByDLC;
            locked.value = m_subItem.locked;
            coinsValue.value = m_subItem.coinsValue;
            text.value = m_subItem.text;
            cupIndex.value = m_subItem.cupIndex;
            isReverse.value = m_subItem.isReverse;
        }
    }
}
