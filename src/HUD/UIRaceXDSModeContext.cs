/*
 * Race HUD for this mode, with no behaviour beyond UIRaceModeContext.
 */
namespace HUD
{
	public class UIRaceXDSModeContext : UIRaceModeContext
	{
	}
}
