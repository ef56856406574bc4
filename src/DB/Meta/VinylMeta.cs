namespace DB.Meta
{
    // A vinyl (decal) record of the vinyl editor's data (VinylsSystemMeta.vinyls): its art, sizes, default
    // colours and materials, category and price, as VinylSharedMeta describes them.
    public class VinylMeta : VinylSharedMeta
    {
    }
}
