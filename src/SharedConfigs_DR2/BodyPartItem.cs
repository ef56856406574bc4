namespace SharedConfigs_DR2
{
    // A body part of a car (bumper, bonnet, spoiler...): the part slot it fits and its model.
    public class BodyPartItem : BasePartItem
    {
        public CarModelSystem.TypeID partType;

        public string name;

        public string icon;

        public string prefab;
    }
}
