/*
 * Row controller for a track selector line that holds several sub-items. It finds its
 * TrackSubItemController children once. In SetItem it passes each child the sub-item at the same
 * index, or null when the row is cleared, together with the row's selection index.
 */
using Binding;
using Binding.Base;
using UnityEngine;

/// <summary>
/// Сделан представлением так как Property не имеет подписки на изменение дочернего поля
/// </summary>
public class TrackSelectorItemController : BaseItemController<TrackSelectorListItem>
{
    public readonly Property<int> selectionIndex = new IntProperty(-1);

    private TrackSelectorListItem m_listItem;
    private TrackSubItemController[] m_subItemsControllers;

    protected override void Initialize()
    {
        base.Initialize();

        InitSubItemsControllersIfNeed();
    }

    private void InitSubItemsControllersIfNeed()
    {
        if (m_subItemsControllers == null)
        {
            // Looked up once and cached, from Initialize or the first SetItem, whichever runs
            // first; children added later are not found.
            m_subItemsControllers = GetComponentsInChildren<TrackSubItemController>();
        }
    }
    public override void OnClick()
    {
        m_listItem?.OnClick();

        base.OnClick();
    }

    public override void SetItem(TrackSelectorListItem listItem)
    {
        InitSubItemsControllersIfNeed();

        m_listItem = listItem;
        if (m_listItem != null)
        {
            selectionIndex.value = m_listItem.selectionIndex;

            if (m_subItemsControllers != null)
            {
                // Child i receives subItems[i], so the row must not have more children than the
                // list item's four slots.
                for (var index = 0; index < m_subItemsControllers.Length; index++)
                {
                    m_subItemsControllers[index]?.SetItem(m_listItem.subItems[index]);
                }
            }
        }
        else
        {
            // -1 marks no selection.
            selectionIndex.value = -1;
            if (m_subItemsControllers != null)
            {
                foreach (var ctrl in m_subItemsControllers)
                {
                    ctrl?.SetItem(null);
                }
            }
        }

        base.SetItem(listItem);
    }
}
