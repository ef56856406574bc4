using System.Collections.Generic;
using CustomizationDR2.Enums;

namespace SharedConfigs_DR2
{
    // A part entry of a body kit: the part's id, whether the kit mounts it by default, and for a wheel,
    // the axles it goes on by default.
    public class BodyKitPartItem
    {
        public int id;

        public bool isDefault;

        public List<CarWheelAxles> defaultAxles = new List<CarWheelAxles>();
    }
}
