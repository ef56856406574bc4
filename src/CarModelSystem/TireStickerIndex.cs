namespace CarModelSystem
{
	// The colour slots of a tyre's stickers (logo, stripes, third colour).
	public enum TireStickerIndex
	{
		Sticker1,
		Sticker2,
		Sticker3,
	}
}
