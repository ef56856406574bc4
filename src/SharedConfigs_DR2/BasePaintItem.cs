namespace SharedConfigs_DR2
{
    // A paint of a car's paint lists (body, wheels, glass, smoke, suspension).
    public class BasePaintItem : BaseBlockableItemSharedMeta
    {
        public int sort;

        public bool defaultLocked;
    }
}
