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

	// the console's "ffb_force" is the force's strength in percent; 0 leaves the settings' force
	protected override float gain
	{
		get
		{
			int force = GameConsole.Int["ffb_force"];
			return force > 0 ? force / 100f : base.gain;
		}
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
