namespace DB
{
	// A record of the game database: every table is a list of records told apart by their id.
	public interface IDBMeta
	{
		int id { get; }
	}
}
