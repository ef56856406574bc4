/*
 * Row view that copies a car usage entry's icon, name, percentage and hours into bindable
 * properties.
 */
using UnityEngine;
using Binding.Base;
using Binding;

public class CarUsageStatItemController : BaseItemController<CarUsageStatListItem>
{
    public Property<Sprite> iconCar = new SpriteProperty();
    public Property<string> nameCar = new StringProperty();
    public Property<float> percent = new FloatProperty();
    public Property<string> hours = new StringProperty();

    public override void OnClick()
    {
        base.OnClick();
    }

    public override void SetItem(CarUsageStatListItem listItem)
    {
        // A null item skips the copy, so the properties keep the previous entry's values before
        // the base call.
        if (listItem != null)
        {
            iconCar.value = listItem.GetIcon();
            nameCar.value = listItem.name;
            percent.value = listItem.percent;
            hours.value = listItem.hours;
        }

        base.SetItem(listItem);
    }
}
