// The in-game currencies of PrefsModels.MoneyModel.
public enum ECurrencyType
{
	Coins = 0,
	RatingPoints = 1,
}
