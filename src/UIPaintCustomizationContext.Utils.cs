internal static class EPaintStateTypeExtensions
{
    public static Game.DB.Meta.GameGlobalFeature AsGameFeature(this UIPaintCustomizationContext.StateType stateType)
    {
        switch (stateType)
        {
            case UIPaintCustomizationContext.StateType.Body:
                return Game.DB.Meta.GameGlobalFeature.PaintCar;
            case UIPaintCustomizationContext.StateType.Interior:
                return Game.DB.Meta.GameGlobalFeature.PaintInterior;
            case UIPaintCustomizationContext.StateType.Suspension:
                return Game.DB.Meta.GameGlobalFeature.PaintSuspension;
            case UIPaintCustomizationContext.StateType.Glass:
                return Game.DB.Meta.GameGlobalFeature.PaintGlass;
            case UIPaintCustomizationContext.StateType.Smoke:
                return Game.DB.Meta.GameGlobalFeature.PaintSmoke;
            default:
                return Game.DB.Meta.GameGlobalFeature.Unknown;
        }
    }
}
