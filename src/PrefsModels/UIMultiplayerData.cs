namespace PrefsModels
{
	// The saved state of the multiplayer screens (UIMultiplayerModel.data). The screens of this version keep
	// their filters in GlobalModel, so it has no fields yet.
	public class UIMultiplayerData
	{
	}
}
