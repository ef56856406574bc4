// The pages of the settings screen (UIGeneralSettingsContext.ShowSettings); the values are its page indexes.
public enum ETypeSettings
{
	Game = 0,
	Steer = 1,
	Graphics = 2,
	Sounds = 3
}
