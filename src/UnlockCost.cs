// The price of an item of the shop: an amount of a currency.
public struct UnlockCost
{
	public int value;
	public ECurrencyType currency;

	public UnlockCost(int value, ECurrencyType currency)
	{
		this.value = value;
		this.currency = currency;
	}

	public override string ToString()
	{
		return value + " " + currency;
	}
}
