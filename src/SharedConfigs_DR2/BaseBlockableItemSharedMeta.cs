namespace SharedConfigs_DR2
{
    // A record that is bought (cost in a currency) and may be locked by a blocker.
    public class BaseBlockableItemSharedMeta : BaseMeta, ICanCost, IBlockable
    {
        public int cost { get; set; }

        public CurrencyType currencyType { get; set; } = CurrencyType.Coins;

        public Blocker blocker { get; set; }
    }
}
