namespace DB.Meta
{
	// Game features that open at a player level (the FeatuersLocksInfo record gives the level of each):
	// the paint categories and the car classes.
	public enum GameGlobalFeature
	{
		Unknown = 0,
		PaintCar,
		PaintInterior,
		PaintSuspension,
		PaintGlass,
		PaintSmoke,
		CarClass1,
		CarClass2,
		CarClass3,
		CarClass4,
		CarClass5,
	}
}
