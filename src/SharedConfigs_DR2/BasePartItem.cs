namespace SharedConfigs_DR2
{
    // A part of a car's part lists (body parts, wheels): bought once, then mounted for its installation cost.
    public class BasePartItem : BaseBlockableItemSharedMeta
    {
        public int installationCost;

        public bool defaultLocked;

        public BasePartItem()
        {
        }

        public BasePartItem(int installationCost, bool defaultLocked)
        {
            this.installationCost = installationCost;
            this.defaultLocked = defaultLocked;
        }
    }
}
