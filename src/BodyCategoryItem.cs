/*
 * Holds the data for one body-customization category entry, loading its icon sprite when it is
 * built. On click it has the shared context select and navigate to the entry, then moves the
 * camera to the preset named by the target string. A locked entry ignores both single and double
 * clicks.
 */
using UnityEngine;

public class BodyCategoryItem: BaseListItem
{
    private UIBodyCustomizationContext m_context = null;

    public enum CategoryType {
        None,
        Cups,
        Tires,
    }

    public CategoryType type = CategoryType.None;
    public Sprite icon = null;
    public int categoryType;
    public string title;
    public int price = 0;
    public bool locked = false;
    public bool targeting = false;

    public string target = "";
    public bool finalTarget = false;
    public int groupId;

    public BodyCategoryItem(UIBodyCustomizationContext context, string category, string sprite)
    {
        m_context = context;
        target = category;

        if (!string.IsNullOrEmpty(sprite))
        {
            icon = ResourcesWrapper.Load<Sprite>("ui/customization/categories/" + sprite, "customization");
        }
    }

    public override void OnClick()
    {
        // A locked entry stops here, so neither the context nor the camera changes and the base
        // click handling is skipped.
        if (locked)
        {
            return;
        }

        m_context.SelectCategory(this);
        m_context.NavigateCategory(this);
        Singleton<CustomCameraPresets>.instance.CameraTo(target);
        
        base.OnClick();
    }

    public override void OnDoubleClick()
    {
	    if (locked)
	    {
		    return;
	    }
	    
	    base.OnDoubleClick();
    }
}
