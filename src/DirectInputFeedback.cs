using Rewired;

// Force feedback through DirectInput: drives any wheel with force feedback (Thrustmaster, Fanatec, and
// Logitech wheels when the console's "dinput" asks for it).
public class DirectInputFeedback : WheelFeedbackBase
{
	// vendors whose DirectInput drivers take the wheel's rotation range from the game
	private static readonly string[] RANGE_VENDORS = { "046d-", "044f-" };

	protected override bool IsSupportedWheel(Joystick joystick)
	{
		return true;
	}

	// false when the wheel's rotation range must be set in its own driver (the game asks for a calibration)
	public bool IsWheelAngleRangeSupported()
	{
		Joystick joystick = wheel;
		if (joystick == null || string.IsNullOrEmpty(joystick.hardwareIdentifier))
			return false;
		foreach (string vendor in RANGE_VENDORS)
		{
			if (joystick.hardwareIdentifier.Contains(vendor))
				return true;
		}
		return false;
	}
}
