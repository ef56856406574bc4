// Stand-in for the PelvaLix car physics engine (PelvaLix.Localization): a table of localized strings. The game only
// names the type (an alias); it reads no member of it.
namespace PelvaLix.Localization
{
    public class Table
    {
    }
}
