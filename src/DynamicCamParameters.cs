using System;
using PrefsModels;

// The player's dynamic cockpit camera: whether and how the camera turns toward where the car goes (by its
// velocity or by the steering), how far and how fast, its smoothing, and whether it leans with the
// acceleration. Properties: the camera customization screen compares the parameters by their public properties.
[Serializable]
public class DynamicCamParameters
{
	public enum AimMode
	{
		Steer,
		Velocity
	}

	public GlobalModel.DynamicCockpitCamMode cockpitCamMode { get; set; } = GlobalModel.DynamicCockpitCamMode.OFF;
	public AimMode camAimMode { get; set; } = AimMode.Velocity;
	public float velocityScale { get; set; } = 0.5f;
	public float cameraSmooth { get; set; } = 0.2f;
	public float maxRotAngle { get; set; } = 30f;
	public float maxRotSpeed { get; set; } = 90f;
	public bool moveWithAccel { get; set; }
	public float accelSmooth { get; set; } = 0.3f;
	public float dynamicCamDeadZone { get; set; } = 2f;

	public DynamicCamParameters Copy()
	{
		return (DynamicCamParameters)MemberwiseClone();
	}
}
