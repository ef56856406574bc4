using System.Collections.Generic;
using CustomizationDR2.Enums;

namespace SharedConfigs_DR2
{
    // A body kit of a car: the body parts and the wheel categories it allows, and which of them it mounts
    // by default.
    public class BodyKitItem : BaseBlockableItemSharedMeta
    {
        public string name;

        public string icon;

        public int sort;

        public bool defaultLocked;

        public List<BodyKitPartItem> bodyParts = new List<BodyKitPartItem>();

        public List<BodyKitWheelCategory> wheelCategories = new List<BodyKitWheelCategory>();

        public bool IsDefaultBodyPart(int partId)
        {
            BodyKitPartItem item = bodyParts.Find(part => part.id == partId);
            return item != null && item.isDefault;
        }

        // a wheel the kit mounts by default, and on which axles
        public bool IsDefaultWheelPart(int partId, out List<CarWheelAxles> axles)
        {
            axles = null;
            foreach (BodyKitWheelCategory category in wheelCategories)
            {
                BodyKitPartItem item = category.wheelParts.Find(part => part.id == partId);
                if (item != null && item.isDefault)
                {
                    axles = item.defaultAxles != null && item.defaultAxles.Count > 0
                        ? new List<CarWheelAxles>(item.defaultAxles)
                        : new List<CarWheelAxles> { CarWheelAxles.Front, CarWheelAxles.Rear };
                    return true;
                }
            }
            return false;
        }
    }
}
