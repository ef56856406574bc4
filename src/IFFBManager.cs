using GameInput;

// Chooses and keeps the force-feedback backend of the platform (PCFFBManager on PC) as wheels come and go,
// the focus changes and the console's "dinput" setting changes.
public interface IFFBManager
{
	IForceFeedbackSystem feedback { get; }

	void Initialize();

	void Release();

	void Update();

	void OnEnable();

	void OnDisable();

	void OnAppFocusChanged(bool focusState);

	void OnControllerListChanged(Rewired.Controller addedController, Rewired.Controller removedController);

	void OnUpdateDInputSettings();

	// the steering device changed from a wheel the backend drove to another one
	void OnFailedCurrentllySupported(DeviceType lastSteeringDeviceType, ControllerMetaInfo oldSteeringDevice, ControllerMetaInfo lastSteeringDevice);
}
