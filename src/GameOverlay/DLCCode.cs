namespace GameOverlay
{
	// The game's DLCs, as the platform overlay checks them (SteamOverlay.DlcCodeToAppId). None is "no DLC":
	// a record with no DLC reads Free or Unknown, which are the same value.
	public enum DLCCode
	{
		None = 0,
		Free = None,
		Unknown = None,

		FreeContent,
		Gold,
		Trio,
		TimeAttack,
		Power,
		Police,
		Origins,
		NewStyle,
		NewStyle2,
		DriftWar,
		Halloween,
		CanyonTrip,
		RussianDriftStyle,
		JapanFest,
		AmericanWays,
		HalloweenVinyls,
		NewYearStickers2020,
		StreetClassStickersVinyls,
		ProDriftStickersVinyls,
		NightMode,
		SeasonPass,
		StreetTuners,
		HitTheWall,
		SayakaS15,
		Swaps,
		SouthAmericaStyle,
		Academy,
		PitArea,
		MemorialDayEvent,
		Journey,
		RedBull,
		// marks parts whose platform overrides are decided at run time
		RuntimeDLC,
	}
}
