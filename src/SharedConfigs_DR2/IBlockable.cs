namespace SharedConfigs_DR2
{
    // An item that a blocker (level, DLC, quest...) can keep locked.
    public interface IBlockable
    {
        Blocker blocker { get; }
    }
}
