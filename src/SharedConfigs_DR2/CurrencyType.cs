namespace SharedConfigs_DR2
{
    // The currency an item of the shared customisation configs is bought with.
    public enum CurrencyType
    {
        None,
        Coins,
        Premium
    }
}
