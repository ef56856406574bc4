// A force-feedback backend for a steering wheel (Logitech SDK, DirectInput, the Xbox wheel, or none).
public interface IForceFeedbackSystem
{
	// the backend started and can talk to its wheels
	bool isInitiated { get; }

	void Initialize();

	bool IsFFBWheelExist();

	bool IsThisDeviceController(Rewired.Controller controller);

	void Enable();

	void Disable();

	// the steering force, -1..1 (scaled by the player's force-feedback setting)
	void SetConstantForce(float k);

	void PlayImpactEffect(float k);

	void PlayGrassSurfaceEffect(float k);

	void PlayGravelSurfaceEffect(float k);

	void StopEffects(bool instant = true);

	void Update();
}
