namespace SharedConfigs_DR2
{
    // A record of the shared customisation configs, known by its id.
    public class BaseMeta
    {
        public int id;
    }
}
