using GameOverlay;

namespace DB.Meta
{
    // A category of the vinyl editor's decal picker: its name (a localisation key), icon, order, the DLC
    // that holds it and the platforms it is shown on.
    public class VinylCategorysMeta
    {
        public int id;
        public string name;
        public string icon;
        public int sort;
        public DLCCode dlcCode = DLCCode.None;
        // every category is shown on the platform the game runs on unless its data says otherwise
        public AvailablePlatform availablePlatform = (AvailablePlatform)1;
    }
}
