using Rewired;

// Force feedback through the Logitech steering-wheel SDK: drives Logitech wheels (USB vendor 046d).
public class LogitechFeedback : WheelFeedbackBase
{
	private const string LOGITECH_VENDOR = "046d-";

	protected override bool IsSupportedWheel(Joystick joystick)
	{
		return !string.IsNullOrEmpty(joystick.hardwareIdentifier) && joystick.hardwareIdentifier.Contains(LOGITECH_VENDOR);
	}
}
