// The game's looped sound effects, each played from the SoundController field of the same name.
public enum FXSample
{
	ProSetupSlide,
	RaceStartSound
}
