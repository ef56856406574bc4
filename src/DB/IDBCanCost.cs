namespace DB
{
	// A record that is bought with in-game money (its price in coins).
	public interface IDBCanCost
	{
		int cost { get; set; }
	}
}
