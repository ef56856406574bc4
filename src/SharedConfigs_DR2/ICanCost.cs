namespace SharedConfigs_DR2
{
    // An item with a price.
    public interface ICanCost
    {
        int cost { get; }

        CurrencyType currencyType { get; }
    }
}
