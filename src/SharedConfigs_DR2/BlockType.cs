namespace SharedConfigs_DR2
{
    // What keeps an item of the shared customisation configs locked until it is met.
    public enum BlockType
    {
        None,
        Level,
        Dlc,
        Quest,
        Event
    }
}
