/*
 * Binds one BasePartItem to a list cell. SetItem copies the item's title, lock state, price text,
 * description and DLC flag into bound properties, and loads its icon sprite asynchronously,
 * caching the sprite in the item's asset field. A click selects the item through its context, and
 * applying runs through the input manager's click effect. The load callbacks check that the cell
 * still shows the same item, because a cell can get a new item before loading ends.
 */
using Binding;
using Binding.Base;
using UnityEngine;
using UnityEngine.UI;

public class UIBodyPart : BaseItemController<BasePartItem>
{
    public Property<Sprite> icon = new SpriteProperty();
    public Property<string> title = new StringProperty();
    public Property<bool> locked = new BoolProperty();
    public Property<string> price = new StringProperty();
    public Property<string> description = new StringProperty();
    public BoolProperty freeDlc = new BoolProperty();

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

    public override void OnClick()
    {
        if (m_item != null)
        {
            GameInput.InputManager.PlayClickSound();
            m_item.OnClick();
        }
    }

    public void OnApply()
    {
        if (m_item != null)
        {
            // OnApply is passed as the click effect's callback, so the part is applied through
            // that callback rather than directly here.
            GameInput.InputManager.instance.PlayClickEffect(null, m_item.OnApply);
        }
    }

    private void LoadPartTypeSprite(BasePartItem newItem)
    {
        var partType = UIBodyCustomizationContext.GetSpriteName(newItem.part.type);
        ResourcesWrapper.LoadAsync<Sprite>("ui/customization/categories/" + partType,
            sprite =>
            {
                // Drops the sprite if the cell was given another item while it was loading.
                if (icon != null && newItem == item && newItem != null)
                {
                    item.asset = sprite;
                    icon.value = sprite;
                }
            }, "customization");
    }

    public override void SetItem(BasePartItem newItem)
    {
        if (newItem != null)
        {
            // Work is skipped when the same item is set again and it is not dirty; changing locked
            // marks it dirty.
            if (item != newItem || newItem.isDirty)
            {
                newItem.isDirty = false;
                if (newItem.asset == null)
                {
                    // Rim icons load from their own path under ui/customization. Other parts get
                    // the category sprite for their part type.
                    if (!string.IsNullOrEmpty(newItem.icon) && newItem.icon.Contains("/rims/"))
                    {
                        // Clears the old item's sprite so it does not show while the rim icon
                        // loads.
                        icon.value = null;
                        ResourcesWrapper.LoadAsync<Sprite>("ui/customization/" + newItem.icon,
                            sprite =>
                            {
                                if (item != null && newItem == item)
                                {
                                    if (sprite)
                                    {
                                        newItem.asset = sprite;
                                        icon.value = newItem.asset;
                                    }
                                    else
                                    {
                                        // If the rim sprite is missing, the cell falls back to the
                                        // sprite for the part type.
                                        LoadPartTypeSprite(newItem);
                                    }
                                }
                            }, "customization");
                    }
                    else
                    {
                        LoadPartTypeSprite(newItem);
                    }
                }
                else
                {
                    // The sprite cached from an earlier load is reused, with no new load.
                    icon.value = newItem.asset;
                }

                title.value = newItem.title;
                locked.value = newItem.locked;
                price.value = newItem.formattedPrice;
                description.value = newItem.part.description;

                freeDlc.value = CheckCanShowFreeDLC(newItem.part.DLCCode);

                base.SetItem(newItem);
            }
        }
    }

    private bool CheckCanShowFreeDLC(GameOverlay.DLCCode dlcCode)
    {
        // Only the SouthAmericaStyle DLC code turns the free DLC badge on; every other code gives
        // false.
        if (dlcCode == GameOverlay.DLCCode.SouthAmericaStyle)
        {
            return true;
        }

        return false;
    }
}
