/// <summary>
/// A body part entry for a given car part, created unlocked at price 0, so its price text is empty.
/// </summary>
public class BodyPartItem : BasePartItem
{
    public BodyPartItem(UIBodyCustomizationContext context, Customization.CarPart part, bool isModPart) : base(context)
    {
        this.part = part;
        locked = false;
        price = 0;
        this.isModPart = isModPart;
    }
}
