using System;
using PrefsModels;

// The player's dynamic cockpit camera: whether and how the camera turns toward where the car goes (by its
// velocity or by the steering), how far and how fast, its smoothing, and whether it leans with the
// acceleration.
[Serializable]
public class DynamicCamParameters
{
	public enum AimMode
	{
		Steer,
		Velocity
	}

	public GlobalModel.DynamicCockpitCamMode cockpitCamMode = GlobalModel.DynamicCockpitCamMode.OFF;
	public AimMode camAimMode = AimMode.Velocity;
	public float velocityScale = 0.5f;
	public float cameraSmooth = 0.2f;
	public float maxRotAngle = 30f;
	public float maxRotSpeed = 90f;
	public bool moveWithAccel;
	public float accelSmooth = 0.3f;
	public float dynamicCamDeadZone = 2f;

	public DynamicCamParameters Copy()
	{
		return (DynamicCamParameters)MemberwiseClone();
	}
}
