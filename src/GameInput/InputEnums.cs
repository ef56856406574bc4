using System;

namespace GameInput
{
	// What kind of device a controller is for the game's binds.
	public enum DeviceType
	{
		Unknown,
		Keyboard,
		Mouse,
		Gamepad,
		Wheel,
		Pedals,
		ButtonPanel
	}

	// The range of an action's value: a full axis (-1..1), a half axis (0..1) or a button (0 or 1).
	public enum ActionValueType
	{
		Full,
		Half,
		Button
	}

	// Which direction of an action a button drives.
	public enum BindButtonType
	{
		Positive,
		Negative
	}

	// How a try to bind an element ended.
	public enum BindState
	{
		Success,
		Busy,
		Failed,
		CantBind
	}

	// Which buttons of an action a binds list item shows.
	[Flags]
	public enum ButtonDisplayMode
	{
		ALL = 0,
		EXCLUDE_POSITIVE = 1,
		EXCLUDE_NEGATIVE = 2
	}

	// The kind of controller the input settings screen shows (its switch's positions in order; None: not chosen yet).
	public enum ControllerDeviceType
	{
		Keyboard,
		Gamepad,
		Wheel,
		None
	}

	// The steering wheel's rotation range in degrees.
	public enum ESteeringWheelAngle
	{
		R180 = 180,
		R270 = 270,
		R360 = 360,
		R540 = 540,
		R720 = 720,
		R900 = 900,
		R1080 = 1080
	}

	public enum ESteeringSpeed
	{
		FAST
	}

	// The force feedback presets of a wheel.
	public enum WheelPresetType
	{
		Default,
		Beginner,
		Pro
	}
}

// How the player steers: keys, an analog axis, a wheel (a Logitech one with its own SDK) or touch.
public enum SteeringMode
{
	Buttons,
	Axis,
	Wheel,
	LogitechWheel,
	Touch
}
