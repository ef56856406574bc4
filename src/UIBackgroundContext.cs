/// <summary>
/// Adds nothing to BaseContext; owners add it as its own context type.
/// </summary>
public class UIBackgroundContext : BaseContext
{
	
}
