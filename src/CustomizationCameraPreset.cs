// The garage camera presets: the camera looks at the part of the car being customised. The names match the
// children of CustomCameraPresets that hold the virtual cameras; the values run from 0 without gaps.
public enum CustomizationCameraPreset
{
	Garage,
	Chassis,
	Bonnet,
	BumperFront,
	BumperRear,
	Skirts,
	Doors,
	Roof,
	Mirrors,
	Trunk,
	Spoiler,
	Cage,
	LightsFront,
	LightsRear,
	FrontRims,
	RearRims,
	BrakeCaliper,
	Suspension,
	SteeringWheel,
	Shifter,
	Handbrake,
	SeatLeft,
	SeatRight,
	Smoke,
}
