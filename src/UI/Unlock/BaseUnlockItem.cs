namespace UI.Unlock
{
    // An item of a purchase list (the parts, colours... a screen asks the player to buy at once): what it costs.
    public abstract class BaseUnlockItem
    {
        public UnlockCost cost;
    }
}
