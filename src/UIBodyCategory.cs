/*
 * Binds a BodyCategoryItem to a UI list cell by copying its fields into bindable properties.
 * Clicks are routed through the input manager's click effect before they reach the item.
 */
using System;
using Binding.Base;
using Binding;
using UnityEngine;
using UnityEngine.UI;
using GameInput;
using Action = System.Action;

public class UIBodyCategory: BaseItemController<BodyCategoryItem>
{
    public Property<Sprite> icon              = new SpriteProperty();
    public Property<int>    categoryType      = new IntProperty();
    public Property<string> title             = new StringProperty();
    public Property<int>    price             = new IntProperty();
    public Property<bool>   locked            = new BoolProperty();
    public Property<bool>   targeting         = new BoolProperty(false);

    public Action selectAction;
    
    private Image m_buttonImage;

    protected override void Awake()
    {
        base.Awake();
        Button button = GetComponentInChildren<Button>(true);
        
        if (button != null)
        {
            m_buttonImage = button.image;
        }
    }

    public override void SetItem(BodyCategoryItem newItem)
    {
        // A null item or the current item is ignored. Otherwise the properties are filled before
        // base.SetItem is called.
        if (newItem == null || item == newItem)
        {
            return;
        }

        icon.value = newItem.icon;
        categoryType.value = newItem.categoryType;
        title.value = newItem.title;
        price.value = newItem.price;
        locked.value = newItem.locked;
        targeting.value = newItem.targeting;
        
        base.SetItem(newItem);
    }
    
    public override void OnClick() {
        if (m_item != null)
        {
            // Clicks are forwarded to the item's own OnClick, which applies its locked check. With
            // no item, nothing happens.
            InputManager.instance.PlayClickEffect(null, m_item.OnClick);
        }
    }
    
    public override void OnDoubleClick()
    {
	    // Unlike OnClick, this passes the base handler and has no null-item check here.
	    InputManager.instance.PlayClickEffect(null, base.OnDoubleClick);
    }
}
