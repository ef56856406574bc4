/*
 * Lists the axes of a Rewired controller as rows for choosing one. AxisListItem holds a row's data
 * and a reference back to the UISelectAxisContext that made it. AxisItemController copies an item
 * into bound properties and a slider. A click goes from the controller to the item and then to the
 * context's SelectAxis.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class AxisInputList : ListView<AxisListItem, AxisItemController>
{
}

public class AxisItemController : BaseItemController<AxisListItem>
{
    public Binding.Base.Property<string> number = new Binding.StringProperty();
    public Binding.Base.Property<string> title = new Binding.StringProperty();
    public Binding.Base.Property<int> currentAxis = new Binding.IntProperty();
    public Binding.Base.Property<float> currentNormalizedAxis = new Binding.FloatProperty();
    public Slider slider;

    private AxisListItem m_prevItem = null;

    /// <summary>
    /// Mouse axes get a ±10 slider range and other devices ±1, so the live axis value fits the
    /// slider.
    /// </summary>
    protected void InitSlider()
    {
        if (slider != null && item != null)
        {
            if (item.device.type == ControllerType.Mouse)
            {
                slider.minValue = -10f;
                slider.maxValue = 10f;
            }
            else
            {
                slider.minValue = -1f;
                slider.maxValue = 1f;
            }
        }
    }


    public override void OnClick()
    {
        base.OnClick();

        if (m_item != null)
        {
            m_item.SelectAxis();
        }
    }

    public override void SetItem(AxisListItem listItem)
    {
        base.SetItem(listItem);

        // The slider range is reset only when a different item is bound, not on every refresh of
        // the same item.
        if (m_prevItem != item)
        {
            m_prevItem = item;
            InitSlider();
        }

        if (listItem != null)
        {
            number.value = listItem.number;
            title.value = listItem.title;
            currentAxis.value = listItem.currentAxis;
            currentNormalizedAxis.value = listItem.currentNormalizedAxis;
            // The slider position mirrors the item's normalized axis value within the range set by
            // InitSlider.
            slider.value = listItem.currentNormalizedAxis;
        }
    }
}

public class AxisListItem : BaseListItem
{
    private UISelectAxisContext m_context;

    public string number;
    public string title;
    public int currentAxis;
    public float currentNormalizedAxis;

    public Rewired.Controller device;
    public Rewired.Controller.Axis axis;

    /// <summary>
    /// Row size is fixed at 1280 by 52 for the list layout; currentAxis and currentNormalizedAxis
    /// start at defaults until assigned.
    /// </summary>
    public AxisListItem(UISelectAxisContext context, string number, string title, Rewired.Controller.Axis axis, Rewired.Controller device)
    {
        m_context = context;
        this.axis = axis;
        this.device = device;
        this.number = number;
        this.title = title;
        width = 1280f;
        height = 52f;
    }

    public void SelectAxis()
    {
        // Without a context, selecting does nothing.
        if (m_context != null)
        {
            m_context.SelectAxis(this);
        }
    }
}
