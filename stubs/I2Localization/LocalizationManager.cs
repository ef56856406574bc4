// Stand-in for I2 Localization (I2.Loc): src only imports the namespace, which holds its localization manager.
namespace I2.Loc
{
    public static class LocalizationManager
    {
    }
}
