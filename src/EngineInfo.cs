using System;
using UnityEngine;

// An engine of the swaps (SwapsAsset): its tunable parameters (turbo, rev limiter, torque with their ranges),
// its fixed engine data, its weight and sound, and the parts (an inventory item) it takes to install.
// The engine with id 0 is the car's stock engine.
[Serializable]
public class EngineInfo
{
	public int id;
	public string name = string.Empty;

	// inventory id of the engine itself (the installed swap is "<carId>_<itemId>")
	public string itemId = string.Empty;

	// inventory id of the engine parts, and how many of them the swap takes
	public string partItem = string.Empty;
	public int partsToInstall;

	// the engine sound (FMOD event suffix)
	public string sound = string.Empty;
	public Sprite sprite;

	// kg
	public float weight = 150f;

	public EngineParamInfo turboCharged = new EngineParamInfo { name = "turbo_charged" };
	public EngineParamInfo turboPressure = new EngineParamInfo { name = "turbo_pressure" };
	public EngineParamInfo revLimiter = new EngineParamInfo { name = "rev_limiter" };
	public EngineParamShiftInfo maxTorque = new EngineParamShiftInfo { name = "max_torque", multiplier = 1f };
	public EngineParamInfo maxTorqueRpm = new EngineParamInfo { name = "max_torque_rpm" };

	public float inertiaRatio = 1f;
	public float brakeTorqueRatio = 0.1f;
	public float revLimiterStep = 300f;
	public float cutRpm = 500f;
	public float idleRpm = 900f;
}
