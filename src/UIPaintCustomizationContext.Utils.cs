/// <summary>
/// Maps each paint customization state to the global game feature that covers it. Body maps to
/// PaintCar, and the other four named states map to their matching paint features.
/// </summary>
internal static class EPaintStateTypeExtensions
{
    public static DB.Meta.GameGlobalFeature AsGameFeature(this UIPaintCustomizationContext.StateType stateType)
    {
        switch (stateType)
        {
            case UIPaintCustomizationContext.StateType.Body:
                return DB.Meta.GameGlobalFeature.PaintCar;
            case UIPaintCustomizationContext.StateType.Interior:
                return DB.Meta.GameGlobalFeature.PaintInterior;
            case UIPaintCustomizationContext.StateType.Suspension:
                return DB.Meta.GameGlobalFeature.PaintSuspension;
            case UIPaintCustomizationContext.StateType.Glass:
                return DB.Meta.GameGlobalFeature.PaintGlass;
            case UIPaintCustomizationContext.StateType.Smoke:
                return DB.Meta.GameGlobalFeature.PaintSmoke;
            // Any state not listed yields Unknown instead of throwing.
            default:
                return DB.Meta.GameGlobalFeature.Unknown;
        }
    }
}
