namespace CarModelSystem
{
	// The paint materials of the car model (the database's colour material ids map to them, see
	// CarVisualManager.ConvertToCarPaintType).
	public enum CarPaintType
	{
		Default,
		Metalic,
		NewPearl,
		NewSuperMetalic,
		NewMatte,
		NewMetalic,
		Chrome,
		NewGlass,
	}
}
