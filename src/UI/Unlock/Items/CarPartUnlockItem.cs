namespace UI.Unlock.Items
{
    // A car part in a purchase list of the body customisation screen, with the wheel axle it is bought for.
    public class CarPartUnlockItem : BaseUnlockItem
    {
        public int id;

        public UIBodyCustomizationContext.WheelMode wheelMode;
    }
}
