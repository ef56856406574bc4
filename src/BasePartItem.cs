/*
 * Holds the data for one car part choice in body customization: display fields, lock state and
 * price. Clicking selects the item and applying applies it, both through the shared customization
 * context.
 */
using Customization;
using UnityEngine;

public class BasePartItem : BaseListItem
{
    protected UIBodyCustomizationContext m_context;

    public Customization.CarPart part { get; protected set; }
    public string icon;
    public Sprite asset;
    public string title;

    private bool m_locked;
    public bool locked
    {
        get { return m_locked; }
        set
        {
            m_locked = value;
            // Marking the item dirty makes UIBodyPart.SetItem refresh its cell even when that cell
            // already shows this item.
            isDirty = true;
        }
    }

    public bool isModPart;
    public bool selected;

    private int m_price;
    public int price
    {
        get { return m_price; }
        set
        {
            m_price = value;
            // A price of 0 gives empty price text, so free parts show no number.
            formattedPrice = value == 0 ? string.Empty : UIUtils.DigitsWithSeparate(value);
        }
    }
    public string formattedPrice { get; private set; }

    /// <summary>
    /// Starts true, so the first SetItem call always fills the cell.
    /// </summary>
    public bool isDirty = true;

    protected BasePartItem(UIBodyCustomizationContext context)
    {
        m_context = context;
    }

    public override void OnClick()
    {
        m_context.OnSelectBodyPart(this);
    }

    public virtual void OnApply()
    {
        m_context.OnApplyBodyPart(this);
    }
}
