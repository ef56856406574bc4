using System.Collections.Generic;

namespace SharedConfigs_DR2
{
    // A group of the wheels a body kit offers (e.g. by rim maker).
    public class BodyKitWheelCategory
    {
        public string key;

        public string name;

        public int sort;

        public List<BodyKitPartItem> wheelParts = new List<BodyKitPartItem>();
    }
}
